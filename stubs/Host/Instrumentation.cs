// The host's activity manager: the main thread's message loop, and the instrumentation that starts activities and
// services named by intents and runs their lifecycle as Android does (activity stack, NoHistory, results to the caller).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace lordaLix.Host
{
    /// <summary>The main thread's message loop: work posted from any thread runs on the host's thread when it pumps.</summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public MainLoop()
        {
            // The request count starts before the app's first request.
            _ = HttpRequests.InFlight;
        }

        /// <summary>Failures of posted work (as an unhandled exception on the UI thread); the host prints them.</summary>
        public event Action<Exception> Failed;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Post(d, state);

        public void Post(Action action) => queue.Add(action);

        /// <summary>Runs posted work until nothing more arrives for quietMs while no HTTP request of the app is under way
        /// (its answer would post more work), at most maxMs in all.</summary>
        public void Settle(int quietMs = 300, int maxMs = 20000)
        {
            var start = DateTime.UtcNow;
            while ((DateTime.UtcNow - start).TotalMilliseconds < maxMs)
            {
                if (!queue.TryTake(out Action action, quietMs))
                {
                    if (HttpRequests.InFlight > 0)
                        continue;
                    break;
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Failed?.Invoke(ex);
                }
            }
        }
    }

    /// <summary>Counts the HTTP requests of this process under way (HttpClient's diagnostic events).</summary>
    static class HttpRequests
    {
        static int inFlight;

        static HttpRequests()
        {
            System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new Observer<System.Diagnostics.DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                            Interlocked.Increment(ref inFlight);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                            Interlocked.Decrement(ref inFlight);
                    }));
            }));
        }

        public static int InFlight => Volatile.Read(ref inFlight);

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) => this.next = next;
            public void OnNext(T value) => next(value);
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }

    /// <summary>Starts and drives activities and services (android.app.Instrumentation with the activity stack).</summary>
    public sealed class DeviceInstrumentation : Instrumentation
    {
        sealed class Record
        {
            public Activity Activity;
            public Activity Caller;
            public int RequestCode;
            public bool Stopped;
        }

        readonly MainLoop loop;
        readonly List<Record> stack = new List<Record>();
        readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        (Activity Caller, int RequestCode)? credential;

        public DeviceInstrumentation(MainLoop loop)
        {
            this.loop = loop;
        }

        public DeviceContext Device { get; internal set; }

        /// <summary>Intents that name no activity of the app (shares, views, ...); the host prints them.</summary>
        public event Action<Intent> ExternalIntent;

        public Activity Top => stack.Count == 0 ? null : stack[stack.Count - 1].Activity;

        public IEnumerable<Activity> Activities => stack.Select(r => r.Activity);

        public void Post(Action action) => loop.Post(action);

        public override void ExecStartActivity(Context who, Intent intent, int requestCode)
        {
            Activity caller = who as Activity;
            loop.Post(() => Launch(intent, caller, requestCode));
        }

        /// <summary>The document picker (a GET_CONTENT intent started for a result) that waits for the user's pick.</summary>
        public (Activity Caller, int RequestCode, Intent Intent)? PendingPick { get; private set; }

        /// <summary>The user's answer to the waiting document picker: the picked document's content Uri, or null (backed out).</summary>
        public bool AnswerPick(Android.Net.Uri picked)
        {
            if (PendingPick == null)
                return false;
            var pick = PendingPick.Value;
            PendingPick = null;
            CallActivityOnActivityResult(pick.Caller, pick.RequestCode, picked != null ? Result.Ok : Result.Canceled, picked != null ? new Intent().SetData(picked) : null);
            return true;
        }

        void Launch(Intent intent, Activity caller, int requestCode)
        {
            Type type = intent?.ComponentType;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                ExternalIntent?.Invoke(intent);
                if (caller != null && requestCode >= 0 && intent?.Action == Intent.ActionGetContent)
                {
                    PendingPick = (caller, requestCode, intent);
                    return;
                }
                if (intent?.Action == KeyguardManager.ActionConfirmDeviceCredential && caller != null && requestCode >= 0)
                {
                    // The system's passcode screen waits for the user (AnswerCredential).
                    credential = (caller, requestCode);
                    return;
                }
                if (caller != null && requestCode >= 0)
                    CallActivityOnActivityResult(caller, requestCode, Result.Canceled, null);
                return;
            }
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            bool singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0 || attribute?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop;
            bool reorder = (intent.Flags & ActivityFlags.ReorderToFront) != 0;
            Record existing = stack.LastOrDefault(r => r.Activity.GetType() == type);
            if (existing != null && (reorder || (singleTop && existing == stack.Last())))
            {
                if (existing != stack.Last())
                {
                    Pause(Top);
                    stack.Remove(existing);
                    stack.Add(existing);
                }
                CallActivityOnNewIntent(existing.Activity, intent);
                Resume(existing);
                return;
            }
            Record previous = stack.LastOrDefault();
            if (previous != null)
                CallActivityOnPause(previous.Activity);
            var activity = NewActivity(type, Device.ApplicationContext, intent);
            var record = new Record { Activity = activity, Caller = caller, RequestCode = requestCode };
            stack.Add(record);
            CallActivityOnCreate(activity, null);
            if (activity.IsFinishing)
                return;
            CallActivityOnStart(activity);
            Resume(record);
            if (previous != null && stack.Contains(previous))
            {
                CallActivityOnStop(previous.Activity);
                previous.Stopped = true;
                if (previous.Activity.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    previous.Activity.Finish();
            }
        }

        void Pause(Activity activity)
        {
            if (activity != null)
                CallActivityOnPause(activity);
        }

        void Resume(Record record)
        {
            if (record.Stopped)
            {
                CallActivityOnRestart(record.Activity);
                CallActivityOnStart(record.Activity);
                record.Stopped = false;
            }
            CallActivityOnResume(record.Activity);
            Xamarin.Essentials.Platform.CurrentActivity = record.Activity;
        }

        public override void OnFinish(Activity activity) => loop.Post(() => Destroy(activity));

        void Destroy(Activity activity)
        {
            Record record = stack.FirstOrDefault(r => r.Activity == activity);
            if (record == null)
                return;
            bool wasTop = record == stack.Last();
            if (wasTop && !record.Stopped)
                CallActivityOnPause(activity);
            stack.Remove(record);
            if (record.Caller != null && record.RequestCode >= 0 && stack.Any(r => r.Activity == record.Caller))
                CallActivityOnActivityResult(record.Caller, record.RequestCode, activity.ResultCode, activity.ResultData);
            if (wasTop && stack.Count > 0)
                Resume(stack.Last());
            if (!record.Stopped)
                CallActivityOnStop(activity);
            CallActivityOnDestroy(activity);
        }

        public override bool MoveTaskToBack(Activity activity, bool nonRoot)
        {
            foreach (var record in stack.Where(r => !r.Stopped))
            {
                CallActivityOnPause(record.Activity);
                CallActivityOnStop(record.Activity);
                record.Stopped = true;
            }
            return true;
        }

        public override void RequestPermissions(Activity activity, string[] permissions, int requestCode)
            => loop.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions,
                permissions.Select(p => Android.Content.PM.Permission.Granted).ToArray()));

        /// <summary>The user's answer on the system's passcode screen: Ok (right passcode) or Canceled, to the activity that asked.
        /// False when that screen is not showing.</summary>
        public bool AnswerCredential(bool ok)
        {
            if (credential == null)
                return false;
            var (caller, requestCode) = credential.Value;
            credential = null;
            loop.Post(() => CallActivityOnActivityResult(caller, requestCode, ok ? Result.Ok : Result.Canceled, null));
            return true;
        }

        /// <summary>The task swiped away from the recent apps: its activities are stopped, each running service is told
        /// (OnTaskRemoved, with the task's root intent), then the activities are destroyed.</summary>
        public void RemoveTask()
        {
            if (stack.Count == 0)
                return;
            Intent root = stack[0].Activity.Intent;
            MoveTaskToBack(null, true);
            foreach (Service service in services.Values.Where(s => !s.IsStopped).ToList())
                service.OnTaskRemoved(root);
            while (stack.Count > 0)
            {
                Activity activity = stack[stack.Count - 1].Activity;
                stack.RemoveAt(stack.Count - 1);
                CallActivityOnDestroy(activity);
            }
        }

        /// <summary>The process died (a crash): activities and services are gone without their lifecycle.</summary>
        public void Kill()
        {
            stack.Clear();
            services.Clear();
            credential = null;
        }

        /// <summary>Creates the service once (OnCreate) and hands it each start (OnStartCommand).</summary>
        public ComponentName StartService(Context who, Intent intent)
        {
            Type type = intent?.ComponentType;
            if (type == null || !typeof(Service).IsAssignableFrom(type))
                return null;
            loop.Post(() =>
            {
                if (!services.TryGetValue(type, out Service service) || service.IsStopped)
                {
                    service = (Service)Activator.CreateInstance(type);
                    Attach(service, Device);
                    services[type] = service;
                    CallServiceOnCreate(service);
                }
                service.OnStartCommand(intent, 0, 1);
            });
            return new ComponentName(who, type);
        }
    }
}
