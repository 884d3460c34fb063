/*
 * Connects web and PDF printing to Android's PrintManager and reports the results back. For a
 * WebView, Initialize stores a print manager, a completion source and a JSON props string in
 * static fields, and PrintWebView must follow it. PrintWebView builds PrintAttributes from the
 * JSON, starts the job, completes the source with job details, and then clears all three fields,
 * so each Initialize serves one print. PDF files go through PdfDocumentAdapter: ShowInLinePDF and
 * PrintPDFFile get a PrintManager from IActivityHelper, call Print on a worker task and dispose
 * the manager afterwards. PrintPDFFile also records the path and a fresh PrintResultTask on
 * AppManager, and for SSRS reports it dispatches a plugin result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Print;
using Android.Text.Style;
using Android.Text;
using Android.Webkit;
using lordaLix.RT;
using Newtonsoft.Json.Linq;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;

using lordaLix.RT.Library;
using IOException = System.IO.IOException;
using Java.IO;

[assembly: Xamarin.Forms.Dependency(typeof(Mobile.Droid.Library.DSPrinterHelper))]
namespace Mobile.Droid.Library
{
    public class DSPrinterHelper : PluginBase, IPrinterController
    {
        /// <summary>
        /// Set by Initialize and cleared by PrintWebView. While it is null, PrintWebView throws
        /// into its own catch.
        /// </summary>
        private static PrintManager _printManager;
        /// <summary>
        /// A JSON object with keys document_name, color_mode, orientation and duplex_mode, plus
        /// left_, right_, top_ and bottom_margin. An empty string means nothing is printed.
        /// </summary>
        private static string _printProps = "";
        /// <summary>
        /// The caller's completion source. It receives either the job-details dictionary or the
        /// exception.
        /// </summary>
        private static TaskCompletionSource<Dictionary<string, string>> _tcs;
        /// <summary>
        /// PrintPDFFile sets this to true when it starts an SSRS print and reads it to choose OK
        /// over NO_RESULT. Nothing in this class sets it back to false.
        /// </summary>
        private static bool IsSuccessReport = false;

        /// <summary>
        /// Takes the print service from the current activity. A second call before PrintWebView
        /// overwrites the pending source and props.
        /// </summary>
        public void Initialize(TaskCompletionSource<Dictionary<string, string>> tcs, string printProps = "")
        {
            try
            {
                _printManager = (PrintManager)Platform.CurrentActivity.GetSystemService(Context.PrintService);
                _tcs = tcs;
                _printProps = printProps;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Prints the given WebView using the properties passed to Initialize. If those properties
        /// are empty, nothing prints and the completion source gets an empty result, and the state is
        /// still cleared.
        /// </summary>
        public static void PrintWebView(Android.Webkit.WebView printingView)
        {
            try
            {
                Dictionary<string, string> res = new Dictionary<string, string>();
                if (_printManager == null)
                {
                    throw new Exception("Plugin not initailized!");
                }
                if (!string.IsNullOrEmpty(_printProps))
                {
                    // Default Props
                    string documentName, colorMode, orientation, duplexMode = "";
                    int leftMargin = 0, rightMargin = 0, topMargin = 0, bottomMargin = 0;
                    // All four string keys must be present. A missing key makes GetValue return
                    // null, the ToString call throws, and the outer catch passes the exception to
                    // the completion source.
                    JObject props = JObject.Parse(_printProps);
                    documentName = props.GetValue("document_name").ToString();
                    colorMode = props.GetValue("color_mode").ToString();
                    orientation = props.GetValue("orientation").ToString();
                    duplexMode = props.GetValue("duplex_mode").ToString();
                    // A parse failure stops at that key, and it and the later margins stay 0. For
                    // example, left "10" and right "x" give left 10 and the rest 0. The failure is
                    // logged, not raised.
                    try
                    {
                        leftMargin = int.Parse(props.GetValue("left_margin").ToString());
                        rightMargin = int.Parse(props.GetValue("right_margin").ToString());
                        topMargin = int.Parse(props.GetValue("top_margin").ToString());
                        bottomMargin = int.Parse(props.GetValue("bottom_margin").ToString());
                    }
                    catch (Exception w)
                    {
                        AppManager.Timber.Log(w.Message + " : Print Marrgin");
                    }
                    var printBuilder = new PrintAttributes.Builder();
                    if (string.IsNullOrEmpty(documentName))
                    {
                        // Fallback name, for example "norvano_" followed by the current UTC time
                        // in the culture's default format.
                        documentName = "norvano_" + DateTime.UtcNow.ToString();
                    }
                    // Mode = Color, Monochrome
                    printBuilder = printBuilder.SetColorMode(PrintColorMode.Mono);
                    // Mono is the default, and only "color" (in any case) switches to colour.
                    if (colorMode.Equals("color", StringComparison.OrdinalIgnoreCase))
                    {
                        printBuilder = printBuilder.SetColorMode(PrintColorMode.Color);
                    }
                    // Orienattion  = Portrait , Landscape
                    printBuilder = printBuilder.SetMediaSize(PrintAttributes.MediaSize.UnknownPortrait);
                    // The media size stays Unknown, so the paper size is left to the printer; only
                    // "landscape" turns it sideways.
                    if (orientation.Equals("landscape", StringComparison.OrdinalIgnoreCase))
                    {
                        printBuilder = printBuilder.SetMediaSize(PrintAttributes.MediaSize.UnknownLandscape);
                    }
                    // Duplex Mode = None, Long Edge, Short Edge
                    if ((int)Build.VERSION.SdkInt >= 23)
                    {
                        // The duplex setter is used only on API 23 and above. The mode is None
                        // unless the props say long_edge or short_edge.
                        printBuilder = printBuilder.SetDuplexMode(Android.Print.DuplexMode.None);
                        if (duplexMode.Equals("long_edge", StringComparison.OrdinalIgnoreCase))
                        {
                            printBuilder = printBuilder.SetDuplexMode(Android.Print.DuplexMode.LongEdge);
                        }
                        else if (duplexMode.Equals("short_edge", StringComparison.OrdinalIgnoreCase))
                        {
                            printBuilder = printBuilder.SetDuplexMode(Android.Print.DuplexMode.ShortEdge);
                        }
                    }
                    // Margins
                    var _margins = new Android.Print.PrintAttributes.Margins(leftMargin, topMargin, rightMargin, bottomMargin);
                    // Android takes these margins in mils (thousandths of an inch), so 500 means
                    // half an inch.
                    printBuilder = printBuilder.SetMinMargins(_margins);

                    // Print opens the system print dialog for the WebView's content and returns
                    // the job right away.
                    var printAdapter = printingView.CreatePrintDocumentAdapter(documentName);
                    var printJob = _printManager.Print(documentName,
                                printAdapter,
                                printBuilder.Build());

                    // Keys = job_id, printer_id, creation_time, state
                    res["creation_time"] = printJob?.Info?.CreationTime.ToString();
                    // The null-conditional chain stores null for a value it cannot reach, but each
                    // of the four keys is always added.
                    res["job_id"] = printJob?.Info?.Id?.ToString();
                    res["printer_id"] = printJob?.Info?.PrinterId?.ToString();
                    res["state"] = printJob?.Info?.State.ToString();
                }
                // With empty props, this is reached with an empty dictionary.
                _tcs.TrySetResult(res);
            }
            catch (Exception e)
            {
                // Catches the uninitialised case, missing keys and any Print failure.
                _tcs.TrySetException(e);
            }
            finally
            {
                // Runs on success and failure alike, so the next print needs another Initialize.
                _tcs = null;
                _printProps = "";
                _printManager = null;
            }
        }

        /// <summary>
        /// Shows the report server's error page (HTML) as the message of an alert on the current
        /// activity.
        /// </summary>
        public void ShowReportErrorAlert(string htmlContent)
        {
            try
            {
                var alert = new Android.App.AlertDialog.Builder(Platform.CurrentActivity);
                alert.SetTitle("Report");
                // Html.FromHtml reduces the markup to plain text, and null becomes an empty
                // message.
                alert.SetMessage(Html.FromHtml(htmlContent ?? string.Empty).ToString());
                alert.SetPositiveButton("Ok", delegate (object senderAlert, DialogClickEventArgs args) { });
                alert.Show();
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers never see an exception from here.
                AppManager.Timber.Log(LogSeverity.Error, "[DSPrinterHelper.ShowReportErrorAlert] Exception ", ex);
            }
        }

        public static void Share(string filePath)
        {
            try
            {
                // A file Uri may not leave the app (Android 7+); the file provider grants it.
                Android.Net.Uri uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, "com.norvano.droid.unify.fileprovider", new Java.IO.File(filePath));
                Intent share = new Intent();
                share.SetAction(Intent.ActionSend);
                share.SetDataAndType(uri, "application/pdf");
                share.PutExtra(Intent.ExtraStream, uri);
                share.SetType("*/*");
                share.AddFlags(ActivityFlags.GrantReadUriPermission);
                share.AddFlags(ActivityFlags.NewTask);
                // The chooser is titled "Print with", and the flags let the chosen app read the
                // Uri.
                Platform.CurrentActivity.StartActivity(Intent.CreateChooser(share, "Print with"));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[DSPrinterHelper.Share] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Does nothing unless AppManager.IsViewDocsInline is set. Being async void, it cannot be
        /// awaited by callers, and every error is only logged.
        /// </summary>
        public async void ShowInLinePDF(string path)
        {
            PrintJob job = null;
            PdfDocumentAdapter pdfDocumentAdapter;
            PrintAttributes.Builder printAttributes;
            PrintManager printManager = null;
            try
            {

                if (AppManager.IsViewDocsInline)
                {
                    try
                    {
                        printManager = (PrintManager)DependencyService.Get<IActivityHelper>().GetPrinterService();
                        if (printManager != null)
                        {
                            printAttributes = new PrintAttributes.Builder();
                            // With no minimum margins, the PDF pages are passed through without an
                            // extra border.
                            printAttributes.SetMinMargins(PrintAttributes.Margins.NoMargins);
                            pdfDocumentAdapter = new PdfDocumentAdapter(Platform.CurrentActivity, path);
                            // Print runs on a worker task and is awaited, so the finally block
                            // below disposes the manager only after Print has returned.
                            await Task.Run(() => { job = printManager.Print(path, pdfDocumentAdapter, printAttributes.Build()); });
                        }
                        else
                        {
                            AppManager.Timber.Log(LogSeverity.Error, "[DSPrinterHelper.ShowInLinePDF] printManager is NUll ");
                        }
                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber.Log(LogSeverity.Error, "[DSPrinterHelper.ShowInLinePDF] Exception ", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[DSPrinterHelper.ShowInLinePDF] Exception ", ex);
            }
            finally
            {
                // Releases the Java peer of the manager from IActivityHelper once this method is
                // done with it.
                if (printManager != null)
                {
                    printManager.UnregisterFromRuntime();
                    printManager.Dispose();
                }
            }
        }

        /// <summary>
        /// Prints, or hands off, a PDF at the given path. The path and a new PrintResultTask are
        /// stored on AppManager before any branch, so anyone awaiting that task sees this call's
        /// result. SSRS reports report back through DispatchPluginResult, and in that branch
        /// PrintResultTask is completed only when printing throws. Other reports complete
        /// PrintResultTask with true or with an exception.
        /// </summary>
        public async void PrintPDFFile(string path)
        {
            PrintJob job = null;
            PdfDocumentAdapter pdfDocumentAdapter;
            PrintAttributes.Builder printAttributes;
            AppManager.ReportFilePath = path;
            AppManager.PrintResultTask = new TaskCompletionSource<bool>();

            PrintManager printManager = null;
            try
            {
                if (AppManager.IsSSRSReport == true)
                {
                    if (AppManager.ReportView == false)
                    {
                        try
                        {
                            printManager = (PrintManager)DependencyService.Get<IActivityHelper>().GetPrinterService();
                            if (printManager != null)
                            {
                                printAttributes = new PrintAttributes.Builder();
                                pdfDocumentAdapter = new PdfDocumentAdapter(Platform.CurrentActivity, path);
                                // The flag is set before Print is called, so a Print that throws
                                // still leaves it true.
                                await Task.Run(() => { IsSuccessReport = true; job = printManager.Print(path, pdfDocumentAdapter, printAttributes.Build()); });
                            }
                            else
                            {
                                AppManager.Timber.Log(LogSeverity.Error, "[DSPrinterHelper.PrintPDFFile] printManager is NUll ");
                            }
                        }
                        catch (Exception ex)
                        {
                            AppManager.Timber.Log(LogSeverity.Error, "[DSPrinterHelper.PrintPDFFile] Exception ", ex);
                            // Callers awaiting PrintResultTask receive the fixed
                            // PDF_EXCEPTION_HANDLING message rather than the original error.
                            AppManager.PrintResultTask.SetException(new Exception(AppConstants.PDF_EXCEPTION_HANDLING));
                        }
                    }
                    else if (!string.IsNullOrEmpty(AppManager.ReportFilePath))
                    {
                        // With ReportView set, the file is not printed. Its path is passed to
                        // IActivityHelper under the intent name PROMPT_FILE.
                        Dictionary<string, string> param = new Dictionary<string, string>()
                        {
                            {"IntentName", "PROMPT_FILE" },
                            {"FilePath", AppManager.ReportFilePath}
                        };
                        try
                        {
                            DependencyService.Get<IActivityHelper>().StartIntent(param);
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                    // OK is sent only when this is a report-plugin call and a print was started;
                    // every other SSRS case sends NO_RESULT.
                    if (AppManager.IsReportPlugin == true && IsSuccessReport == true)
                    {
                        DispatchPluginResult(new PluginResult(AppManager.request.hdr.CallbackId, PluginResult.Status.OK));
                    }
                    else
                    {
                        DispatchPluginResult(new PluginResult(AppManager.request.hdr.CallbackId, PluginResult.Status.NO_RESULT));
                    }

                }
                else
                {
                    if (AppManager.ReportView == false)
                    {
                        if (AppManager.ReportView == false)
                        {
                            try
                            {
                                printManager = (PrintManager)DependencyService.Get<IActivityHelper>().GetPrinterService();
                                if (printManager != null)
                                {
                                    printAttributes = new PrintAttributes.Builder();
                                    pdfDocumentAdapter = new PdfDocumentAdapter(Platform.CurrentActivity, path);
                                    await Task.Run(() =>
                                    {
                                        job = printManager.Print(path, pdfDocumentAdapter, printAttributes.Build());
                                        // True is set as soon as Print returns, not when the
                                        // printer finishes.
                                        AppManager.PrintResultTask.SetResult(true);
                                    });
                                }
                                else
                                {
                                    AppManager.Timber.Log(LogSeverity.Error, "[DSPrinterHelper.PrintPDFFile] printManager is NUll ");
                                }
                            }
                            catch (Exception ex)
                            {
                                AppManager.Timber.Log(LogSeverity.Error, "[DSPrinterHelper.PrintPDFFile] Exception ", ex);
                                AppManager.PrintResultTask.SetException(new Exception(AppConstants.PDF_EXCEPTION_HANDLING));
                            }
                        }
                    }
                    else
                    {
                        // With ReportView set, nothing is printed here, yet the result is still
                        // true.
                        AppManager.PrintResultTask.SetResult(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached, for example, when StartIntent throws. In that case no plugin result is
                // dispatched and the error is only logged.
                AppManager.Timber.Log(LogSeverity.Error, "[DSPrinterHelper.PrintPDFFile] Exception ", ex);
            }
            finally
            {
                if (printManager != null)
                {
                    printManager.UnregisterFromRuntime();
                    printManager.Dispose();
                }
            }
        }
    }
}
