/*
 * Declares printing support: initialization takes a TaskCompletionSource of string pairs and
 * optional print properties defaulting to empty, then PDFs can be printed or shown inline and
 * report errors alerted.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lordaLix.RT
{
    public interface IPrinterController
    {
        void Initialize(TaskCompletionSource<Dictionary<string,string>> tcs,string printProps="");
        void PrintPDFFile(string path);
        void ShowInLinePDF(string path);
        void ShowReportErrorAlert(string htmlContent);

    }
}
