using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using IxtaVel.Common;

namespace IxtaVel
{
    /// <summary>Shows a page: the root visual is a Grid whose children are replaced by it.</summary>
    public static class UINavigator
    {
        public static void Navigate(UIElement objControl)
        {
            try
            {
                Grid objRoot = Application.Current.RootVisual as Grid;
                if (objRoot == null)
                    Application.Current.RootVisual = objRoot = new Grid();
                objRoot.Children.Clear();
                if (objControl != null)
                    objRoot.Children.Add(objControl);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("UINavigator.cs", "Navigate", ex);
            }
        }
    }
}

namespace IxtaVel.Common
{
    /// <summary>Loaded assemblies of a package (entry first); the on-screen keypad passes the key text in UserState.</summary>
    public class LoadXapCompletedEventArgs : AsyncCompletedEventArgs
    {
        public LoadXapCompletedEventArgs(List<Assembly> lstAssemblies, Exception objError, bool bCancelled, object objUserState)
            : base(objError, bCancelled, objUserState)
        {
            Assemblies = lstAssemblies ?? new List<Assembly>();
        }

        public List<Assembly> Assemblies { get; private set; }
    }

    #region ProductXAPLoader

    /// <summary>
    /// Loads the packages of the allowed products ({root}ClientBin/&lt;package&gt;.xap: a zip of AppManifest.xaml and the
    /// assemblies it lists) and creates their controls. Product "0" is the shell (the loaded assembly IxtaVel).
    /// </summary>
    public static class ProductXAPLoader
    {
        public delegate void DownloadCompleted();
        /// <summary>Raised on a later turn when every package asked for is loaded or has failed.</summary>
        public static event DownloadCompleted evtCompleteHandler;

        private static readonly Dictionary<string, List<Assembly>> dProductAssemblies = new Dictionary<string, List<Assembly>>();
        private static int iPending = 0;

        /// <summary>Downloads and loads every allowed product's package not loaded yet; failures are logged and skipped.</summary>
        public static void LoadProductXAP()
        {
            List<KeyValuePair<string, string>> lstToLoad = User.AllowedProductsList.Where(p => p.Key != "0" && !string.IsNullOrEmpty(p.Value) && !dProductAssemblies.ContainsKey(p.Key)).ToList();
            iPending = lstToLoad.Count + 1;
            foreach (KeyValuePair<string, string> objProduct in lstToLoad)
            {
                WebClient objClient = new WebClient();
                objClient.OpenReadCompleted += new OpenReadCompletedEventHandler(objClient_OpenReadCompleted);
                objClient.OpenReadAsync(new Uri(CommonMethods.GetSiteRoot() + "ClientBin/" + objProduct.Value + ".xap", UriKind.Absolute), objProduct.Key);
            }
            SynchronizationContext objContext = SynchronizationContext.Current ?? new SynchronizationContext();
            objContext.Post(new SendOrPostCallback(state => PackageDone()), null);
        }

        private static void objClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                    throw e.Error;
                using (Stream objStream = e.Result)
                    dProductAssemblies[(string)e.UserState] = LoadPackage(objStream);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ProductXAPLoader.cs", "objClient_OpenReadCompleted", ex);
            }
            PackageDone();
        }

        private static void PackageDone()
        {
            if (Interlocked.Decrement(ref iPending) == 0 && evtCompleteHandler != null)
                evtCompleteHandler();
        }

        /// <summary>
        /// Loads the assemblies named by the AssemblyPart elements of a package's AppManifest.xaml, entry assembly first;
        /// assemblies already loaded (e.g. this library) are reused.
        /// </summary>
        public static List<Assembly> LoadPackage(Stream objXapStream)
        {
            List<Assembly> lstAssemblies = new List<Assembly>();
            MemoryStream objBuffer = new MemoryStream();
            objXapStream.CopyTo(objBuffer);
            using (ZipArchive objZip = new ZipArchive(objBuffer, ZipArchiveMode.Read))
            {
                XDocument objManifest;
                using (Stream objManifestStream = objZip.GetEntry("AppManifest.xaml").Open())
                    objManifest = XDocument.Load(objManifestStream);
                string strEntry = (string)objManifest.Root.Attribute("EntryPointAssembly");
                foreach (XElement objPart in objManifest.Descendants().Where(x => x.Name.LocalName == "AssemblyPart"))
                {
                    string strSource = (string)objPart.Attribute("Source");
                    string strName = Path.GetFileNameWithoutExtension(strSource);
                    Assembly objAssembly = FindLoadedAssembly(strName);
                    if (objAssembly == null)
                        using (Stream objDll = objZip.GetEntry(strSource).Open())
                        using (MemoryStream objBytes = new MemoryStream())
                        {
                            objDll.CopyTo(objBytes);
                            objAssembly = Assembly.Load(objBytes.ToArray());
                        }
                    lstAssemblies.Insert(strName == strEntry ? 0 : lstAssemblies.Count, objAssembly);
                }
            }
            return lstAssemblies;
        }

        /// <summary>The assemblies of a product: "0" the shell's; others those of its loaded package (else none).</summary>
        public static List<Assembly> GetProductAssemblies(string strProductId)
        {
            if (strProductId == "0")
            {
                Assembly objShell = FindLoadedAssembly("IxtaVel") ?? (Application.Current == null ? null : Application.Current.GetType().Assembly);
                return objShell == null ? new List<Assembly>() : new List<Assembly>() { objShell };
            }
            List<Assembly> lstAssemblies;
            return dProductAssemblies.TryGetValue(strProductId ?? string.Empty, out lstAssemblies) ? lstAssemblies : new List<Assembly>();
        }

        /// <summary>
        /// Creates a product's control "&lt;assembly&gt;.&lt;type&gt;" (e.g. "IxtaVel.Trading.Footer"), else the UserControl of
        /// that simple name in the product's assemblies; null (logged) when there is none.
        /// </summary>
        public static UserControl LoadControl(string strProductId, string strAssemblyName, string strTypeName)
        {
            try
            {
                List<Assembly> lstAssemblies = GetProductAssemblies(strProductId);
                Type objType = lstAssemblies.Select(a => a.GetType(strAssemblyName + "." + strTypeName, false)).FirstOrDefault(t => t != null)
                    ?? lstAssemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == strTypeName && typeof(UserControl).IsAssignableFrom(t));
                if (objType == null)
                    throw new TypeLoadException("Product " + strProductId + " has no control " + strAssemblyName + "." + strTypeName + ".");
                return (UserControl)Activator.CreateInstance(objType);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ProductXAPLoader.cs", "LoadControl", ex.InnerException ?? ex);
                return null;
            }
        }

        private static Assembly FindLoadedAssembly(string strName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == strName);
        }
    }

    #endregion

    /// <summary>
    /// Hands an operation to its product's service manager: "0" = IxtaVel.IxtaVelServiceManager; another product = the
    /// type of its package whose name ends with "ServiceManager"; each has static InvokeOperation(string, object[]).
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>Runs an operation of a product; failures are logged.</summary>
        public static void InvokeOperation(string strProductId, string strOperationId, params object[] param)
        {
            try
            {
                MethodInfo objMethod = ProductXAPLoader.GetProductAssemblies(strProductId)
                    .SelectMany(a => strProductId == "0" ? new Type[] { a.GetType("IxtaVel.IxtaVelServiceManager", false) } : a.GetExportedTypes().Where(t => t.Name.EndsWith("ServiceManager")).ToArray())
                    .Where(t => t != null).Select(t => t.GetMethod("InvokeOperation", new Type[] { typeof(string), typeof(object[]) })).FirstOrDefault(m => m != null && m.IsStatic);
                if (objMethod == null)
                    throw new MissingMethodException("Product " + strProductId + " has no service manager.");
                objMethod.Invoke(null, new object[] { strOperationId, param });
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ServiceManager.cs", "InvokeOperation", ex.InnerException ?? ex);
            }
        }
    }
}
