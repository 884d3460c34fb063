/*
 * Shows a PDF from the given URL in a web view and stores that URL in AppManager.filePath, which
 * the print and share handlers later read instead of the constructor argument. Taps on the back,
 * share and print controls are routed to handler methods. Exceptions in the handlers are logged
 * rather than shown to the user.
 */
using System;
using Xamarin.Forms;
using lordaLix.RT;
using lordaLix.Forms.Library;
using Xamarin.Forms.Xaml;
using lordaLix.RT.Native.Utils;
using lordaLix.RT.Library.Models;
using System.Net.NetworkInformation;

namespace lordaLix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfJsPage : ContentPage
    {
        public PdfJsPage()
        {
        }

        public PdfJsPage(string url)
        {
            InitializeComponent();

            // The same URL is both displayed and kept as the file path for printing and sharing.
            PdfJsWebView.Uri = url;
            AppManager.filePath = url;

            // The tap commands call the handlers with a null EventArgs, which none of them read.
            btnBack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { BackButtonClicked(btnBack, null); })
            });

            btnShare.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(()=> { ShareButtonClicked(btnShare, null); })
            });

            btnPrint.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { PrintButtonClicked(btnPrint, null); })
            });
        }

        private async void BackButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // The page is expected to have been pushed modally; a failure to pop is logged.
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, @"[PDFJsPage][BackButtonClicked] Exception: ", ex);
            }
        }

        private async void PrintButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // DependencyService.Get returns null when no platform implementation is
                // registered, so that case ends in the catch below.
                DependencyService.Get<IPrinterController>().PrintPDFFile(AppManager.filePath);
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, @"[PDFJsPage][PrintButtonClicked] Exception: ", ex);
            }
        }

        private async void ShareButtonClicked(object sender, EventArgs e)
        {
            try
            {
                Mail_VM email = new Mail_VM();
                // With an empty path, nothing is handed to the mail controller and the user gets
                // an alert instead.
                if (!String.IsNullOrEmpty(AppManager.filePath))
                {
                    var mc = DependencyService.Get<IMailController>();
                    // Init is called before Share on each tap.
                    mc.Init();
                    mc.Share(email, AppManager.filePath);
                }
                else
                {
                    await DisplayAlert("Alert", "File Not Found.Couldn't share to file!!", "Ok");
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, @"[PDFJsPage][ShareButtonClicked] Exception: ", ex);
            }
        }
    }
}
