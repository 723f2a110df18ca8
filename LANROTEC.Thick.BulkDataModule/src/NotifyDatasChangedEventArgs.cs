/*
 * Carries data-set change notices: whether items were added, replaced or reset, the index where
 * the new items start, and the affected FR_DATA items.
 */
using System;
using System.Collections.Generic;

namespace LANROTEC.Thick.BulkDataModule
{
    public enum NotifyDatasChangedAction
    {
        Add = 0,
        Replace = 1,
        Reset = 2,
    }

    public class NotifyDatasChangedEventArgs : EventArgs
    {
        public NotifyDatasChangedAction Action;
        public Int32 NewStartingIndex;

        public List<FR_DATA> Items;
    }

    public delegate void NotifyDatasChangedEventHandler(object sender, NotifyDatasChangedEventArgs e);
}
