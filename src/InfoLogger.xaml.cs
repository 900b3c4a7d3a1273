/*
 * Builds a panel for switching logging on or off for each menu module, and for viewing today's
 * info and error logs. The constructor starts an asynchronous download of InfoLog.xml from the
 * server. When it completes, the handler seeds a copy in isolated storage if none exists yet,
 * validates it through InfoLogManager, and adds one checkbox per Menu element, recording each
 * state in the manager's dictionary. Apply copies every checkbox state into both
 * InfoLogManager.AllowedModules and the static LogManager.AllowedModules, then persists it with
 * UpdateXDoc. The report buttons fill the grid from today's CSV files in isolated storage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Net;
using System.Collections.Generic;
using IxtaVel.Common;
using System.IO;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;

namespace IxtaVel
{
	public partial class InfoLogger : UserControl
	{
        /// <summary>
        /// Absolute address of the server's InfoLog.xml, built in the constructor from the package
        /// location.
        /// </summary>
        Uri uriInfoLog;
        /// <summary>
        /// Result of ValidateFile; it is serialized back to text and read element by element to
        /// create the checkboxes.
        /// </summary>
        XDocument xDocValidated;
        /// <summary>
        /// Server copy of the settings; it stays null when the download fails.
        /// </summary>
        XDocument xDocServer;
        /// <summary>
        /// Shared by every handler here and also used as the control's DataContext.
        /// </summary>
        InfoLogManager objInfoLog;
        public InfoLogger()
        {
            try
            {
                InitializeComponent();
                objInfoLog = new InfoLogManager();
                this.DataContext = objInfoLog;
                string sXapPath = Application.Current.Host.Source.AbsoluteUri;
                int iClientBinIndex = sXapPath.IndexOf("/ClientBin");
                sXapPath = sXapPath.Substring(0, iClientBinIndex) + "/ClientBin/Files/InfoLog.xml";
                uriInfoLog = new Uri(sXapPath, UriKind.Absolute);
                WebClient c = new WebClient();
                c.DownloadStringCompleted += new DownloadStringCompletedEventHandler(c_DownloadStringCompleted);
                // The download is asynchronous, so the constructor returns before any checkbox
                // exists, and Apply has nothing to copy until the completion handler has run.
                c.DownloadStringAsync(uriInfoLog);
            }
            catch (Exception ex)
            {
                IxtaVel.Common.LogManager.WriteErrorLog("InfoLogger.cs", "InfoLogger", ex);
            }
        }

        private void c_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // bfileExists is read only after CheckFileExists runs, and it is checked again
                // after seeding so that the new copy is seen.
                objInfoLog.CheckFileExists();
                StringReader sr;
                if (e.Error == null)
                {
                    sr = new StringReader(e.Result);
                    xDocServer = XDocument.Load(sr);
                    if (objInfoLog.bfileExists == false)
                    {
                        objInfoLog.SaveFileInIsoStorage(xDocServer);
                        objInfoLog.CheckFileExists();
                    }

                }

                // When the download failed, xDocServer is still null and ValidateFile receives
                // null. After a seed the check is repeated, so the first open builds the checkboxes too.
                if (objInfoLog.bfileExists == true)
                {
                    xDocValidated = objInfoLog.ValidateFile(xDocServer);
                    sr = new StringReader(xDocValidated.ToString());
                    System.Xml.XmlReader reader = System.Xml.XmlReader.Create(sr);

                    string sName = string.Empty;
                    string sState = string.Empty;
                    while (reader.Read())
                    {
                        // Only Menu elements become checkboxes. Attributes are read by position,
                        // first as the name and second as the state, whatever they are called.
                        // sName and sState are declared outside the loop, so a Menu element
                        // without attributes reuses the values from the previous one.
                        if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Menu")
                        {
                            if (reader.MoveToFirstAttribute())
                                sName = reader.Value;
                            if (reader.MoveToNextAttribute())
                                sState = reader.Value;

                            CheckBox cbx = new CheckBox();
                            // The module name is stored in Name as well as shown as Content,
                            // because Apply uses Name as the key.
                            cbx.Name = sName;
                            cbx.Content = sName;
                            // Opaque red text, given as ARGB 255, 255, 18, 18.
                            cbx.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 18, 18));

                            // Only the exact, case-sensitive value "ON" gives a checked box. "on",
                            // an empty value or a missing second attribute all give an unchecked
                            // box.
                            if (sState == "ON")
                            {
                                cbx.IsChecked = true;
                                //Add in Dictionary
                                objInfoLog.FillDictionary(sName, true);
                            }
                            else
                            {
                                cbx.IsChecked = false;
                                //Add in Dictionary
                                objInfoLog.FillDictionary(sName, false);
                            }
                            // Checkboxes are added in document order. Apply casts every child of
                            // stkControl to CheckBox, so this panel must hold nothing else.
                            stkControl.Children.Add(cbx);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("InfoLogger.cs", "c_DownloadStringCompleted", ex);
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both maps are emptied first, so afterwards they hold exactly the current
                // checkboxes. The LogManager map is static, so the change reaches beyond this
                // control.
                objInfoLog.AllowedModules.Clear();
                LogManager.AllowedModules.Clear();
                foreach (var module in stkControl.Children)
                {
                    CheckBox cbx = (CheckBox)module;
                    // IsChecked.Value needs a non-null state. These checkboxes are created
                    // two-state, so it is always true or false.
                    objInfoLog.AllowedModules.Add(cbx.Name, cbx.IsChecked.Value);
                    LogManager.AllowedModules.Add(cbx.Name, cbx.IsChecked.Value);
                }

                // The selection is written back only when the stored copy exists. Otherwise it
                // applies only to the in-memory maps.
                objInfoLog.CheckFileExists();
                if (objInfoLog.bfileExists == true)
                    objInfoLog.UpdateXDoc();

            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("InfoLogger.cs", "btnApply_Click", ex);
            }
        }

        /// <summary>
        /// Reads today's file InfoLogDir/InfoLogYYYYMMDD.csv, with the year padded to four digits
        /// and the month and day to two. Each trimmed, non-blank line is split on commas and mapped
        /// by position into six properties. Every such line therefore needs at least six values; a
        /// shorter line throws IndexOutOfRangeException, which the IsolatedStorageException catch
        /// does not handle.
        /// </summary>
        private List<InfoLogParameter> GetCSVData()
        {
            var qryResult = new List<InfoLogParameter>();
            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storage.FileExists("InfoLogDir/InfoLog" + DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".csv"))
                    {
                        IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream("InfoLogDir/InfoLog" + DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".csv", FileMode.Open, storage);
                        using (StreamReader reader = new StreamReader(isoFileStream))
                        {
                            string line;
                            string[] lstValue = { };

                            line = reader.ReadLine();
                            while (line != null)
                            {
                                line = line.Trim();
                                if (line.Length > 0)
                                {
                                    lstValue = line.Split(',');
                              
                                    //Fill in the list
                                    InfoLogParameter parObj = new InfoLogParameter();
                                    parObj.DateTime = lstValue[0];
                                    parObj.UserID = lstValue[1];
                                    parObj.GroupID = lstValue[2];
                                    parObj.SessionID = lstValue[3];
                                    parObj.InfoData = lstValue[4];
                                    parObj.Module = lstValue[5];
                           
                                    //Add in parameter list
                                    qryResult.Add(parObj);
                                }
                                //read next row
                                line = reader.ReadLine();
                            }
                            reader.Close();
                            isoFileStream.Close();
                        }
                    }
                }
            }
            catch (IsolatedStorageException)
            {
            }

            // Empty when today's file does not exist or the store raised an
            // IsolatedStorageException.
            return qryResult;
        }

        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            // The grid is rebound to a freshly read list on every click, so rows added to the file
            // since the last read appear.
            dgLogData.ItemsSource = GetCSVData();
        }

        private void btnErrorLog_Click(object sender, RoutedEventArgs e)
        {
            dgLogData.ItemsSource = GetErrorLogData();
        }

        /// <summary>
        /// Follows the same path as GetCSVData for ErrorLogDir/ErrorLogYYYYMMDD.csv, but maps seven
        /// positional fields. If a stack trace contains commas, Split spreads it over extra
        /// elements and only the part before its first comma reaches StackTrace.
        /// </summary>
        private List<ErrorLogParameter> GetErrorLogData()
        {
            var qryResult = new List<ErrorLogParameter>();
            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storage.FileExists("ErrorLogDir/ErrorLog" + DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".csv"))
                    {
                        IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream("ErrorLogDir/ErrorLog" + DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".csv", FileMode.Open, storage);
                        using (StreamReader reader = new StreamReader(isoFileStream))
                        {
                            string line;
                            string[] lstValue = { };

                            line = reader.ReadLine();
                            while (line != null)
                            {
                                line = line.Trim();
                                if (line.Length > 0)
                                {
                                    lstValue = line.Split(',');

                                    //Fill in the list
                                    ErrorLogParameter parObj = new ErrorLogParameter();
                                    parObj.DateTime = lstValue[0];
                                    parObj.UserID = lstValue[1];
                                    parObj.GroupID = lstValue[2];
                                    parObj.SessionID = lstValue[3];
                                    parObj.PageName = lstValue[4];
                                    parObj.FunctionName = lstValue[5];
                                    parObj.StackTrace = lstValue[6];

                                    //Add in parameter list
                                    qryResult.Add(parObj);
                                }

                                //read next row
                                line = reader.ReadLine();
                            }
                            reader.Close();
                            isoFileStream.Close();
                        }
                    }
                }
            }
            catch (IsolatedStorageException)
            {
            }

            return qryResult;
        }
	}
}
