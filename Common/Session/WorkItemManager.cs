using System.Collections.Generic;

namespace IxtaVel.Common
{
    /// <summary>
    /// An unsaved item of a product ("Profile" or "Column View"); the save-on-logout dialog sends the items to save back
    /// to their panels through MVVM Light's Messenger.
    /// </summary>
    public class WorkItem
    {
        /// <summary>Unique id of the owning panel.</summary>
        public string UId { get; set; }
        /// <summary>Id of the item ("0" or "100" = new).</summary>
        public string ItemId { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public int MaxLength { get; set; }
    }

    /// <summary>The products' unsaved items and the sign-out flag.</summary>
    public static class WorkItemManager
    {
        public static List<WorkItem> LstOfWorkItemsToSave = new List<WorkItem>();
        /// <summary>Set while a sign-out is under way.</summary>
        public static bool IsUserLoggingOut = false;

        /// <summary>Forgets every item.</summary>
        public static void ClearItems()
        {
            LstOfWorkItemsToSave.Clear();
        }
    }

    /// <summary>Application information a product sends through the Messenger; the header shows Refresh for AppMode 0 or 1.</summary>
    public class AppInfoResponse
    {
        public int? AppMode { get; set; }
    }
}
