using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IxtaVel.Common;

namespace IxtaVel
{
    /// <summary>
    /// A Control that shows Digital Clock on the UI.
    /// </summary>
    public partial class AnalogClock : UserControl
    {
        /// <summary>
        /// The format used to display the time as a string.
        /// </summary>
        private const string DigitalDisplayFormat = "{0}:{1}:{2}";

        /// <summary>
        /// DispatcherTimer used to refresh the display.
        /// </summary>
        protected DispatcherTimer timer;

        private DateTime dt;
        private DateTime lostSeconds;
        private TimeSpan tsOffset;

        public AnalogClock()
        {
            this.InitializeComponent();
            Loaded += new RoutedEventHandler(AnalogClock_Loaded);
            Unloaded +=new RoutedEventHandler(AnalogClock_Unloaded);
        }

        private void AnalogClock_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
                timer.Stop();
        }

        private void AnalogClock_Loaded(object sender, RoutedEventArgs e)
        {
            // Only set here and never read by the shown code.
            lostSeconds = DateTime.Now;
            SetClock();
        }

        private void SetClock()
        {
            dt = User.OdinMgrDate;
            // The whole date and time difference is kept, so a server a day ahead or behind the
            // local clock keeps its own date on every tick. The date fields are set only here.
            tsOffset = dt - DateTime.Now;

            Update(dt);
            txtDay.Text = Convert.ToString(dt.Day);
            txtMonth.Text = dt.ToString("MMM");
            txtYear.Text = Convert.ToString(dt.Year);
            
            // A timer is created on every Load, while the old one is only stopped on Unload, so
            // reloading never leaves two timers running.
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            SetClockInterval(new TimeSpan(0, 0, 0, 1));
            timer.Start();
        }

        /// <summary>
        /// Handles the DispatcherTimer.Tick event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Server time is the local clock plus the fixed offset captured at load.
            dt = DateTime.Now.Add(tsOffset);
            // The "00" format gives two digits, e.g. second 7 shows as "0" and "7".
            txtLstSec.Text = dt.Second.ToString("00").Last().ToString();
            txtFrstSec.Text = dt.Second.ToString("00").First().ToString();
            Update(dt);
        }
        /// <summary>
        /// Sets the interval at which the clock display will refresh.
        /// </summary>
        /// <param name="timeSpan"></param>
        public virtual void SetClockInterval(TimeSpan timeSpan)
        {
            timer.Interval = timeSpan;
        }
        /// <summary>
        /// Updates the clock display based on the passed values. 
        /// </summary>
        public void Update(DateTime clockData)
        {
            txtFrstHour.Text = clockData.Hour.ToString("00").First().ToString();
            txtSecndHour.Text = clockData.Hour.ToString("00").Last().ToString();
            txtFrstMin.Text = clockData.Minute.ToString("00").First().ToString();
            txtSecndMin.Text = clockData.Minute.ToString("00").Last().ToString();

            // Writes the displayed time back to User, so the next SetClock starts from the last
            // shown value.
            User.OdinMgrDate = clockData;
            User.OdinMgrTime = clockData.ToString("HH:mm:ss");
        }
    }
}
