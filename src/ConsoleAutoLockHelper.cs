/*
 * Locks the console after a stretch without user activity. CheckForLock compares the time since
 * the last recorded activity with a limit and, once it is passed, closes the page's allied menus
 * and shows a modal AutoLock window. The shared autoLockWindow field holds that window while it is
 * open, so a repeated lock call does nothing, and its Closed handler clears the field so a later
 * lock can show a new one.
 */
using System.Windows;
using System.Windows.Automation;
using IxtaVel.Common;
using C1.Silverlight;
using System.Windows.Browser;
using System.Windows.Controls;
using System;

namespace IxtaVel
{
    public static class ConsoleAutoLockHelper
    {
        /// <summary>
        /// Null while no lock window is open; set by LockConsole and reset by the window's Closed
        /// handler.
        /// </summary>
        internal static AutoLock autoLockWindow = null;
        /// <summary>
        /// Checks for lock.
        /// </summary>
        public static void CheckForLock()
        {
            if (ConfigManager.CONSOLE_LOCK_FLAG)
            {
                if (UserPreference.General.IsAutoLock)
                {
                    TimeSpan objSpan;
                    // A positive AutoLockTime is taken as minutes, e.g. 5 gives 00:05:00; zero or
                    // less falls back to CONSOLE_SESSION_TIMEOUT taken as milliseconds.
                    if (UserPreference.General.AutoLockTime > 0)
                    {
                        objSpan = new TimeSpan(0, UserPreference.General.AutoLockTime, 0);
                    }
                    else
                    {
                        objSpan = new TimeSpan(0, 0, 0, 0, ConfigManager.CONSOLE_SESSION_TIMEOUT);
                    }

                    if ((DateTime.Now - User.LastUserActivityTime) > objSpan)
                    {
                        HtmlPage.Window.Invoke("CloseAllAlliedMenus");
                        LockConsole();
                    }
                    else
                    {
                        // Within the limit, the activity time is set to now, so the limit restarts
                        // from each check that does not lock.
                        User.LastUserActivityTime = DateTime.Now;
                    }
                }

            }
        }

        /// <summary>
        /// Locks the console.
        /// </summary>
        public static void LockConsole()
        {
            if (autoLockWindow == null)
            {
                autoLockWindow = new AutoLock();
                autoLockWindow.Position(Anchor.Top, UIManager.UIMainContainer, Anchor.Top);
                autoLockWindow.Closed += new EventHandler(autoLockWindow_Closed);
                autoLockWindow.ShowModal();
                User.IsConsoleInLockedState = true;
            }
        }

        /// <summary>
        /// Handles the Closed event of the autoLockWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        static void autoLockWindow_Closed(object sender, EventArgs e)
        {
            autoLockWindow = null;
        }

        /// <summary>
        /// Closes the console lock.
        /// </summary>
        public static void CloseConsoleLock()
        {
            // Closing the window raises Closed, which clears autoLockWindow.
            if (autoLockWindow != null)
                autoLockWindow.Close();
        }


    }
}
