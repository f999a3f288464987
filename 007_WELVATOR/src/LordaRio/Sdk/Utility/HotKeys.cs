using System.Collections.Generic;
using System.Windows.Forms;

namespace LordaRio.Sdk.Utility
{
    /// <summary>
    /// The window's keyboard shortcuts: each key runs its action while the hotkeys are enabled (they are off while
    /// a modal operation runs).
    /// </summary>
    public class HotKeys : IMessageFilter
    {
        #region Fields

        private const int WM_KEYDOWN = 0x100;
        private readonly Dictionary<Keys, MethodInvoker> _actions = new Dictionary<Keys, MethodInvoker>();
        private readonly Form _owner;
        private bool _enabled = true;

        #endregion

        public HotKeys(Form owner)
        {
            _owner = owner;
        }

        public void Add(Keys keys, MethodInvoker action)
        {
            _actions[keys] = action;
        }

        public void EnableHotkeys()
        {
            _enabled = true;
        }

        public void DisableHotkeys()
        {
            _enabled = false;
        }

        /// <summary>
        /// Runs the action of a pressed shortcut while the focus is in the owner window (Form.ActiveForm stays null
        /// under Mono without a window manager).
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (!_enabled || m.Msg != WM_KEYDOWN || !_owner.ContainsFocus)
            {
                return false;
            }
            Keys keys = (Keys)(int)m.WParam | Control.ModifierKeys;
            MethodInvoker action;
            if (_actions.TryGetValue(keys, out action))
            {
                action();
                return true;
            }
            return false;
        }
    }
}
