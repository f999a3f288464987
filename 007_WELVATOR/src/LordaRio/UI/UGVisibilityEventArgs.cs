/*
 * Event data carrying a map from menu items to their actions.
 */
using System;
using System.Collections.Generic;

using WELVATOR;

namespace LordaRio.UI
{
    public class UGVisibilityEventArgs : EventArgs
    {
        /// <summary>
        /// Starts empty; keys are unique, so each item holds at most one action.
        /// </summary>
        public Dictionary<UGMenuItems, UGMenuItemsActions> ItemsActions = new Dictionary<UGMenuItems, UGMenuItemsActions>();
    }
}
