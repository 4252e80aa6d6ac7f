// Stand-in for Android's main thread (Looper): one thread runs posted work and timers; it tells when the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace StandIn
{
    public sealed class MainLoop
    {
        sealed class Timer { public DateTime Due; public TimeSpan Interval; public Func<bool> Callback; public bool Repeat; }

        sealed class Context : SynchronizationContext
        {
            readonly MainLoop loop;
            public Context(MainLoop l) { loop = l; }
            public override void Post(SendOrPostCallback d, object state) => loop.Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (loop.IsCurrent) { d(state); return; }
                using var done = new ManualResetEventSlim();
                loop.Enqueue(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        public static MainLoop Current { get; private set; }

        /// <summary>Runs after each piece of work (the platform's refresh, as renderers react to changes).</summary>
        public Action AfterWork;

        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<Timer> timers = new List<Timer>();
        readonly Thread thread;
        bool stopped, running;

        MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>Stops the current loop (dropping its work) and starts a fresh one.</summary>
        public static MainLoop Restart()
        {
            Current?.Stop();
            HttpWatch.Init();
            DelayWatch.Init();
            return Current = new MainLoop();
        }

        public void Stop() { lock (gate) { stopped = true; queue.Clear(); timers.Clear(); Monitor.PulseAll(gate); } }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public static void Post(Action a) => Current.Enqueue(a);

        public void Enqueue(Action a) { lock (gate) { if (stopped) return; queue.Enqueue(a); Monitor.PulseAll(gate); } }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate) { timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback }); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs a on the loop and waits for it (rethrowing its exception).</summary>
        public void Invoke(Action a)
        {
            if (IsCurrent) { a(); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Enqueue(() => { try { a(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            if (!done.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("the main loop is stuck");
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new Context(this));
            while (true)
            {
                Action a = null;
                lock (gate)
                {
                    while (a == null)
                    {
                        if (stopped) return;
                        // Queued work always runs before any due timer, so a steady stream of
                        // posts can hold timers back; Android's queue orders messages by due time,
                        // so a timer that is already due runs ahead of work posted later.
                        if (queue.Count > 0) { a = queue.Dequeue(); break; }
                        Timer next = null;
                        foreach (var t in timers) if (next == null || t.Due < next.Due) next = t;
                        var now = DateTime.UtcNow;
                        if (next != null && next.Due <= now)
                        {
                            timers.Remove(next);
                            a = () =>
                            {
                                if (!next.Callback()) return;
                                lock (gate) { next.Due = DateTime.UtcNow + next.Interval; next.Repeat = true; if (!stopped) timers.Add(next); }
                            };
                        }
                        else Monitor.Wait(gate, next == null ? Timeout.InfiniteTimeSpan : next.Due - now);
                    }
                    running = true;
                }
                // An exception from posted work or AfterWork is only printed and the loop carries
                // on; on Android an uncaught exception on the main thread ends the app.
                try { a(); } catch (Exception e) { Console.Error.WriteLine("Unhandled on main loop: " + e); }
                try { AfterWork?.Invoke(); } catch (Exception e) { Console.Error.WriteLine("Unhandled on main loop: " + e); }
                finally { lock (gate) running = false; }
            }
        }

        /// <summary>Nothing queued or running, no HTTP request in flight, no one-shot timer due within a second.</summary>
        public bool Busy
        {
            get
            {
                lock (gate)
                {
                    if (running || queue.Count > 0) return true;
                    var soon = DateTime.UtcNow.AddSeconds(1);
                    foreach (var t in timers) if (!t.Repeat && t.Due <= soon) return true;
                }
                return HttpWatch.Active > 0 || HeadlessPlatform.LoopTicker.Running || DelayWatch.Active > 0 || ThreadPool.PendingWorkItemCount > 0;
            }
        }

        /// <summary>Waits until the loop has been idle for ~150 ms (at most cap).</summary>
        public void WaitIdle(TimeSpan cap)
        {
            var end = DateTime.UtcNow + cap;
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(10);
                if (Busy) quietSince = DateTime.UtcNow;
                else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(150)) return;
            }
        }
    }

    /// <summary>Counts Task.Delay waits started on the main loop and not yet over (the TPL's own trace events).</summary>
    sealed class DelayWatch : System.Diagnostics.Tracing.EventListener
    {
        static readonly HashSet<int> delays = new HashSet<int>();
        static DelayWatch instance;
        public static int Active { get { lock (delays) return delays.Count; } }
        public static void Init() => instance ??= new DelayWatch();

        protected override void OnEventSourceCreated(System.Diagnostics.Tracing.EventSource source)
        {
            if (source.Name == "System.Threading.Tasks.TplEventSource")
                EnableEvents(source, System.Diagnostics.Tracing.EventLevel.Informational, (System.Diagnostics.Tracing.EventKeywords)8);
        }

        protected override void OnEventWritten(System.Diagnostics.Tracing.EventWrittenEventArgs e)
        {
            if (e.EventName == "TraceOperationBegin" && e.Payload[1] as string == "Task.Delay" && MainLoop.Current?.IsCurrent == true)
                lock (delays) delays.Add((int)e.Payload[0]);
            else if (e.EventName == "TraceOperationEnd")
                lock (delays) delays.Remove((int)e.Payload[0]);
        }
    }

    /// <summary>Counts HTTP requests in flight (HttpClient's diagnostic events).</summary>
    static class HttpWatch
    {
        static int active;
        static bool subscribed;
        public static int Active => Volatile.Read(ref active);

        public static void Init()
        {
            if (subscribed) return;
            subscribed = true;
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(l =>
            {
                if (l.Name != "HttpHandlerDiagnosticListener") return;
                l.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                {
                    if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref active);
                    else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref active);
                }), name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }));
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> n) { next = n; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
