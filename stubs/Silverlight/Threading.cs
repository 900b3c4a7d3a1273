// Stand-in for Silverlight 5's System.Windows.Threading (Dispatcher, DispatcherTimer, DispatcherSynchronizationContext):
// one UI thread with a work queue and a SynchronizationContext; the host pumps it (headless).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class DispatcherOperation { }

    public sealed class Dispatcher
    {
        static readonly Dispatcher current = new Dispatcher();
        static int uiThreadId = -1;
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly AutoResetEvent signal = new AutoResetEvent(false);
        static readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();

        internal static Dispatcher Current => current;
        /// <summary>
        /// Before InitializeUIThread any thread passes, and after it only that thread does;
        /// Silverlight's CheckAccess is true only on its UI thread from the start.
        /// </summary>
        public bool CheckAccess() => uiThreadId == -1 || Thread.CurrentThread.ManagedThreadId == uiThreadId;
        public DispatcherOperation BeginInvoke(Action a) { Post(a); return new DispatcherOperation(); }
        public DispatcherOperation BeginInvoke(Delegate d, params object[] args) { Post(() => d.DynamicInvoke(args)); return new DispatcherOperation(); }

        internal static void Post(Action a) { lock (queue) queue.Enqueue(a); signal.Set(); }

        /// <summary>Stand-in extra: makes the calling thread the UI thread and installs a SynchronizationContext posting to the queue.</summary>
        public static void InitializeUIThread()
        {
            uiThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
        }

        /// <summary>Stand-in extra: runs queued work and due timers for <paramref name="milliseconds"/> ms (0: the work already queued).</summary>
        public static void Pump(int milliseconds) => PumpUntil(null, milliseconds);

        /// <summary>Stand-in extra: pumps until <paramref name="condition"/> holds or the timeout passes; returns the condition.</summary>
        public static bool PumpUntil(Func<bool> condition, int timeoutMs)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                if (condition != null && condition()) return true;
                long left = timeoutMs - sw.ElapsedMilliseconds;
                bool ready; lock (queue) ready = queue.Count > 0;
                if (left <= 0 && !(timeoutMs <= 0 && ready)) return condition == null || condition();
                if (RunOne()) continue;
                if (left <= 0) return condition == null || condition();
                long wait = 50, now = Environment.TickCount64;
                lock (timers) foreach (var t in timers) wait = Math.Min(wait, Math.Max(0, t.due - now));
                if (wait > 0) signal.WaitOne((int)Math.Min(wait, left));
            }
        }

        static bool RunOne()
        {
            Action a = null;
            lock (queue) if (queue.Count > 0) a = queue.Dequeue();
            if (a == null)
            {
                DispatcherTimer due = null;
                long now = Environment.TickCount64;
                lock (timers) foreach (var t in timers) if (t.due <= now && (due == null || t.due < due.due)) due = t;
                if (due == null) return false;
                due.due = now + Math.Max(1, (long)due.Interval.TotalMilliseconds);
                a = due.Fire;
            }
            try { a(); }
            catch (Exception ex)
            {
                var e = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                if (!Application.RaiseUnhandled(e)) throw;
            }
            return true;
        }

        internal static void AddTimer(DispatcherTimer t) { lock (timers) if (!timers.Contains(t)) timers.Add(t); signal.Set(); }
        internal static void RemoveTimer(DispatcherTimer t) { lock (timers) timers.Remove(t); }
    }

    public sealed class DispatcherSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Dispatcher.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Dispatcher.Current.CheckAccess()) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Dispatcher.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }
        public override SynchronizationContext CreateCopy() => this;
    }

    public class DispatcherTimer
    {
        internal long due;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;
        /// <summary>
        /// The timer ticks only while the host runs Pump or PumpUntil, at most once per due time,
        /// with a zero Interval treated as 1 ms; Silverlight's timer ticks by itself on the UI
        /// thread.
        /// </summary>
        public void Start() { due = Environment.TickCount64 + Math.Max(1, (long)Interval.TotalMilliseconds); IsEnabled = true; Dispatcher.AddTimer(this); }
        public void Stop() { IsEnabled = false; Dispatcher.RemoveTimer(this); }
        internal void Fire() { if (IsEnabled) Tick?.Invoke(this, EventArgs.Empty); }
    }
}
