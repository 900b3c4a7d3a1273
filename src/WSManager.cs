/*
 * Saves and restores docking-layout workspaces in isolated storage, under a directory named from
 * User.UserId plus User.GroupId. Each workspace is a serialized list of UIFactoryObject, with a
 * sibling file holding the grid line setting. A copy of the active layout is kept under
 * "selected", and the file name found there tells GetSavedWorkSpaces which workspace is active.
 * Loading clears the UI and replays the list through InvokeFactoryObjects. "SystemDefault" is
 * instead downloaded from the server and then saved locally. ActiveWorkSpace, UIFactoryObjects and
 * SavedWorkSpaces are shared static state, and HasWorkSpaceChanged compares the live layout
 * against UIFactoryObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Runtime.Serialization;
using System.Xml.Linq;
using C1.Silverlight.Docking;
using IxtaVel.Common;
using System.Xml;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using C1.Silverlight;

namespace IxtaVel
{
	public static class WSManager
	{
		/// <summary>
		/// Name of the active workspace, which is also the file name kept under "selected";
		/// GetSavedWorkSpaces overwrites it with the first file found there.
		/// </summary>
		public static string ActiveWorkSpace = "SystemDefault";
		/// <summary>
		/// Suffix added to a workspace path to name its grid line settings file; GetSavedWorkSpaces
		/// drops any name containing it from the list.
		/// </summary>
		public static string _MWGridLineSettingWS = "_MWGL";

		/// <summary>
		/// Event for when Workspace is loaded (modifying listviews, etc.)
		/// </summary>
		public static event EventHandler<EventArgs> WorkSpaceLoaded;

		/// <summary>
		/// With a null workspace the active workspace path is used; a given name becomes the new
		/// active workspace. For user "u1" and group "g1", saving "Trading" writes "u1g1\Trading"
		/// and copies it to "u1g1\selected\Trading". The grid line setting is written on every
		/// call, even when the layout is not.
		/// </summary>
		public static void SaveWorkSpace(string workspace=null, bool DefaultWorkSpace = false, bool bCalledOnLogout = false)
		{
			try
			{
				var menuitems = UIManager.GetUIFactoryObjects(UIManager.UIMainContainer, false, null, null, C1.Silverlight.Dock.Bottom);
				// Hidden order-entry panels (1001, 1002) and the Message Board are left out of the
				// saved list; FirstOrDefault removes only the first match of each.
				var eLV = menuitems.FirstOrDefault(a => a.MenuItem.MenuId == "1001" && a.MenuItem.IsVisible == false);
				if (eLV != null)
				{
					menuitems.Remove(eLV);
				}
				var eTM = menuitems.FirstOrDefault(a => a.MenuItem.MenuId == "1002" && a.MenuItem.IsVisible == false);
				if (eTM != null)
				{
					menuitems.Remove(eTM);
				}
				var eMB = menuitems.FirstOrDefault(a => a.MenuItem.MenuId == "227");//Message Board
				if (eMB != null)
				{
					menuitems.Remove(eMB);
				}
				// A default save writes UIFactoryObjects, the list last replayed by
				// InvokeFactoryObjects, rather than the live layout.
				List<UIFactoryObject> MenuItems = DefaultWorkSpace ? WSManager.UIFactoryObjects : menuitems;

				if (MenuItems == null) MenuItems = new List<UIFactoryObject>();
				string sWS = ActiveWorkSpace;
				if (workspace == null) workspace = GetSavedWorkSpaceFileName();
				else
				{
					sWS = workspace;
					workspace = User.UserId + User.GroupId + "\\" + workspace;
				}
				// The user's SystemDefault file is only rewritten through the DefaultWorkSpace
				// path, which CreateUIFactory uses after a download.
				if (workspace != (User.UserId + User.GroupId + "\\SystemDefault") || DefaultWorkSpace)
				{
					using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
					{
						if (!store.DirectoryExists(User.UserId + User.GroupId))
							store.CreateDirectory(User.UserId + User.GroupId);

						using (IsolatedStorageFileStream fileWrite = store.OpenFile(workspace, FileMode.Create, FileAccess.Write))
						{
							DataContractSerializer sz = new DataContractSerializer(MenuItems.GetType());
							using (var writer = XmlWriter.Create(fileWrite))
							{
								sz.WriteObject(writer, MenuItems);
								writer.Flush();
							}
						}
						// The old "selected" copy must be deleted before CopyFile, because
						// CopyFile fails if the target already exists. This also covers saving
						// under the current active name.
						if (store.FileExists(User.UserId + User.GroupId + "\\selected\\" + ActiveWorkSpace))
							store.DeleteFile(User.UserId + User.GroupId + "\\selected\\" + ActiveWorkSpace);
						if (!store.DirectoryExists(User.UserId + User.GroupId + "\\selected"))
							store.CreateDirectory(User.UserId + User.GroupId + "\\selected");
						store.CopyFile(workspace, User.UserId + User.GroupId + "\\selected\\" + sWS);
					}
					ActiveWorkSpace = sWS;
					UIFactoryObjects = MenuItems;
					GetSavedWorkSpaces();
					// No message box appears for default saves or saves made during logout.
					if (!DefaultWorkSpace && !bCalledOnLogout)
					    MELBERENMessageBox.Show(ActiveWorkSpace + " has been saved", "Workspace Saved", C1MessageBoxButton.OK);
				}
				// Stored as workspace path plus "_MWGL", next to the layout file, so LoadWorkSpace
				// can find it from the same path.
				using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
				{
					if (!store.DirectoryExists(User.UserId + User.GroupId))
						store.CreateDirectory(User.UserId + User.GroupId);

					using (IsolatedStorageFileStream fileWrite = store.OpenFile(workspace + _MWGridLineSettingWS, FileMode.Create, FileAccess.Write))
					{
						DataContractSerializer sz = new DataContractSerializer(User.bMWGridLineSettingWS.GetType());
						using (var writer = XmlWriter.Create(fileWrite))
						{
							sz.WriteObject(writer, User.bMWGridLineSettingWS);
							writer.Flush();
						}
					}
				}
			}
			catch (IsolatedStorageException ex)
			{ LogManager.WriteErrorLog(@"WSManager.cs", "SaveWorkSpace", ex); }
			catch (Exception ex) { LogManager.WriteErrorLog(@"WSManager.cs", "SaveWorkSpace", ex); }
		}
		/// <summary>
		/// With a null workspace, the active one is reloaded. GetSavedWorkSpaces runs first so that
		/// ActiveWorkSpace reflects the "selected" directory before the path is built.
		/// </summary>
		public static void LoadWorkSpace(string workspace=null)
		{
			List<UIFactoryObject> menuitems = null;
			try
			{
				// Calls SetVisibility on the first order-entry entity (1001 or 1002) before the
				// entity lists are cleared below.
				var eCC = UIManager.UIEntityList.FirstOrDefault(a => a.MenuId == "1002" || a.MenuId == "1001");
				if (eCC != null)
				{
					eCC.UIContainer.SetVisibility();
				}
				string sWS = ActiveWorkSpace;
				GetSavedWorkSpaces();
				if (workspace == null)
				{
					workspace = GetSavedWorkSpaceFileName();
					sWS = ActiveWorkSpace;
				}
				else
				{
					sWS = workspace;
                    workspace = User.UserId + User.GroupId + "/" + workspace;
				}
				// The whole UI is rebuilt from scratch, so the main container and its tracking
				// lists are emptied first.
				UIManager.UIMainContainer.Items.Clear();
				UIManager.UIGadgetContainer = null;
				UIManager.UIEntityList.Clear();
				UIManager.UIContainerList.Clear();
				using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
				{
					// If no settings file exists, the current grid line value is kept.
					if (store.FileExists(workspace + _MWGridLineSettingWS))
					{
						using (IsolatedStorageFileStream fileRead = store.OpenFile(workspace + _MWGridLineSettingWS, FileMode.Open, FileAccess.Read))
						{
							DataContractSerializer sz = new DataContractSerializer(User.bMWGridLineSettingWS.GetType());
							using (var reader = XmlReader.Create(fileRead))
							{
								User.bMWGridLineSettingWS = (bool)sz.ReadObject(reader);
							}
						}
					}
				}
				// SystemDefault is never read from the local file here; it is fetched from the
				// server asynchronously, so the UI fills in later.
				if (sWS == "SystemDefault")
				{
					CreateUIFactory();
				}
				else
				{
					using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
					{
						if (store.FileExists(workspace))
						{
							using (IsolatedStorageFileStream fileRead = store.OpenFile(workspace, FileMode.Open, FileAccess.Read))
							{
								menuitems = new List<UIFactoryObject>();
								DataContractSerializer sz = new DataContractSerializer(menuitems.GetType());
								using (var reader = XmlReader.Create(fileRead))
								{ menuitems = sz.ReadObject(reader) as List<UIFactoryObject>; }
								// Message Board entries are dropped even if a stored file still
								// contains them.
								menuitems = menuitems.Where(a => a.MenuItem.MenuId != "227").ToList();//Message board..

								// Same delete-then-copy step as in SaveWorkSpace, marking sWS as
								// the selected workspace.
								if (store.FileExists(User.UserId + User.GroupId + "\\selected\\" + ActiveWorkSpace))
									store.DeleteFile(User.UserId + User.GroupId + "\\selected\\" + ActiveWorkSpace);
								if (!store.DirectoryExists(User.UserId + User.GroupId + "\\selected"))
									store.CreateDirectory(User.UserId + User.GroupId + "\\selected");
								store.CopyFile(workspace, User.UserId + User.GroupId + "\\selected\\" + sWS);
							}
						}
					}
					ActiveWorkSpace = sWS;
					GetSavedWorkSpaces();
					
					// A missing or unreadable layout file falls back to the server default.
					if (menuitems != null)
					{
						InvokeFactoryObjects(menuitems);
					}
					else
						CreateUIFactory();
				}
			}
			catch (IsolatedStorageException ex) { LogManager.WriteErrorLog(@"WSManager.cs", "LoadWorkSpace", ex); }
			catch (Exception ex)
			{ LogManager.WriteErrorLog(@"WSManager.cs", "LoadWorkSpace", ex); menuitems = null;}
		}
		/// <summary>
		/// Removes only the named workspace's layout file, if present, and then refreshes
		/// SavedWorkSpaces.
		/// </summary>
		public static void DeleteWorkSpace(string workspace)
		{
		    workspace = User.UserId + User.GroupId + "\\" + workspace;
		    try
		    {
		        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
		        {
		            if (store.FileExists(workspace))
		            {
		                store.DeleteFile(workspace);
		            }
		        }
		        GetSavedWorkSpaces();
		    }
		    catch (Exception ex)
		    { LogManager.WriteErrorLog(@"WSManager.cs", "DeleteWorkSpace", ex); }
		}
		/// <summary>
		/// Downloads "&lt;resolution&gt;.IxtaVel.xml" from ClientBin/Files on the hosting server.
		/// The address is built by cutting the host source URI before "/ClientBin". On success the
		/// list is replayed and then saved as SystemDefault. On a download error a message box is
		/// shown instead.
		/// </summary>
		private static void CreateUIFactory()
		{
			try
			{
				List<UIFactoryObject> menuitems = null;
				WebClient wclient = new WebClient();
				string res = UIManager.GetScreenResolution();
				wclient.OpenReadCompleted += (senderClient, rc) =>
					{
						if (rc.Error == null)
						{
							menuitems = new List<UIFactoryObject>();
							DataContractSerializer sz = new DataContractSerializer(menuitems.GetType());
							using (XmlReader reader = XmlReader.Create(rc.Result, new XmlReaderSettings { CloseInput = true }))
								menuitems = sz.ReadObject(reader) as List<UIFactoryObject>;
							if (menuitems != null)
								InvokeFactoryObjects(menuitems);
							// Runs after InvokeFactoryObjects has set UIFactoryObjects, so the
							// default save writes the downloaded layout.
							WSManager.SaveWorkSpace("SystemDefault", true);
							GetSavedWorkSpaces();
						}
						else
					       MELBERENMessageBox.Show("Error loading default workspace", "Default WorkSpace not found", C1MessageBoxButton.OK);
					       };
				string address = Application.Current.Host.Source.AbsoluteUri;
				// If "/ClientBin" is absent, IndexOf returns -1 and Substring throws; the outer
				// catch logs the exception.
				address = address.Substring(0,address.IndexOf("/ClientBin"));
				try
				{ wclient.OpenReadAsync(new Uri(address + "/ClientBin/Files/" + res + ".IxtaVel.xml"));}
				catch
				{MELBERENMessageBox.Show("Error loading default workspace", "Default WorkSpace not found", C1MessageBoxButton.OK);}
			}
			catch (Exception ex)
			{ LogManager.WriteErrorLog(@"WSManager.cs", "CreateUIFactory", ex); }
		}
		/// <summary>
		/// Also sets ActiveWorkSpace and SavedWorkSpaces as side effects. SystemDefault and the
		/// active workspace are marked not deletable, and only the active one is marked loaded.
		/// </summary>
		public static List<SavedWorkSpaceObject> GetSavedWorkSpaces()
		{
			 List<SavedWorkSpaceObject> retVal = new List<SavedWorkSpaceObject>();
			using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
				{
					try
					{
                        // The search pattern uses '/' except on Mac OS X, where backslashes are
                        // used. The existence checks use backslashes on every platform.
                        string dir = User.UserId + User.GroupId + "/selected/";
                        if (User.Platform == PlatformID.MacOSX) {
                            dir = User.UserId + User.GroupId + "\\selected\\";
                        }
						if (store.DirectoryExists(User.UserId + User.GroupId + "\\selected"))
						{
							// If several files are under "selected", the first one returned
							// becomes the active workspace.
							if(store.GetFileNames(dir).Count() > 0)
						        ActiveWorkSpace = store.GetFileNames(dir)[0];
						}
                        dir = User.UserId + User.GroupId + "/";
                        if (User.Platform == PlatformID.MacOSX)
                        {
                            dir = User.UserId + User.GroupId + "\\";
                        }
						if (store.DirectoryExists(User.UserId + User.GroupId))
							retVal = store.GetFileNames(dir).Where(w => !w.Contains(_MWGridLineSettingWS)).Select(a => new SavedWorkSpaceObject { FileName = a, CanDelete = a != "SystemDefault" && a != ActiveWorkSpace, IsLoaded = a == ActiveWorkSpace }).ToList();
					}
					catch (IsolatedStorageException ex)
					{ LogManager.WriteErrorLog(@"WSManager.cs", "GetSavedWorkSpaces", ex); }
				}
			SavedWorkSpaces = retVal;
			return retVal;
		}
		/// <summary>
		/// Path of the active layout file relative to the store root, for example
		/// "u1g1\SystemDefault".
		/// </summary>
		public static string GetSavedWorkSpaceFileName()
		{
		    return User.UserId + User.GroupId + "\\" + ActiveWorkSpace;
		}
		public static List<SavedWorkSpaceObject> SavedWorkSpaces;
		public static List<UIFactoryObject> UIFactoryObjects;
		/// <summary>
		/// WorkSpaceLoaded is raised before anything is rebuilt. The containers are then removed,
		/// the logo is re-added and each item's menu is invoked in list order. Order-entry menus
		/// 1001 and 1002 are created with "BUY" if the list lacks them, and selected items get
		/// focus afterwards.
		/// </summary>
		public static void InvokeFactoryObjects(List<UIFactoryObject> menuitems)
		{
			try
			{
				if (WorkSpaceLoaded != null)
					WorkSpaceLoaded.Invoke(null, null);
				UIManager.RemoveAllUIContainer();
				AddLogo();
				UIFactoryObjects = menuitems;
				foreach (var uifo in menuitems)
				{
					// The header is replaced in place, so UIFactoryObjects holds the translated
					// text.
					uifo.MenuItem.MenuHeader = ResourceManager.GetCultureSpecificValues(uifo.MenuItem.MenuHeader);
					// An id such as "512@2" is invoked as menu "512"; an id without "@" is used as
					// is.
					MenuManager.InvokeMenu(uifo.MenuItem.MenuId.Contains("@") ? uifo.MenuItem.MenuId.Substring(0, uifo.MenuItem.MenuId.IndexOf("@")) : uifo.MenuItem.MenuId, uifo.Params, uifo.MenuItem);
				}
				if (menuitems.FirstOrDefault(a => a.MenuItem.MenuId == "1001") == null)
				{
					MenuManager.InvokeMenu("1001", new object[] { "BUY", null }, null);
				}
				if (menuitems.FirstOrDefault(a => a.MenuItem.MenuId == "1002") == null)
				{
					MenuManager.InvokeMenu("1002", new object[] { "BUY", null }, null);
				}
				var orderentry = menuitems.FirstOrDefault(a => a.MenuItem.MenuId == "1001" || a.MenuItem.MenuId == "1002");
				// Runs SetVisibility on the order-entry container when no order entry was stored,
				// or when it was stored with zero width and height or a NaN height.
				if (orderentry == null
					|| (orderentry != null && orderentry.MenuItem.MenuHeight == 0
						&& orderentry.MenuItem.MenuWidth == 0)
					|| (orderentry != null && double.IsNaN(orderentry.MenuItem.MenuHeight)))
				{
					var eCC1 = UIManager.UIEntityList.FirstOrDefault(a => a != null && (a.MenuId == "1002" || a.MenuId == "1001"));
					if (eCC1 != null)
						eCC1.UIContainer.SetVisibility();
				}

				// Each selected item gets focus. Market Watch is then focused again so that it
				// ends up focused last.
				foreach (var uifo in menuitems.Where(a => a.IsSelected == true))
				{
					UIManager.SetFocus(uifo.MenuItem);
				}
				
				var uifoMW = menuitems.FirstOrDefault(a => a.MenuItem.MenuHeader == "Market Watch" && a.IsSelected == true);
				if (uifoMW != null)
					UIManager.SetFocus(uifoMW.MenuItem);
			}
			catch (Exception ex)
			{
				LogManager.WriteErrorLog(@"WSManager.cs", "InvokeFactoryObjects", ex);
			}
		}
		/// <summary>
		/// The bottom-docked, headerless logo strip ignores hit testing. It is added to
		/// UIContainerList as well as to the main container.
		/// </summary>
		private static void AddLogo()
		{
			var dtLogo = new MELBERENDockTabControl()
			{
				DockWidth = 850,
				DockHeight = 0,
				Name = "Logo",
				Dock = C1.Silverlight.Dock.Bottom,
				DockMode = DockMode.Docked,
				ShowHeader = false,
				IsHitTestVisible = false
			};

			var ftiLogo = new MELBERENDockTabItem()
			{
				Content = new LogoClient()
			};
			dtLogo.Items.Add(ftiLogo);
			UIManager.UIMainContainer.Items.Add(dtLogo);
			UIManager.UIContainerList.Add(dtLogo);
		}
		/// <summary>
		/// Returns true if the grid line setting changed, or if the live layout differs from
		/// UIFactoryObjects in count or in any element by Equals. It strips the same items
		/// SaveWorkSpace does, plus Change Password. Any exception, including a null
		/// UIFactoryObjects, is logged and returns false.
		/// </summary>
		public static bool HasWorkSpaceChanged()
		{
			try
			{
                if (User.bMWGridLineSettingWSChanged)
                    return true;
				//Get All Controls
				var menuitems = UIManager.GetUIFactoryObjects(UIManager.UIMainContainer, false, null, null, C1.Silverlight.Dock.Bottom);
				var eLV = menuitems.FirstOrDefault(a => a.MenuItem.MenuId == "1001" && a.MenuItem.IsVisible == false);
				if (eLV != null)
				{
					// A NaN height on a hidden panel is set to 0 on the live object before the
					// panel is removed from the list.
					if (double.IsNaN(eLV.MenuItem.MenuHeight))
						eLV.MenuItem.MenuHeight = 0;

					menuitems.Remove(eLV);
				}
				var eTM = menuitems.FirstOrDefault(a => a.MenuItem.MenuId == "1002" && a.MenuItem.IsVisible == false);
				if (eTM != null)
				{
					if (double.IsNaN(eTM.MenuItem.MenuHeight))
						eTM.MenuItem.MenuHeight = 0;

					menuitems.Remove(eTM);
				}
				// Skips the Change Password panel (291), open while a password change asks this,
				// and the Message Board (227), which SaveWorkSpace leaves out.
				var eCP = menuitems.FirstOrDefault(a => a.MenuItem.MenuId == "291");
				if (eCP != null)
				{
					if (double.IsNaN(eCP.MenuItem.MenuHeight))
						eCP.MenuItem.MenuHeight = 0;

					menuitems.Remove(eCP);
				}
				menuitems = menuitems.Where(a => a.MenuItem.MenuId != "227").ToList();//Message board..

				if (menuitems.Count == UIFactoryObjects.Count)
				{
					//For now, it's simpler to check if each MenuItem in the generated list matches the other one with the same index
					foreach (var uifo in menuitems)
					{
						// IndexOf finds the element's position by Equals, so with duplicate
						// entries every copy is compared against the first one's index.
						if (!uifo.Equals(UIFactoryObjects[menuitems.IndexOf(uifo)]))
							return (true);
					}
					return false;
				}
				return (true);

			}
			catch (Exception ex) { LogManager.WriteErrorLog(@"WSManager.cs", "HasWorkSpaceChanged", ex); return (false); }
		}
	}
}
