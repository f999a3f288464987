/* Stand-in for Windows' ole32.dll (only OleDraw, which FCImgExportDLL calls).
   Like the real OleDraw it asks the object for IViewObject and lets it draw itself
   into the device context. Built to libole32.so by stubs/AxShockwaveFlashObjects; Mono finds it
   next to the assembly under the name "ole32.dll". */
typedef struct { int left, top, right, bottom; } RECTL;
typedef struct
{
    int (*QueryInterface)(void *self, const void *iid, void **obj);
    unsigned (*AddRef)(void *self);
    unsigned (*Release)(void *self);
    int (*Draw)(void *self, unsigned aspect, int index, void *aspectInfo, void *device, void *hdcTarget,
                void *hdcDraw, const RECTL *bounds, const RECTL *wBounds, void *cont, void *contArg);
} IViewObjectVtbl;

static const unsigned char IID_IViewObject[16] = { 0x0d, 0x01, 0, 0, 0, 0, 0, 0, 0xc0, 0, 0, 0, 0, 0, 0, 0x46 };

/* lprcBounds is the caller's System.Drawing.Rectangle: x, y, width, height. */
int OleDraw(void *pUnk, unsigned dwAspect, void *hdcDraw, const int *lprcBounds)
{
    void *view;
    int hr = (*(IViewObjectVtbl **)pUnk)->QueryInterface(pUnk, IID_IViewObject, &view);
    if (hr < 0)
    {
        return hr;
    }
    RECTL rc = { lprcBounds[0], lprcBounds[1], lprcBounds[0] + lprcBounds[2], lprcBounds[1] + lprcBounds[3] };
    hr = (*(IViewObjectVtbl **)view)->Draw(view, dwAspect, -1, 0, 0, 0, hdcDraw, &rc, 0, 0, 0);
    (*(IViewObjectVtbl **)view)->Release(view);
    return hr;
}
