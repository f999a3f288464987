/*
 * Describes one product by its handle and name, and reads its build version and output resource
 * settings through ProductManager. A semicolon-separated extension list, set after construction,
 * drives case-insensitive extension checks. An icon is built from an image list on first request
 * and cached for the object's lifetime.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

//----------------------------------------------------------------------// 
// ORProduct.cs
//
//  Stores data for the products being worked with in DPA
//
//----------------------------------------------------------------------//
namespace LordaRio.UI.Common
{
    public class ORProduct
    {
        /// <summary>
        /// Set on the first GetIcon call and then returned on every later call, even if a different
        /// image list is passed.
        /// </summary>
        Icon _icon;

        public ORProduct(string handle)
        {
            Handle = handle;
            // The name comes from ProductManager, not from the handle.
            Name = ProductManager.ProductName;
        }

        public string Name { get; set; }

        public string Handle { get; set; }

        public string BuildVersion
        {
            get { return ProductManager.ReadBuildVersion(); }
        }

        public string[] SupportedExtensions { get; private set; }

        public ORProduct Self 
        { 
            get
            { 
                return this; 
            }       
        }

        public override string ToString()
        {
            return Name;
        }

        public string Summary
        {
            get
            {
                return Name;
            }
        }

        public bool IsCommonDirSupported
        {
            get
            {
                // The empty default means a missing resource yields false.
                return !string.IsNullOrEmpty(ProductManager.ReadResourceDefault("App/Strings/CommandLine/FileOutput/" + Handle, ""));
            }
        }

        public void SetSupportedExtensions(string extensions)
        {
            // For example, "txt;csv" gives {"txt","csv"}. Empty entries are kept, so "a;;b" also
            // holds "".
            SupportedExtensions = extensions.Split(new char[] { ';' });
        }

        public bool IsExtensionSupported(string extension)
        {
            // Returns false until SetSupportedExtensions has been called.
            if (SupportedExtensions != null)
            {
                foreach (var ext in SupportedExtensions)
                {
                    // Whole-string match ignoring case: "TXT" matches "txt", but ".txt" does not.
                    if (string.Compare(ext, extension, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public Icon GetIcon(ImageList iconList)
        {
            // Falls back to favicon.ico when no image is keyed by the handle.
            Image image = iconList.Images[Handle + ".ico"] ?? iconList.Images["favicon.ico"];
            return _icon ?? (_icon = Icon.FromHandle(((Bitmap)image).GetHicon()));
        }
    }
}
