/*
 * Carries a mailbox result to event handlers: a response flag, an unread count, and grid-ready
 * data made of named data sources, column definitions and a table. Every collection starts empty,
 * so handlers can add to it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using IxtaVel.Common;
namespace IxtaVel.BL
{
    public class MyMailboxEventArgs : EventArgs
    {
        public MyMailboxEventArgs()
        {

            // The constructor replaces the dictionary set by the field initializer with a fresh
            // empty one, so it is still empty when construction ends.
            BindableDataSources = new Dictionary<string, IEnumerable>();

        }
        public bool ResponseStatus;

        private int _unReadCount;

        public int UnReadCount
        {
            get { return _unReadCount; }
            set { _unReadCount = value; }
        }

        public Dictionary<string, IEnumerable> BindableDataSources = new Dictionary<string, IEnumerable>();
        public List<GridDataColumn> BindableDataColumns = new List<GridDataColumn>();
        public GridDataTable BindableGridDataTable = new GridDataTable();
    }
}
