// Stand-in for Xamarin.GooglePlayServices.Tasks: Android.Gms.Tasks (Task, listeners, TaskCompletionSource) and Android.Gms.Extensions.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    /// <summary>A pending result of a Play Services call; listeners run when it completes (at once if it already has).</summary>
    public abstract class Task : Java.Lang.Object
    {
        public abstract bool IsComplete { get; }
        public abstract bool IsSuccessful { get; }
        public abstract bool IsCanceled { get; }
        public abstract Java.Lang.Object Result { get; }
        public abstract Java.Lang.Exception Exception { get; }

        public abstract Task AddOnSuccessListener(IOnSuccessListener listener);
        public abstract Task AddOnFailureListener(IOnFailureListener listener);
        public abstract Task AddOnCompleteListener(IOnCompleteListener listener);

        /// <summary>
        /// The activity is ignored in this stub and the listener stays attached, whereas Play
        /// Services removes an activity-scoped listener when that activity stops.
        /// </summary>
        public virtual Task AddOnSuccessListener(Android.App.Activity activity, IOnSuccessListener listener) => AddOnSuccessListener(listener);
        public virtual Task AddOnFailureListener(Android.App.Activity activity, IOnFailureListener listener) => AddOnFailureListener(listener);
        public virtual Task AddOnCompleteListener(Android.App.Activity activity, IOnCompleteListener listener) => AddOnCompleteListener(listener);
    }

    /// <summary>Makes a Task and completes it with a result or an exception.</summary>
    public class TaskCompletionSource : Java.Lang.Object
    {
        readonly SourceTask task = new SourceTask();

        public Task Task => task;

        public void SetResult(Java.Lang.Object result)
        {
            if (!TrySetResult(result))
                throw new Java.Lang.IllegalStateException("Task is already complete");
        }

        public void SetException(Java.Lang.Exception e)
        {
            if (!TrySetException(e))
                throw new Java.Lang.IllegalStateException("Task is already complete");
        }

        public bool TrySetResult(Java.Lang.Object result) => task.Complete(result, null);

        public bool TrySetException(Java.Lang.Exception e) => task.Complete(null, e);

        sealed class SourceTask : Task
        {
            readonly List<Action> pending = new List<Action>();
            bool complete;
            Java.Lang.Object result;
            Java.Lang.Exception exception;

            public override bool IsComplete => complete;
            public override bool IsSuccessful => complete && exception == null;
            /// <summary>
            /// Always false here because this stub has no cancellation, while a Play Services task
            /// can end cancelled.
            /// </summary>
            public override bool IsCanceled => false;
            public override Java.Lang.Exception Exception => exception;

            public override Java.Lang.Object Result
            {
                get
                {
                    if (!complete)
                        throw new Java.Lang.IllegalStateException("Task is not yet complete");
                    if (exception != null)
                        throw new RuntimeExecutionException(exception);
                    return result;
                }
            }

            internal bool Complete(Java.Lang.Object value, Java.Lang.Exception e)
            {
                List<Action> run;
                lock (pending)
                {
                    if (complete)
                        return false;
                    complete = true;
                    result = value;
                    exception = e;
                    run = new List<Action>(pending);
                    pending.Clear();
                }
                // Listeners run synchronously on the thread that completes the task, and When runs
                // them at once on the adding thread for a finished task. Play Services instead
                // runs listeners added without an executor on the main thread.
                foreach (Action a in run)
                    a();
                return true;
            }

            Task When(Action action)
            {
                lock (pending)
                {
                    if (!complete)
                    {
                        pending.Add(action);
                        return this;
                    }
                }
                action();
                return this;
            }

            public override Task AddOnSuccessListener(IOnSuccessListener listener) => When(() => { if (exception == null) listener.OnSuccess(result); });
            public override Task AddOnFailureListener(IOnFailureListener listener) => When(() => { if (exception != null) listener.OnFailure(exception); });
            public override Task AddOnCompleteListener(IOnCompleteListener listener) => When(() => listener.OnComplete(this));
        }
    }

    public class RuntimeExecutionException : Java.Lang.RuntimeException
    {
        public RuntimeExecutionException(Java.Lang.Exception cause)
            : base(cause?.Message)
        {
            Cause = cause;
        }

        public Java.Lang.Exception Cause { get; }
    }
}

namespace Android.Gms.Extensions
{
    /// <summary>Awaits a Play Services task: its result, or its exception thrown.</summary>
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => AsAsync(task).GetAwaiter();

        public static System.Threading.Tasks.Task<Java.Lang.Object> AsAsync(this Android.Gms.Tasks.Task task)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object>();
            task.AddOnCompleteListener(new CompleteListener(tcs));
            return tcs.Task;
        }

        sealed class CompleteListener : Java.Lang.Object, Android.Gms.Tasks.IOnCompleteListener
        {
            readonly System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object> tcs;

            public CompleteListener(System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object> tcs)
            {
                this.tcs = tcs;
            }

            public void OnComplete(Android.Gms.Tasks.Task task)
            {
                if (task.IsSuccessful)
                    tcs.TrySetResult(task.Result);
                else
                    tcs.TrySetException(task.Exception);
            }
        }
    }
}
