using System.Windows.Forms;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;
using WELVATOR;
using belrara;

namespace LordaRio.UI
{
    /// <summary>
    /// The names the WELVATOR-generation windows (tree, list, search, progress dialog, console recoverer) give the
    /// controller's members.
    /// </summary>
    public partial class UGController
    {
        #region Fields

        private Installation _inst;

        #endregion

        public Installation Inst
        {
            get { return _inst ?? (_inst = new Installation(Application.ExecutablePath, true)); }
        }

        public bool NeedStopActions
        {
            get { return StopActions; }
            set { StopActions = value; }
        }

        public State current_state
        {
            get { return CurrentState; }
            set { CurrentState = value; }
        }

        public bool IsSilentMode
        {
            get { return UGStartup.IsSilentMode; }
        }

        /// <summary>
        /// True while items are exported into a live server.
        /// </summary>
        public bool SaveToES
        {
            get { return IsInjection; }
        }

        public bool IsColumnReorderAllowed
        {
            get { return ProductManager.CheckBooleanResource("Options/IsColumnReorderAllowed"); }
        }

        public void Log(Installation.LogType type, string text)
        {
            Inst.Log(type, text);
        }

        /// <summary>
        /// The encoding of saved data as a number: 1 ANSI, 2 Unicode.
        /// </summary>
        public int PSTEncoding
        {
            get { return PstEncoding == PstEncodings.Ansi ? 1 : 2; }
            set { PstEncoding = value == 1 ? PstEncodings.Ansi : PstEncodings.Unicode; }
        }

        public UGClient m_client
        {
            get { return Client; }
        }
    }
}
