// Stand-in for Mono.Android: Android.OS (build info, handlers and loopers, process, storage, power, battery, print signals).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        /// <summary>Build tags; a release build is signed with "release-keys".</summary>
        public static string Tags { get; set; } = "release-keys";
        public static string Manufacturer { get; set; } = "unknown";
        public static string Model { get; set; } = "unknown";
        public static string Brand { get; set; } = "unknown";
        public static string Device { get; set; } = "unknown";
        public static string Product { get; set; } = "unknown";
        public static string Serial { get; set; } = "unknown";

        public static class VERSION
        {
            /// <summary>The stand-in device runs API level 30 unless the host sets another.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
            public static string Release { get; set; } = "11";
        }
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public Java.Lang.Object Obj { get; set; }
    }

    /// <summary>A thread's message loop. The stand-in has one main looper running on the host's synchronisation context.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Looper mainLooper = new Looper();

        public static Looper MainLooper => mainLooper;

        /// <summary>
        /// Always the main looper, while Android returns null on a thread that has no looper.
        /// </summary>
        public static Looper MyLooper() => mainLooper;

        /// <summary>
        /// Does nothing; Android gives the calling thread its own looper and throws if it already
        /// has one.
        /// </summary>
        public static void Prepare()
        {
        }
    }

    /// <summary>Posts work to run later (on the captured synchronisation context if there is one).</summary>
    public class Handler : Java.Lang.Object
    {
        readonly List<(Action Action, CancellationTokenSource Cancel)> pending = new List<(Action, CancellationTokenSource)>();
        readonly SynchronizationContext context = SynchronizationContext.Current;

        public Handler()
        {
        }

        /// <summary>
        /// The looper is ignored; work goes to the synchronisation context captured at
        /// construction, not to the looper's thread as on Android.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        public Handler(Looper looper, ICallback callback)
        {
            Callback = callback;
        }

        public ICallback Callback { get; }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            var cts = new CancellationTokenSource();
            lock (pending)
                pending.Add((action, cts));
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis)), cts.Token).ContinueWith(t =>
            {
                if (t.IsCanceled)
                    return;
                lock (pending)
                    pending.RemoveAll(p => p.Cancel == cts);
                // Without a context the action runs on a pool thread, so posts may overlap or
                // reorder, unlike Android's one-at-a-time queue.
                if (context != null)
                    context.Post(_ => action(), null);
                else
                    action();
            }, TaskScheduler.Default);
            return true;
        }

        public void RemoveCallbacks(Action action)
        {
            lock (pending)
            {
                foreach (var p in pending.FindAll(p => p.Action == action))
                    p.Cancel.Cancel();
                pending.RemoveAll(p => p.Action == action);
            }
        }

        public bool SendMessage(Message msg)
        {
            return Post(() =>
            {
                if (Callback == null || !Callback.HandleMessage(msg))
                    HandleMessage(msg);
            });
        }

        public virtual void HandleMessage(Message msg)
        {
        }

        public interface ICallback
        {
            bool HandleMessage(Message msg);
        }
    }

    public sealed class Process : Java.Lang.Object
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Kills the process with the given id; for the app's own id the host process ends.</summary>
        public static void KillProcess(int pid)
        {
            // Other ids are ignored, whereas Android sends them a kill signal when allowed.
            if (pid == System.Environment.ProcessId)
                System.Environment.Exit(0);
        }
    }

    public class Environment : Java.Lang.Object
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDocuments = "Documents";

        /// <summary>The shared storage root; the host points it into its app-data folder.</summary>
        public static Java.IO.File ExternalStorageDirectory { get; set; } = new Java.IO.File(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lordalix-sdcard"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }

    /// <summary>File-system statistics of the volume holding a path.</summary>
    public class StatFs : Java.Lang.Object
    {
        /// <summary>
        /// A fixed block size, not the volume's own as Android reports.
        /// </summary>
        const int blockSize = 4096;
        readonly System.IO.DriveInfo drive;

        public StatFs(string path)
        {
            drive = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(path)));
        }

        public long BlockSizeLong => blockSize;
        public long BlockCountLong => drive.TotalSize / blockSize;
        public long AvailableBlocksLong => drive.AvailableFreeSpace / blockSize;
        public int BlockSize => blockSize;
        public int BlockCount => (int)Math.Min(int.MaxValue, BlockCountLong);
        public int AvailableBlocks => (int)Math.Min(int.MaxValue, AvailableBlocksLong);
    }

    public class PowerManager : Java.Lang.Object
    {
        /// <summary>
        /// Always false; Android reports whether the package is exempted.
        /// </summary>
        public virtual bool IsIgnoringBatteryOptimizations(string packageName) => false;
    }

    public class BatteryManager : Java.Lang.Object
    {
        public const string ExtraLevel = "level";
        public const string ExtraPlugged = "plugged";
        public const string ExtraScale = "scale";
        public const string ExtraStatus = "status";
    }

    public enum BatteryPlugged
    {
        Ac = 1,
        Usb = 2,
        Wireless = 4,
    }

    public enum BatteryStatus
    {
        Charging = 2,
        Discharging = 3,
        Full = 5,
        NotCharging = 4,
        Unknown = 1,
    }

    public sealed class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        public void Cancel() => IsCanceled = true;
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        public ParcelFileDescriptor(Java.IO.FileDescriptor fileDescriptor)
        {
            FileDescriptor = fileDescriptor;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
    }

    public sealed class StrictMode : Java.Lang.Object
    {
        public static VmPolicy CurrentVmPolicy { get; private set; }

        public static void SetVmPolicy(VmPolicy policy) => CurrentVmPolicy = policy;

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }
}
