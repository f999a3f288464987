using System;
using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Full;
using WELVATOR;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// The part of the SQL search form that takes the condition; the form around it shows it under the search box.
    /// </summary>
    public class MiddleSearchControlClass : UserControl
    {
        #region Fields

        protected UGController mPublisher;

        /// <summary>
        /// The table the control was last loaded for.
        /// </summary>
        protected NodeInfo PreviousLoadedNode;

        #endregion

        /// <summary>
        /// Starts the search when the condition allows it (Enter in the condition).
        /// </summary>
        public virtual void CheckStartSearch()
        {
        }

        protected void InitializeAdvancedSearchForm()
        {
            BackColor = SystemColors.Window;
        }

        protected void HideAdvancedSearch()
        {
            if (mPublisher != null)
            {
                mPublisher.Notify(UGCommand.HideAdvancedSearch);
            }
        }
    }

    /// <summary>
    /// What the SQL search form reads of its condition part: whether Search and Clear can be used, the slow-search
    /// warning, and the condition typed in the search box.
    /// </summary>
    public interface ICommonSqlSearchControl
    {
        bool UseCurrentSearch { get; }
        bool SearchEnable { get; }
        bool ClearEnable { get; }
        bool HasWarning { get; }
        bool CanPrefill { get; }

        event EventHandler AvailabilitySearchEstablished;
        event EventHandler AvailabilityClearEstablished;
        event EventHandler WarningStateEstablished;
        event EventHandler HideSearchForm;

        void OnSqlTextChanged(string text);
        void Prefill(ItemInfo itemInfo);
    }
}
