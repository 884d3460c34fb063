// Stand-in for Mono.Android: Android.Print (print manager, print jobs, document adapters, attributes).
using System.Collections.Generic;
using Android.OS;

namespace Android.Print
{
    public enum DuplexMode
    {
        LongEdge = 2,
        None = 1,
        ShortEdge = 4,
    }

    public enum PrintColorMode
    {
        Color = 2,
        Mono = 1,
        Monochrome = 1,
    }

    public enum PrintContentType
    {
        Document = 0,
        Photo = 1,
        Unknown = -1,
    }

    public enum PrintJobState
    {
        Blocked = 4,
        Canceled = 7,
        Completed = 5,
        Created = 1,
        Failed = 6,
        Queued = 2,
        Started = 3,
    }

    public sealed class PageRange : Java.Lang.Object
    {
        public PageRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }
        public int End { get; }

        public static PageRange AllPages { get; } = new PageRange(0, int.MaxValue);
    }

    public sealed class PrintAttributes : Java.Lang.Object
    {
        PrintAttributes()
        {
        }

        public PrintColorMode ColorMode { get; private set; }
        public DuplexMode DuplexMode { get; private set; }
        public MediaSize GetMediaSize { get; private set; }
        public Margins MinMargins { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly PrintAttributes attributes = new PrintAttributes();

            public Builder SetColorMode([Android.Runtime.GeneratedEnum] PrintColorMode colorMode) { attributes.ColorMode = colorMode; return this; }
            public Builder SetDuplexMode([Android.Runtime.GeneratedEnum] DuplexMode duplexMode) { attributes.DuplexMode = duplexMode; return this; }
            public Builder SetMediaSize(MediaSize mediaSize) { attributes.GetMediaSize = mediaSize; return this; }
            public Builder SetMinMargins(Margins margins) { attributes.MinMargins = margins; return this; }
            public PrintAttributes Build() => attributes;
        }

        public sealed class Margins : Java.Lang.Object
        {
            public Margins(int leftMils, int topMils, int rightMils, int bottomMils)
            {
                LeftMils = leftMils;
                TopMils = topMils;
                RightMils = rightMils;
                BottomMils = bottomMils;
            }

            public int LeftMils { get; }
            public int TopMils { get; }
            public int RightMils { get; }
            public int BottomMils { get; }

            public static Margins NoMargins { get; } = new Margins(0, 0, 0, 0);
        }

        public sealed class MediaSize : Java.Lang.Object
        {
            MediaSize(string id)
            {
                Id = id;
            }

            public string Id { get; }

            public static MediaSize UnknownLandscape { get; } = new MediaSize("UNKNOWN_LANDSCAPE");
            public static MediaSize UnknownPortrait { get; } = new MediaSize("UNKNOWN_PORTRAIT");
            public static MediaSize IsoA4 { get; } = new MediaSize("ISO_A4");
        }
    }

    public sealed class PrintDocumentInfo : Java.Lang.Object
    {
        PrintDocumentInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public PrintContentType ContentType { get; private set; }
        public int PageCount { get; private set; } = -1;

        public sealed class Builder : Java.Lang.Object
        {
            readonly PrintDocumentInfo info;

            public Builder(string name)
            {
                info = new PrintDocumentInfo(name);
            }

            public Builder SetContentType([Android.Runtime.GeneratedEnum] PrintContentType type) { info.ContentType = type; return this; }
            public Builder SetPageCount(int pageCount) { info.PageCount = pageCount; return this; }
            public PrintDocumentInfo Build() => info;
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public virtual void OnStart()
        {
        }

        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);

        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);

        public virtual void OnFinish()
        {
        }

        public abstract class LayoutResultCallback : Java.Lang.Object
        {
            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) { }
            public virtual void OnLayoutFailed(string error) { }
            public virtual void OnLayoutCancelled() { }
        }

        public abstract class WriteResultCallback : Java.Lang.Object
        {
            public virtual void OnWriteFinished(PageRange[] pages) { }
            public virtual void OnWriteFailed(string error) { }
            public virtual void OnWriteCancelled() { }
        }
    }

    public sealed class PrintJobId : Java.Lang.Object
    {
        public override string ToString() => GetHashCode().ToString("x");
    }

    public sealed class PrinterId : Java.Lang.Object
    {
        public PrinterId(string localId)
        {
            LocalId = localId;
        }

        public string LocalId { get; }

        public override string ToString() => "PrinterId{localId=" + LocalId + "}";
    }

    public sealed class PrintJobInfo : Java.Lang.Object
    {
        internal PrintJobInfo(string label, PrintAttributes attributes)
        {
            Label = label;
            Attributes = attributes;
            CreationTime = Java.Lang.JavaSystem.CurrentTimeMillis();
        }

        public PrintJobId Id { get; } = new PrintJobId();
        public string Label { get; }
        public PrintAttributes Attributes { get; }
        public long CreationTime { get; }
        public PrintJobState State { get; internal set; } = PrintJobState.Created;
        public PrinterId PrinterId { get; internal set; }
    }

    public sealed class PrintJob : Java.Lang.Object
    {
        internal PrintJob(PrintJobInfo info, PrintDocumentAdapter adapter)
        {
            Info = info;
            Adapter = adapter;
        }

        public PrintJobInfo Info { get; }
        public PrintDocumentAdapter Adapter { get; }
        public bool IsCompleted => Info.State == PrintJobState.Completed;
        public bool IsFailed => Info.State == PrintJobState.Failed;

        /// <summary>
        /// Overwrites any state, even Completed, whereas Android leaves completed and canceled jobs
        /// unchanged.
        /// </summary>
        public void Cancel() => Info.State = PrintJobState.Canceled;
    }

    /// <summary>
    /// The print service with one printer that saves each job as a PDF file in the spool folder: Print lays the document
    /// out and writes it through its adapter, then the job is completed (Printed tells the pages the PDF has).
    /// </summary>
    public class PrintManager : Java.Lang.Object
    {
        readonly List<PrintJob> jobs = new List<PrintJob>();
        readonly string spool;

        public PrintManager(string spool)
        {
            this.spool = spool;
        }

        /// <summary>A job that the printer completed: the job, its PDF file and its pages.</summary>
        public static event System.Action<PrintJob, string, int> Printed;

        public IList<PrintJob> PrintJobs => jobs.AsReadOnly();

        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            // Android rejects a null adapter or empty name with IllegalArgumentException; here a
            // null adapter fails only after the job is listed.
            var job = new PrintJob(new PrintJobInfo(printJobName, attributes), documentAdapter);
            job.Info.PrinterId = new PrinterId("pdf");
            jobs.Add(job);
            System.IO.Directory.CreateDirectory(spool);
            string path = System.IO.Path.Combine(spool, job.Info.Id + ".pdf");
            // The adapter runs at once on the caller's thread with no dialog, so a job whose
            // adapter answers synchronously is finished before Print returns; Android shows a
            // print dialog and calls the adapter later.
            documentAdapter.OnStart();
            documentAdapter.OnLayout(null, attributes, new CancellationSignal(), new Layout(job, () =>
            {
                job.Info.State = PrintJobState.Started;
                // All pages are always requested, where Android asks for the user's chosen ranges.
                documentAdapter.OnWrite(new[] { PageRange.AllPages }, new ParcelFileDescriptor(new Java.IO.FileDescriptor(path)), new CancellationSignal(), new Write(job, () =>
                {
                    job.Info.State = PrintJobState.Completed;
                    documentAdapter.OnFinish();
                    string pdf = System.IO.File.ReadAllText(path, System.Text.Encoding.Latin1);
                    // Android's PrintManager has no such event; the page count here counts '/Type
                    // /Page' objects, the lookahead skipping '/Type /Pages' tree nodes.
                    Printed?.Invoke(job, path, System.Text.RegularExpressions.Regex.Matches(pdf, @"/Type\s*/Page\b(?!s)").Count);
                }));
            }), null);
            return job;
        }

        sealed class Layout : PrintDocumentAdapter.LayoutResultCallback
        {
            readonly PrintJob job;
            readonly System.Action next;

            public Layout(PrintJob job, System.Action next)
            {
                this.job = job;
                this.next = next;
            }

            public override void OnLayoutFinished(PrintDocumentInfo info, bool changed) => next();
            public override void OnLayoutFailed(string error) => job.Info.State = PrintJobState.Failed;
            public override void OnLayoutCancelled() => job.Info.State = PrintJobState.Canceled;
        }

        sealed class Write : PrintDocumentAdapter.WriteResultCallback
        {
            readonly PrintJob job;
            readonly System.Action done;

            public Write(PrintJob job, System.Action done)
            {
                this.job = job;
                this.done = done;
            }

            public override void OnWriteFinished(PageRange[] pages) => done();
            public override void OnWriteFailed(string error) => job.Info.State = PrintJobState.Failed;
            public override void OnWriteCancelled() => job.Info.State = PrintJobState.Canceled;
        }
    }
}
