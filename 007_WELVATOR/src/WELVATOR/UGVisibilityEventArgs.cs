/*
 * Event arguments carrying a per-menu-item action map for visibility handlers to fill.
 */
using System;
using System.Collections.Generic;

namespace WELVATOR
{
    public class UGVisibilityEventArgs : EventArgs
    {
        public Dictionary<UGMenuItems, UGMenuItemsActions> ItemsActions = new Dictionary<UGMenuItems, UGMenuItemsActions>();
    }
}
