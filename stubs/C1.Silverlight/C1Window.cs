// Stand-in for ComponentOne's C1.Silverlight.C1Window (a ContentControl shown in a Popup, so it is listed by
// VisualTreeHelper.GetOpenPopups() and its content gets Loaded) (headless).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace C1.Silverlight
{
    public class C1Window : ContentControl
    {
        static DependencyProperty Reg(string name, Type type, object def, PropertyChangedCallback cb = null)
            => DependencyProperty.Register(name, type, typeof(C1Window), new PropertyMetadata(def, cb));

        public static readonly DependencyProperty HeaderProperty = Reg("Header", typeof(object), null);
        public static readonly DependencyProperty DialogResultProperty = Reg("DialogResult", typeof(MessageBoxResult), MessageBoxResult.None,
            (d, e) => { var w = (C1Window)d; if (!w.resetting && (MessageBoxResult)e.NewValue != MessageBoxResult.None) w.Close(); });
        public static readonly DependencyProperty LeftProperty = Reg("Left", typeof(double), 0.0);
        public static readonly DependencyProperty TopProperty = Reg("Top", typeof(double), 0.0);

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        /// <summary>Setting a value other than None closes the window (Closing may cancel that).</summary>
        public MessageBoxResult DialogResult { get => (MessageBoxResult)GetValue(DialogResultProperty); set => SetValue(DialogResultProperty, value); }
        public double Left { get => (double)GetValue(LeftProperty); set => SetValue(LeftProperty, value); }
        public double Top { get => (double)GetValue(TopProperty); set => SetValue(TopProperty, value); }

        /// <summary>Stand-in extra: whether the window is shown, and whether by ShowModal.</summary>
        public bool IsOpen => popup != null && popup.IsOpen;
        public bool IsModal { get; private set; }

        public event CancelEventHandler Closing;
        public event EventHandler Closed;

        Popup popup;
        bool resetting;

        public void Show() => Open(false);

        /// <summary>Headless: like Show (nothing is blocked); IsModal tells the host.</summary>
        public void ShowModal() => Open(true);

        void Open(bool modal)
        {
            if (IsOpen) return;
            IsModal = modal;
            resetting = true; DialogResult = MessageBoxResult.None; resetting = false;
            if (popup == null) popup = new Popup();
            if (popup.Child != this) popup.Child = this;
            popup.HorizontalOffset = Left; popup.VerticalOffset = Top;
            popup.IsOpen = true;
        }

        /// <summary>Raises Closing; unless cancelled, closes the popup and raises Closed.</summary>
        public void Close()
        {
            if (!IsOpen) return;
            var e = new CancelEventArgs();
            OnClosing(e);
            if (e.Cancel) return;
            popup.IsOpen = false;
            OnClosed(EventArgs.Empty);
        }

        protected virtual void OnClosing(CancelEventArgs e) => Closing?.Invoke(this, e);
        protected virtual void OnClosed(EventArgs e) => Closed?.Invoke(this, e);

        /// <summary>
        /// With no layout, the window's size is its Width and Height, and an unset (NaN) value
        /// counts as 0, so a window sized by its content is placed by its top-left corner. A host
        /// 800 wide with Width unset gives Left = 400. ComponentOne's window is centred by its
        /// rendered size instead.
        /// </summary>
        public void CenterOnScreen()
        {
            var c = Application.Current?.Host?.Content;
            if (c != null) MoveTo(Math.Max(0, (c.ActualWidth - Size(Width)) / 2), Math.Max(0, (c.ActualHeight - Size(Height)) / 2));
        }

        /// <summary>Puts the window's <paramref name="windowAnchor"/> point on the reference's point (no layout: the reference is taken at 0,0).</summary>
        public void Position(Anchor windowAnchor, FrameworkElement reference, Anchor referenceAnchor)
        {
            Point r = AnchorPoint(referenceAnchor, reference?.ActualWidth ?? 0, reference?.ActualHeight ?? 0), w = AnchorPoint(windowAnchor, Size(Width), Size(Height));
            MoveTo(r.X - w.X, r.Y - w.Y);
        }

        static double Size(double v) => double.IsNaN(v) ? 0 : v;

        static Point AnchorPoint(Anchor a, double w, double h)
        {
            switch (a)
            {
                case Anchor.TopLeft: return new Point(0, 0);
                case Anchor.TopRight: return new Point(w, 0);
                case Anchor.BottomLeft: return new Point(0, h);
                case Anchor.BottomRight: return new Point(w, h);
                case Anchor.Top: return new Point(w / 2, 0);
                default: return new Point(w / 2, h / 2);
            }
        }

        void MoveTo(double left, double top)
        {
            Left = left; Top = top;
            if (popup != null) { popup.HorizontalOffset = left; popup.VerticalOffset = top; }
        }
    }
}
