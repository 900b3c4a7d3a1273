using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Linq;

namespace IxtaVel.Common
{
    #region LogManager

    /// <summary>
    /// Writes the day's logs to isolated storage, one comma-separated line each:
    /// ErrorLogDir/ErrorLogyyyyMMdd.csv (DateTime,UserID,GroupID,SessionID,PageName,FunctionName,StackTrace) and
    /// InfoLogDir/InfoLogyyyyMMdd.csv (DateTime,UserID,GroupID,SessionID,InfoData,Module). Commas and line breaks
    /// inside values are replaced so each line keeps its columns.
    /// </summary>
    public static class LogManager
    {
        private static readonly object objLock = new object();

        /// <summary>True once <see cref="InitiateLogParams"/> has read the module switches.</summary>
        public static bool bSuccess = false;

        /// <summary>Info-log switch per module.</summary>
        public static Dictionary<string, bool> AllowedModules = new Dictionary<string, bool>();

        /// <summary>Reads the switches of the stored InfoLog.xml into <see cref="AllowedModules"/>.</summary>
        public static void InitiateLogParams()
        {
            try
            {
                XDocument objDoc = InfoLogManager.ReadStoredFile();
                lock (objLock)
                {
                    AllowedModules.Clear();
                    foreach (XElement objMenu in objDoc == null ? new XElement[0] : objDoc.Descendants("Menu"))
                        AllowedModules[InfoLogManager.GetAttribute(objMenu, 0)] = InfoLogManager.GetAttribute(objMenu, 1) == "ON";
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                WriteErrorLog("LogManager.cs", "InitiateLogParams", ex);
            }
        }

        /// <summary>Logs an exception (type, message and stack trace) of a page's function.</summary>
        public static void WriteErrorLog(string strPageName, string strFunctionName, Exception objException)
        {
            WriteErrorLog(strPageName, strFunctionName, objException == null ? string.Empty : objException.GetType().Name + ": " + objException.Message + " " + objException.StackTrace);
        }

        /// <summary>Logs an error text of a page's function.</summary>
        public static void WriteErrorLog(string strPageName, string strFunctionName, string strError)
        {
            AppendLine("ErrorLog", strPageName, strFunctionName, strError);
        }

        /// <summary>Logs an information text of a module when the module is switched on.</summary>
        public static void WriteInfoLog(string strModule, string strInfoData)
        {
            bool bAllowed;
            lock (objLock)
                if (!AllowedModules.TryGetValue(strModule, out bAllowed) || !bAllowed)
                    return;
            AppendLine("InfoLog", strInfoData, strModule);
        }

        private static void AppendLine(string strPrefix, params string[] arrValues)
        {
            try
            {
                string strLine = string.Join(",", new string[] { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), User.UserId, User.GroupId, User.OCTransactionId }.Concat(arrValues)
                    .Select(s => (s ?? string.Empty).Replace(",", ";").Replace("\r", " ").Replace("\n", " ").Trim()));
                string strDir = strPrefix + "Dir";
                lock (objLock)
                {
                    using (IsolatedStorageFile objStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!objStore.DirectoryExists(strDir))
                            objStore.CreateDirectory(strDir);
                        using (IsolatedStorageFileStream objStream = new IsolatedStorageFileStream(strDir + "/" + strPrefix + DateTime.Now.ToString("yyyyMMdd") + ".csv", FileMode.OpenOrCreate, objStore))
                        {
                            objStream.Seek(0, SeekOrigin.End);
                            using (StreamWriter objWriter = new StreamWriter(objStream))
                                objWriter.WriteLine(strLine);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Logging never throws into its caller.
            }
        }
    }

    #endregion

    #region InfoLogManager

    /// <summary>
    /// The stored InfoLog.xml (InfoLogDir/InfoLog.xml): &lt;InfoLog&gt;&lt;Menu Name="Login" State="ON" /&gt;...&lt;/InfoLog&gt;,
    /// name first and state second. Data context of the log viewer.
    /// </summary>
    public class InfoLogManager
    {
        private const string FILE_NAME = "InfoLogDir/InfoLog.xml";

        /// <summary>Set by <see cref="CheckFileExists"/>.</summary>
        public bool bfileExists = false;

        /// <summary>Module switches shown by the viewer.</summary>
        public Dictionary<string, bool> AllowedModules { get; set; } = new Dictionary<string, bool>();

        /// <summary>Sets <see cref="bfileExists"/> to whether the stored file exists.</summary>
        public void CheckFileExists()
        {
            using (IsolatedStorageFile objStore = IsolatedStorageFile.GetUserStoreForApplication())
                bfileExists = objStore.FileExists(FILE_NAME);
        }

        /// <summary>Stores the document as InfoLog.xml (replacing it).</summary>
        public void SaveFileInIsoStorage(XDocument objDoc)
        {
            try
            {
                using (IsolatedStorageFile objStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!objStore.DirectoryExists("InfoLogDir"))
                        objStore.CreateDirectory("InfoLogDir");
                    using (IsolatedStorageFileStream objStream = new IsolatedStorageFileStream(FILE_NAME, FileMode.Create, objStore))
                        objDoc.Save(objStream);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("InfoLogManager.cs", "SaveFileInIsoStorage", ex);
            }
        }

        /// <summary>
        /// Brings the stored file in line with the site's copy: the site's modules in its order, each keeping its stored
        /// state. Stores and returns the result; without a site copy, the stored file.
        /// </summary>
        public XDocument ValidateFile(XDocument objServerDoc)
        {
            XDocument objLocal = ReadStoredFile();
            if (objServerDoc == null)
                return objLocal ?? new XDocument(new XElement("InfoLog"));
            Dictionary<string, string> dStates = objLocal == null ? new Dictionary<string, string>()
                : objLocal.Descendants("Menu").GroupBy(m => GetAttribute(m, 0)).ToDictionary(g => g.Key, g => GetAttribute(g.First(), 1));
            XDocument objResult = new XDocument(new XElement("InfoLog", objServerDoc.Descendants("Menu").Select(m => new XElement("Menu",
                new XAttribute("Name", GetAttribute(m, 0)), new XAttribute("State", dStates.ContainsKey(GetAttribute(m, 0)) ? dStates[GetAttribute(m, 0)] : GetAttribute(m, 1))))));
            SaveFileInIsoStorage(objResult);
            return objResult;
        }

        /// <summary>Sets a module's switch here and in the logger.</summary>
        public void FillDictionary(string strModule, bool bAllowed)
        {
            AllowedModules[strModule] = bAllowed;
            LogManager.AllowedModules[strModule] = bAllowed;
        }

        /// <summary>Writes the switches of <see cref="AllowedModules"/> into the stored file.</summary>
        public void UpdateXDoc()
        {
            XDocument objDoc = ReadStoredFile() ?? new XDocument(new XElement("InfoLog"));
            foreach (KeyValuePair<string, bool> objModule in AllowedModules)
            {
                XElement objMenu = objDoc.Descendants("Menu").FirstOrDefault(m => GetAttribute(m, 0) == objModule.Key);
                if (objMenu == null)
                    objDoc.Root.Add(objMenu = new XElement("Menu", new XAttribute("Name", objModule.Key)));
                XAttribute objState = objMenu.Attributes().Skip(1).FirstOrDefault();
                if (objState == null)
                    objMenu.Add(objState = new XAttribute("State", string.Empty));
                objState.Value = objModule.Value ? "ON" : "OFF";
            }
            SaveFileInIsoStorage(objDoc);
        }

        internal static XDocument ReadStoredFile()
        {
            using (IsolatedStorageFile objStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!objStore.FileExists(FILE_NAME))
                    return null;
                using (IsolatedStorageFileStream objStream = new IsolatedStorageFileStream(FILE_NAME, FileMode.Open, objStore))
                    return XDocument.Load(objStream);
            }
        }

        /// <summary>The attribute at a position (0 = module name, 1 = state), as the viewer reads them.</summary>
        internal static string GetAttribute(XElement objMenu, int iIndex)
        {
            XAttribute objAttribute = objMenu.Attributes().Skip(iIndex).FirstOrDefault();
            return objAttribute == null ? (iIndex == 0 ? string.Empty : "OFF") : objAttribute.Value;
        }
    }

    #endregion

    #region Log rows

    /// <summary>A line of the info log.</summary>
    public class InfoLogParameter
    {
        public string DateTime { get; set; }
        public string UserID { get; set; }
        public string GroupID { get; set; }
        public string SessionID { get; set; }
        public string InfoData { get; set; }
        public string Module { get; set; }
    }

    /// <summary>A line of the error log.</summary>
    public class ErrorLogParameter
    {
        public string DateTime { get; set; }
        public string UserID { get; set; }
        public string GroupID { get; set; }
        public string SessionID { get; set; }
        public string PageName { get; set; }
        public string FunctionName { get; set; }
        public string StackTrace { get; set; }
    }

    #endregion
}
