// Stand-in for Android's part of starting the app (no real counterpart in Mono.Android: on a phone
// Android itself does this). Run makes the calling thread the app's main thread, with a looper that
// MAUI's dispatcher and the thread's SynchronizationContext post to, then creates the app's
// [Application] class, calls its OnCreate (which builds the MauiApp), creates the
// [Activity(MainLauncher = true)] class and calls its OnCreate (which shows the window), and
// loops until Application.Quit. An exception that escapes a main-thread work item ends the
// process, as an uncaught exception on Android's main thread does.
using System.Collections.Concurrent;
using System.Reflection;
using Android.App;
using Microsoft.Maui.Dispatching;

namespace Android.Runtime
{
    public static class AndroidHost
    {
        static MainLooper? s_looper;

        /// <summary>Starts the app in the given assembly on the calling thread and returns when the
        /// app quits.</summary>
        public static void Run(Assembly appAssembly)
        {
            ArgumentNullException.ThrowIfNull(appAssembly);
            if (s_looper != null) throw new InvalidOperationException("The app is already running");
            var looper = s_looper = new MainLooper();
            DispatcherProvider.SetCurrent(new MainDispatcherProvider(new MainDispatcher(looper)));
            looper.Post(() => Start(appAssembly));
            looper.Loop();
        }

        internal static void Quit() => s_looper?.Quit();

        static void Start(Assembly appAssembly)
        {
            var types = appAssembly.GetTypes();
            var applicationType = Single(types.Where(t => t.IsDefined(typeof(ApplicationAttribute), false)
                                                          && typeof(Application).IsAssignableFrom(t)), "[Application] class", appAssembly);
            Console.WriteLine($"[Android] create {applicationType.FullName}");
            var application = (Application)Activator.CreateInstance(applicationType,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                [IntPtr.Zero, JniHandleOwnership.DoNotTransfer], null)!;
            Application.SetContext(application);
            application.OnCreate();

            var activityType = Single(types.Where(t => t.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true
                                                       && typeof(Activity).IsAssignableFrom(t)), "[Activity(MainLauncher = true)] class", appAssembly);
            Console.WriteLine($"[Android] start {activityType.FullName}");
            var activity = (Activity)Activator.CreateInstance(activityType, nonPublic: true)!;
            activity.PerformCreate(null);
        }

        static Type Single(IEnumerable<Type> candidates, string what, Assembly assembly)
        {
            var list = candidates.ToList();
            return list.Count == 1
                ? list[0]
                : throw new InvalidOperationException($"{assembly.GetName().Name} has {list.Count} {what}es, Android needs exactly one");
        }
    }

    /// <summary>The main thread's message queue (Android's Looper).</summary>
    internal sealed class MainLooper
    {
        readonly BlockingCollection<Action> _queue = new();
        readonly Thread _thread = Thread.CurrentThread;

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public bool Post(Action action)
        {
            try
            {
                _queue.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;   // quitting
            }
        }

        public void Quit() => _queue.CompleteAdding();

        public void Loop()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new MainSynchronizationContext(this));
            try
            {
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"[AndroidRuntime] FATAL EXCEPTION: main {e}");
                        Console.Out.Flush();
                        Environment.Exit(1);
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }

    /// <summary>Continuations of awaits on the main thread come back to it.</summary>
    internal sealed class MainSynchronizationContext(MainLooper looper) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => looper.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (looper.IsMainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception? error = null;
            looper.Post(() =>
            {
                try { d(state); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null) throw new AggregateException(error);
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>MAUI's dispatcher for the main thread.</summary>
    internal sealed class MainDispatcher(MainLooper looper) : IDispatcher
    {
        public bool IsDispatchRequired => !looper.IsMainThread;

        public bool Dispatch(Action action)
        {
            ArgumentNullException.ThrowIfNull(action);
            return looper.Post(action);
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            ArgumentNullException.ThrowIfNull(action);
            Timer? timer = null;
            timer = new Timer(_ =>
            {
                timer!.Dispose();
                looper.Post(action);
            });
            timer.Change(delay < TimeSpan.Zero ? TimeSpan.Zero : delay, Timeout.InfiniteTimeSpan);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new MainDispatcherTimer(looper);
    }

    internal sealed class MainDispatcherTimer(MainLooper looper) : IDispatcherTimer
    {
        readonly Lock _lock = new();
        Timer? _timer;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; } = true;

        public bool IsRunning { get; private set; }

        public event EventHandler? Tick;

        public void Start()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                IsRunning = true;
                var period = Interval <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(1) : Interval;
                _timer = new Timer(_ => looper.Post(OnTick), null, period, IsRepeating ? period : Timeout.InfiniteTimeSpan);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                IsRunning = false;
                _timer?.Dispose();
                _timer = null;
            }
        }

        void OnTick()
        {
            if (!IsRunning) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Every thread is given the main thread's dispatcher (a thread of its own would have
    /// no looper to run one), so MAUI objects made anywhere dispatch to the main thread.</summary>
    internal sealed class MainDispatcherProvider(MainDispatcher dispatcher) : IDispatcherProvider
    {
        public IDispatcher? GetForCurrentThread() => dispatcher;
    }
}
