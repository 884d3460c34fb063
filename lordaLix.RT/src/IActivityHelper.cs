/*
 * Declares platform operations called through one contract: launching activities and intents,
 * login reset and token refresh, file picking that passes a Stream to an event handler, and
 * screenshot, cookie, printer and path helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace lordaLix.RT

{
        public interface IActivityHelper
        {
        void StartActivity(string ActivityName);
        void ResetLogin();
        void SetuploadAction();
        Task<bool> RefreshToken();
        void StartIntent(Dictionary<string, string> dataTransfer);
        Task PickFile(EventHandler<Stream> handler);
        string GetTenantID(string token);
        void DisableScreenShot();
        Task<string> IsCookieAvailable();

        object GetPrinterService();

        String GetDirectoryName(string path);
    }
}
