/*
 * Holds the event data for an addendum notice: named enumerable data sources for binding, and a
 * response flag that starts as false.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace IxtaVel.BL
{
    public class AddendumNoticeEventArgs : EventArgs
    {
        public Dictionary<String, IEnumerable> BindableDataSources = new Dictionary<String, IEnumerable>();

        public Boolean ResponseStatus ;

        public AddendumNoticeEventArgs()
        {
            BindableDataSources = new Dictionary<String, IEnumerable>();
            ResponseStatus = false;
        }
    }
}
