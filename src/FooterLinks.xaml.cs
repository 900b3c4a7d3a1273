/*
 * Loads footer link definitions from the service and turns them into hyperlink buttons in the
 * footer panel. The constructor starts an asynchronous request. Its completion handler stores the
 * returned data set in dsSLLinks and raises evtLinksLoaded, whose handler picks rows by
 * nDisplayMode and login state and passes them to CreateLinks. Each button keeps its target data
 * in its Tag, which the click handler reads to open the link. Out of browser it opens in a modal
 * in-app window; in the browser it goes to a page script function. Errors in loading and building
 * are logged, not rethrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Browser;
using C1.Silverlight;
using IxtaVel.Common;
using IxtaVel.Common.LanteTorWCF;
using System.Text.RegularExpressions;
using System.IO.IsolatedStorage;

namespace IxtaVel
{
    public partial class FooterLinks : UserControl
    {
        /// <summary>
        /// Holds the data set from the last completed request; it stays null until the service
        /// answers and stays null if the call fails.
        /// </summary>
        SLDataSet dsSLLinks = null;
        public FooterLinks()
        {
            InitializeComponent();
            GetLinks();
            // The handler is attached after the request is started, but the completion handler
            // raises the event only when a subscriber exists, so this subscription must be in
            // place before the response is processed.
            evtLinksLoaded += new LinksLoaded(Links_evtLinksLoaded);
        }

        private void Links_evtLinksLoaded()
        {
            try
            {
                if (dsSLLinks != null )
                {
                    // Only table "0" is read; an empty table produces no buttons.
                    if (dsSLLinks.Tables["0"].Rows.Count > 0)
                    {
                        if (User.UserId == null)
                        {
                            // Anonymous users get rows with nDisplayMode 1 or 0, signed-in users
                            // rows with 2 or 0, so mode 0 is shown to both; for example a row with
                            // mode 2 yields a button only when User.UserId is set.
                            IEnumerable<SLDataRow> iLinksList = dsSLLinks.Tables["0"].Rows.Values.Where(x => x["nDisplayMode"].ToString() == "1" || x["nDisplayMode"].ToString() == "0");
                            if (iLinksList.Count() > 0)
                            {
                                CreateLinks(iLinksList);
                            }
                        }
                        else if (User.UserId != null)
                        {
                            IEnumerable<SLDataRow> iLinksList = dsSLLinks.Tables["0"].Rows.Values.Where(x => x["nDisplayMode"].ToString() == "2" || x["nDisplayMode"].ToString() == "0");
                            if (iLinksList.Count() > 0)
                            {
                                CreateLinks(iLinksList);
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Links.xaml.cs", "Links_evtLinksLoaded", ex);
            }
        }

        private void GetLinks()
        {
            try
            {
                WCFClient objClient = new WCFClient();
                objClient.GetLinksDetailCompleted += new EventHandler<GetLinksDetailCompletedEventArgs>(objClient_GetLinksDetailCompleted);
                objClient.GetLinksDetailAsync();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Links.xaml.cs", "GetLinks", ex);
            }
        }

        private void objClient_GetLinksDetailCompleted(object sender, GetLinksDetailCompletedEventArgs e)
        {

            try
            {
                // If the call failed, reading e.Result throws, so the assignment and the event are
                // skipped and the error is only logged.
                dsSLLinks = e.Result.ResponseSLDataSet;
                if (evtLinksLoaded != null)
                    evtLinksLoaded();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Links.xaml.cs", "objClient_GetLinksMenuDetailCompleted", ex);
            }
        }

        private string RemoveSpecialCharacters(string str)
        {
            // Deletes every run of characters other than ASCII letters, digits, underscore and
            // period; for example "Help & FAQ" becomes "HelpFAQ".
            return Regex.Replace(str, "[^a-zA-Z0-9_.]+", "", RegexOptions.Compiled);
        }

        private void CreateLinks(IEnumerable<SLDataRow> lstDataRow)
        {
            try
            {
                foreach (SLDataRow dataRow in lstDataRow)
                {
                    HyperlinkButton hylLink = new HyperlinkButton();
                    hylLink.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    hylLink.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    hylLink.Style = App.Current.Resources["HyperlinkButtonFooter"] as System.Windows.Style;
                    hylLink.Foreground = App.Current.Resources["ForeWhite"] as System.Windows.Media.Brush;
                    hylLink.Margin = new System.Windows.Thickness(0, 3, 3, -2);

                    string sTarget = Convert.ToString(dataRow["sTarget"]);
                    string sNavigateURL = Convert.ToString(dataRow["sNavigateURL"]);
                    string sPopupParams = Convert.ToString(dataRow["sPopupParams"]); 
                    // The caption is the culture-specific value looked up with the row's
                    // sDisplayName as key, while the later RSS and Chat checks compare the raw
                    // sDisplayName.
                    string sHeader = ResourceManager.GetCultureSpecificValues(Convert.ToString(dataRow["sDisplayName"]));
                    hylLink.Content = sHeader;
                    hylLink.Click += new System.Windows.RoutedEventHandler(hylLink_Click);

                    // Tag layout read by hylLink_Click: [0] URL, [1] caption stripped by
                    // RemoveSpecialCharacters, [2] popup parameters, [3] caption as shown.
                    string[] args = new string[] { sNavigateURL, RemoveSpecialCharacters(sHeader), sPopupParams ,sHeader};
                    hylLink.Tag = args;

                    // The RSS row's URL and caption are written to the application-wide isolated
                    // storage settings under RSSUrl and RSSHeader, overwriting any earlier values.
                    if (Convert.ToString(dataRow["sName"]) == "RSSReader")
                    {
                        IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
                        appSettings["RSSUrl"] = sNavigateURL;
                        appSettings["RSSHeader"] = sHeader;
                    }
                    else if (Convert.ToString(dataRow["sDisplayName"]) == "Chat")
                    {
                        string absoluteUri = App.Current.Host.Source.AbsoluteUri;
                        sNavigateURL = absoluteUri.Substring(0, absoluteUri.IndexOf("/ClientBin"))
                                   + "/IxtaVelAllied.aspx?MenuId=" + "2000&UserID=" + User.UserId + "&GroupId=" + User.GroupId + "&OCToken="
                                    + User.OCToken + "&ManagerId=" + User.ManagerIP + "&UserCode=" + User.UserCode + "&GroupCode=" + User.GroupCode + "&Product=LANTETOR";
                    }

                    // Buttons whose raw display name is RSS Reader or Chat are built but never
                    // added to the panel, so they do not appear in the footer.
                    if (Convert.ToString(dataRow["sDisplayName"]) != "RSS Reader" && Convert.ToString(dataRow["sDisplayName"]) != "Chat")
                    {
                        this.stkpnlFooterLinks.Children.Add(hylLink);
                    }
                }
            }
            catch (Exception ex)
            {
                // One failing row ends the loop; buttons already added before it stay in the
                // panel.
                LogManager.WriteErrorLog("Links.xaml.cs", "CreateLinks", ex);
            }
        }


        void hylLink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            HyperlinkButton hylLink = sender as HyperlinkButton;
            string[] args = hylLink.Tag as string[];
            // Out of browser there is no hosting page to script, so the link opens in an in-app
            // modal window; in the browser a page script function handles it.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                
                LanteTorAllied contentIFrame = new LanteTorAllied(args[0]);
                contentIFrame.Header = args[3];
                Grid grid = Application.Current.RootVisual as Grid;
                // The window is 200 pixels smaller than the root grid in each dimension and
                // centred on it; for example a 1200 by 900 grid gives a 1000 by 700 window.
                contentIFrame.Height = grid.ActualHeight - 200;
                contentIFrame.Width = grid.ActualWidth - 200;
                contentIFrame.Position(Anchor.Middle, grid, Anchor.Middle);
                contentIFrame.ShowModal();
            }
            else
            {
                // Passes the URL, stripped caption and popup parameters, plus two trailing null
                // arguments, to the page's InvokeFooterMenusWithParams function.
                HtmlPage.Window.Invoke("InvokeFooterMenusWithParams", args[0], args[1], args[2], null, null);
            }
        }

        /// <summary>
        /// Private event used only to hand control from the service callback to
        /// Links_evtLinksLoaded inside this control.
        /// </summary>
        private delegate void LinksLoaded();
        private event LinksLoaded evtLinksLoaded;
    }
}
