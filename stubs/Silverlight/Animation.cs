// Stand-in for Silverlight 5's System.Windows.Media.Animation (Storyboard, Timeline, ObjectAnimationUsingKeyFrames,
// DiscreteObjectKeyFrame, KeyTime) and System.Windows.VisualStateManager/VisualStateGroup/VisualState (headless: Begin
// applies each animation's final value at once, Completed follows after the key frames' time; Stop restores the values).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) => new KeyTime { TimeSpan = timeSpan };
        public static implicit operator KeyTime(TimeSpan timeSpan) => FromTimeSpan(timeSpan);
    }

    public abstract class Timeline : DependencyObject
    {
        public event EventHandler Completed;
        internal void RaiseCompleted() => Completed?.Invoke(this, EventArgs.Empty);
        internal DependencyObject target;
        internal virtual double Ms => 0;
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
        public static void SetTarget(Timeline timeline, DependencyObject target) => timeline.target = target;
        public static void SetTargetName(Timeline element, string name) => element.SetValue(TargetNameProperty, name);
        public static string GetTargetName(Timeline element) => (string)element.GetValue(TargetNameProperty);
        public static void SetTargetProperty(Timeline element, PropertyPath path) => element.SetValue(TargetPropertyProperty, path);
        public static PropertyPath GetTargetProperty(Timeline element) => (PropertyPath)element.GetValue(TargetPropertyProperty);

        public PresentationFrameworkCollection<Timeline> Children { get; } = new PresentationFrameworkCollection<Timeline>();
        internal FrameworkElement owner; // where TargetName is looked up
        readonly List<Action> restore = new List<Action>();
        DispatcherTimer timer;
        internal override double Ms => Children.Select(c => c.Ms).DefaultIfEmpty(0).Max();

        public void Begin()
        {
            Stop();
            Apply(this, null, null);
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(1, Ms)) };
            timer.Tick += (s, e) => { Stop(false); foreach (var c in Children) c.RaiseCompleted(); RaiseCompleted(); };
            timer.Start();
        }

        void Apply(Timeline tl, DependencyObject tgt, string name)
        {
            if (tl.GetValue(TargetNameProperty) is string n) { name = n; tgt = null; }
            tgt = tl.target ?? tgt;
            if (tl is Storyboard sb) { foreach (var c in sb.Children) Apply(c, tgt, name); return; }
            tgt = tgt ?? (name == null ? null : (owner?.FindName(name) ?? (Application.Current?.RootVisual is UIElement r ? FrameworkElement.FindInSubtree(r, name) : null)) as DependencyObject);
            var segs = BindingExpression.Split(GetTargetProperty(tl)?.Path);
            object obj = tgt;
            for (int i = 0; i < segs.Count - 1 && obj != null; i++) BindingExpression.Step(obj, segs[i], out obj, out _, out _);
            if (!(obj is DependencyObject d) || segs.Count == 0 || !BindingExpression.Step(d, segs.Last(), out var cur, out _, out var dp) || dp == null) return;
            var frames = (tl as ObjectAnimationUsingKeyFrames)?.KeyFrames;
            if (frames == null || frames.Count == 0) return;
            // Only the value of the key frame with the latest KeyTime is set, and at once. In
            // Silverlight each discrete key frame takes effect in turn when its KeyTime is
            // reached.
            object v = frames.OrderBy(f => f.KeyTime.TimeSpan).Last().Value;
            bool had = d.HasLocalValue(dp);
            d.SetValueCore(dp, v == null || dp.PropertyType.IsInstanceOfType(v) ? v : Binding.ConvertTo(v, dp.PropertyType));
            restore.Add(() => { if (had) d.SetValueCore(dp, cur); else d.ClearValue(dp); });
        }

        public void Stop() => Stop(true);

        void Stop(bool undo)
        {
            timer?.Stop(); timer = null;
            if (undo) for (int i = restore.Count - 1; i >= 0; i--) restore[i]();
            if (undo) restore.Clear();
        }

        /// <summary>
        /// Seek has an empty body in this stub, unlike Silverlight, where it moves the storyboard's
        /// current time to the given offset.
        /// </summary>
        public void Seek(TimeSpan offset) { }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        public PresentationFrameworkCollection<ObjectKeyFrame> KeyFrames { get; } = new PresentationFrameworkCollection<ObjectKeyFrame>();
        internal override double Ms => KeyFrames.Select(f => f.KeyTime.TimeSpan.TotalMilliseconds).DefaultIfEmpty(0).Max();
    }
}

namespace System.Windows
{
    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(System.Collections.IList), typeof(VisualStateManager), null);

        public static System.Collections.IList GetVisualStateGroups(FrameworkElement obj)
        {
            var l = (System.Collections.IList)obj.GetValue(VisualStateGroupsProperty);
            if (l == null) obj.SetValue(VisualStateGroupsProperty, l = new List<VisualStateGroup>());
            return l;
        }

        /// <summary>Finds the state in the groups of the control or of its root element and applies its storyboard at once.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // useTransitions is ignored in this stub. In Silverlight, passing true plays the
            // group's matching VisualTransition before the new state is set.
            foreach (var h in new[] { control }.Concat(control.GetVisualChildren().OfType<FrameworkElement>()))
                foreach (var g in (h.GetValue(VisualStateGroupsProperty) as System.Collections.IList)?.OfType<VisualStateGroup>() ?? Enumerable.Empty<VisualStateGroup>())
                {
                    var st = g.States.FirstOrDefault(s => s.Name == stateName);
                    if (st == null) continue;
                    if (g.CurrentState != st)
                    {
                        g.CurrentState?.Storyboard?.Stop();
                        g.CurrentState = st;
                        if (st.Storyboard != null) { st.Storyboard.owner = st.Storyboard.owner ?? h; st.Storyboard.Begin(); }
                    }
                    return true;
                }
            return false;
        }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public string Name { get; set; }
        public List<VisualState> States { get; } = new List<VisualState>();
        public VisualState CurrentState { get; internal set; }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }
}
