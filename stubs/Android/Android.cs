// Stand-in for the Android framework types the Android head uses (Mono.Android): the activity
// lifecycle and results, the main thread's looper and the context (starting activities, binding
// services). Plain: no real device behind it; the phone stand-in (stubs/Phone) plays the operating
// system that starts the activity and feeds it input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.Content
{
    public partial class Context
    {
        /// <summary>Raised with a line describing what a phone would open (an intent, a link).</summary>
        public static event Action<string> ActivityStarted;

        public static void ShowStarted(string what) => ActivityStarted?.Invoke(what);

        // The running services by class, and which service each connection is bound to.
        static readonly Dictionary<Type, App.Service> services = new Dictionary<Type, App.Service>();
        static readonly Dictionary<IServiceConnection, Type> bindings = new Dictionary<IServiceConnection, Type>();

        /// <summary>No manifest here: the app's assembly name in lower case.</summary>
        public string PackageName => GetType().Assembly.GetName().Name.ToLowerInvariant();

        /// <summary>Shows the intent that a phone would open.</summary>
        public void StartActivity(Intent intent) => ShowStarted(intent.ToString());

        /// <summary>Binds the service the intent names, creating it if it is not running; the connection
        /// hears of it on the main thread.</summary>
        public bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            if (!services.TryGetValue(service.Class, out var s))
            {
                services[service.Class] = s = (App.Service)Activator.CreateInstance(service.Class);
                s.OnCreate();
            }
            bindings[conn] = service.Class;
            var binder = s.OnBind(service);
            OS.Looper.MainLooper.Post(() =>
            {
                if (bindings.ContainsKey(conn))
                    conn.OnServiceConnected(new ComponentName(PackageName, service.Class.FullName), binder);
            });
            return true;
        }

        /// <summary>A service left with no binding is destroyed.</summary>
        public void UnbindService(IServiceConnection conn)
        {
            if (bindings.Remove(conn, out var type) && !bindings.ContainsValue(type))
                services.Remove(type);
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>
    /// The main thread: a queue of callbacks run one at a time on one thread, which is also the
    /// thread's SynchronizationContext, so awaits in page code resume on it.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int running;

        public static Looper MainLooper { get; private set; }
        public Thread Thread { get; }

        /// <summary>Raised on the main thread for an exception that no app code caught.</summary>
        public event Action<Exception> UnhandledException;
        /// <summary>Raised on the main thread after each callback.</summary>
        public event Action Ran;

        Looper()
        {
            Thread = new Thread(Loop) { Name = "main", IsBackground = true };
        }

        public static Looper PrepareMainLooper()
        {
            MainLooper?.Quit();
            MainLooper = new Looper();
            MainLooper.Thread.Start();
            return MainLooper;
        }

        public bool IsCurrentThread => Thread.CurrentThread == Thread;
        public bool IsIdle => queue.Count == 0 && Volatile.Read(ref running) == 0;

        public void Post(Action action)
        {
            if (!queue.IsAddingCompleted)
                queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrentThread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw error;
        }

        /// <summary>Runs the function on the main thread and returns its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            T result = default;
            Send(_ => result = function(), null);
            return result;
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Quit() => queue.CompleteAdding();

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref running, 1);
                try
                {
                    action();
                    Ran?.Invoke();
                }
                catch (Exception e)
                {
                    UnhandledException?.Invoke(e);
                }
                finally
                {
                    Volatile.Write(ref running, 0);
                }
            }
        }
    }
}

namespace Android.App
{
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    /// <summary>
    /// An activity; the phone stand-in drives its lifecycle as the system would.
    /// </summary>
    public class Activity : Android.Content.Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }

        Action finished;
        Result result = Result.Canceled;
        Android.Content.Intent resultData;

        /// <summary>Shows the intent and starts the activity it names; what that activity sets as its result
        /// comes back to OnActivityResult on the main thread when it finishes.</summary>
        public void StartActivityForResult(Android.Content.Intent intent, int requestCode)
        {
            ShowStarted(intent.ToString());
            var started = (Activity)Activator.CreateInstance(intent.Class);
            started.finished = () => OnActivityResult(requestCode, started.result, started.resultData);
            Looper.MainLooper.Post(() => started.PerformCreate(null));
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) { }

        public void SetResult(Result resultCode, Android.Content.Intent data = null)
        {
            result = resultCode;
            resultData = data;
        }

        public void Finish() => Looper.MainLooper.Post(() => finished?.Invoke());

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
    }
}
