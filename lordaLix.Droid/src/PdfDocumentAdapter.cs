/*
 * Feeds an existing PDF file on disk to Android's print framework. OnLayout reports document info
 * with an unknown page count. OnWrite then copies the file's bytes, in 8 KB chunks, into the
 * descriptor the framework supplies, and stops early if the job is cancelled.
 */
using System;
using Android.OS;
using Android.Print;
using lordaLix.RT;
using System.Threading.Tasks;
using Android.Runtime;
using Java.IO;

public class PdfDocumentAdapter : PrintDocumentAdapter
{
    private Android.Content.Context context;
    private string pathName = string.Empty;

    public PdfDocumentAdapter(Android.Content.Context ctxt, string pathName)
    {
        this.context = ctxt;
        this.pathName = pathName;
    }

    /// <summary>
    /// Page count -1 tells the framework the count is unknown. The document is named
    /// AppManager.pdf_FileName, or " File Name " when that is empty. The layout counts as changed
    /// whenever the old and new attributes differ.
    /// </summary>
    public override void OnLayout(PrintAttributes printAttributes, PrintAttributes printAttributes1, CancellationSignal cancellationSignal, LayoutResultCallback layoutResultCallback, Bundle bundle)
    {
        if (cancellationSignal.IsCanceled)
        {
            layoutResultCallback.OnLayoutCancelled();
            return;
        }
        if (!string.IsNullOrEmpty(AppManager.pdf_FileName))
        {
            PrintDocumentInfo.Builder builder = new PrintDocumentInfo.Builder(AppManager.pdf_FileName);
            builder.SetContentType(PrintContentType.Document).SetPageCount(-1).Build();
            layoutResultCallback.OnLayoutFinished(builder.Build(), !printAttributes1.Equals(printAttributes));
            builder.Dispose();
        }
        else
        {
            PrintDocumentInfo.Builder builder = new PrintDocumentInfo.Builder(" File Name ");
            builder.SetContentType(PrintContentType.Document).SetPageCount(-1).Build();
            layoutResultCallback.OnLayoutFinished(builder.Build(), !printAttributes1.Equals(printAttributes));
            builder.Dispose();
        }
    }

    /// <summary>
    /// The requested pageRanges are ignored: the whole file is written and reported as AllPages.
    /// </summary>
    public override async void OnWrite(PageRange[] pageRanges, ParcelFileDescriptor parcelFileDescriptor, CancellationSignal cancellationSignal, WriteResultCallback writeResultCallback)
    {
        OutputStreamInvoker fos = null;
        try
        {
            AppManager.Timber.Log(LogSeverity.Info, "[PdfDocumentAdapter.OnWrite] File Path:" + pathName);
            byte[] pBytes = new byte[8192];
            fos = new OutputStreamInvoker(new FileOutputStream(parcelFileDescriptor.FileDescriptor));
            AppManager.Timber.Log(LogSeverity.Info, "[PdfDocumentAdapter.OnWrite] osi ends ");
            AppManager.Timber.Log(LogSeverity.Info, "[PdfDocumentAdapter.OnWrite] fis starts ");
            Java.IO.FileInputStream input = new Java.IO.FileInputStream(new File(pathName));
            AppManager.Timber.Log(LogSeverity.Info, "[PdfDocumentAdapter.OnWrite] fis ends ");
            int bytesRead;
            // Read returns -1 at end of file, and a cancellation also ends the loop. For example,
            // a 20000-byte file is copied as 8192, 8192 and 3616 bytes before the -1.
            while ((bytesRead = input.Read(pBytes)) >= 0 && !cancellationSignal.IsCanceled)
            {
                AppManager.Timber.Log(LogSeverity.Info, "[PdfDocumentAdapter.OnWrite] readin fis ");
                fos.Write(pBytes, 0, bytesRead);
            }
            input.Close();
            fos.Close();
            fos.Dispose();
            // Cancellation is checked after the copy, so a cancelled job reports OnWriteCancelled
            // instead of finishing.
            if (cancellationSignal.IsCanceled)
            {
                writeResultCallback.OnWriteCancelled();
            }
            else
            {
                // OnWriteFinished is invoked on a worker task, and this method awaits it before
                // disposing the callback.
                await Task.Run(() => { writeResultCallback.OnWriteFinished(new PageRange[] { PageRange.AllPages }); });
                writeResultCallback.Dispose();
            }
            AppManager.Timber.Log(LogSeverity.Info, "[PdfDocumentAdapter.OnWrite] Ends");
        }
        catch (Exception ex)
        {
            AppManager.Timber.Log(LogSeverity.Error, "[PdfDocumentAdapter.OnWrite] Exception", ex);
            // Any error, such as a missing file, is reported to the framework with the exception's
            // message.
            writeResultCallback.OnWriteFailed(ex.Message);
        }
        finally
        {
            // Closes the output stream again on every path. An IOException from this second close
            // is ignored.
            try
            {
                if (fos != null)
                {
                    fos.Close();
                    fos.Dispose();
                }
                fos = null;
            }
            catch (IOException e)
            {

            }
        }
    }
}
