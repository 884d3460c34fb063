/*
 * Plays device plugins from the web page after an online sign-in: "script" commands send plugin
 * requests, host commands supply device input, and each plugin's answer is read back out of the
 * screen text. One ReplacementServer is shared by the whole class through IClassFixture. Tests
 * that need other discovery settings build their own with ReplacementServer.With and dispose it
 * afterwards. Script builds the request JSON. Answer finds the page's callbackFromNative calls and
 * picks the one with a given CallbackId, and Size decodes only an image's bounds. UsePhoto writes
 * a 1600x1200 JPEG and points LORDALIX_PHOTO at it; Dispose clears that variable and the sign-in
 * state after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using lordaLix.Host;
using lordaLix.Tests.SignIn;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lordaLix.Tests.Plugins
{
    /// <summary>
    /// The plugins that need the device, played from the web page after an online sign-in: the host gives the device's
    /// inputs (a scan, a photo, a picked file, an NFC tag, a stroke) and the page gets each plugin's answer.
    /// </summary>
    public class DevicePluginTests : IClassFixture<ReplacementServer>, IDisposable
    {
        /// <summary>
        /// The class fixture, one server shared by every test in this class.
        /// </summary>
        readonly ReplacementServer server;
        /// <summary>
        /// Where UsePhoto writes its JPEG, in the test output directory.
        /// </summary>
        readonly string photo = Path.Combine(AppContext.BaseDirectory, "plugin-photo.jpg");

        public DevicePluginTests(ReplacementServer server)
        {
            this.server = server;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("LORDALIX_PHOTO", null);
            SignInPhone.Reset();
        }

        /// <summary>
        /// Every call makes a new data directory, so no test sees another's stored sign-in. The
        /// directory is handed back for tests that read files from it.
        /// </summary>
        static Phone SignedIn(ReplacementServer on, out string data)
        {
            data = SignInPhone.NewDataDir();
            var phone = SignInPhone.Start(data, out _);
            SignInPhone.AddServerAndTap(phone, on.BaseUrl);
            return phone;
        }

        /// <summary>
        /// data is inserted unquoted, so callers pass either a JSON object or, as most do, a JSON
        /// string literal holding escaped JSON. For example, Script("b1", "Barcode", "Scan") yields
        /// {"hdr":{"CallbackId":"b1","Plugin":"Barcode","Action":"Scan"},"data":{}} after "script
        /// ".
        /// </summary>
        static string Script(string callbackId, string plugin, string action, string data = "{}")
            => "script {\"hdr\":{\"CallbackId\":\"" + callbackId + "\",\"Plugin\":\"" + plugin + "\",\"Action\":\"" + action + "\"},\"data\":" + data + "}";

        /// <summary>The answer the page got for the callback, or null.</summary>
        static JObject Answer(string screen, string callbackId)
        {
            // The greedy (.*) stops at the last ");)" on a line because "." does not match a
            // newline, so each match is one callback argument.
            foreach (Match m in Regex.Matches(screen, @"\(page script: anywhere\.callbackFromNative\((.*)\);\)"))
            {
                var json = JObject.Parse(m.Groups[1].Value);
                // The first answer with this CallbackId is returned, and null means none. Tests
                // use null to prove that back left a plugin unanswered.
                if ((string)json["CallbackId"] == callbackId)
                    return json;
            }
            return null;
        }

        /// <summary>The size of an encoded image, read by the device's decoder.</summary>
        static (int, int) Size(byte[] image)
        {
            // InJustDecodeBounds makes the decoder fill only OutWidth and OutHeight without
            // building a bitmap.
            var options = new Android.Graphics.BitmapFactory.Options { InJustDecodeBounds = true };
            Android.Graphics.BitmapFactory.DecodeByteArray(image, 0, image.Length, options);
            return (options.OutWidth, options.OutHeight);
        }

        void UsePhoto()
        {
            // The pixels are never checked, only the size and the file bytes, so a blank 1600x1200
            // ARGB bitmap saved as a JPEG at quality 90 is enough.
            using (var file = File.Create(photo))
                Android.Graphics.Bitmap.CreateBitmap(1600, 1200, Android.Graphics.Bitmap.Config.Argb8888).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, file);
            Environment.SetEnvironmentVariable("LORDALIX_PHOTO", photo);
        }

        [Fact]
        public void BarcodeScan_ZxingScannerAnswersTheCode_BackLeavesWithoutAnswer()
        {
            var phone = SignedIn(server, out _);

            // Scan opens the ZXingScannerPage, and "scan <code> <format>" feeds it a result.
            Assert.Contains("[ZXingScannerPage]", phone.Execute(Script("b1", "Barcode", "Scan")));
            JObject scanned = Answer(phone.Execute("scan 4006381333931 EAN_13"), "b1");
            // The second scan is left with back, which must return to the web page without any
            // answer for b2.
            phone.Execute(Script("b2", "Barcode", "Scan"));
            string back = phone.Execute("back");

            // The answer's Data is compared as compact JSON, so whitespace cannot affect the
            // match.
            Assert.Equal("{\"data\":[{\"type\":\"EAN_13\",\"sym\":\"Text\",\"value\":\"4006381333931\"}]}", scanned["Data"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Contains("[VWWebPage]", back);
            Assert.Null(Answer(back, "b2"));
        }

        [Fact]
        public void BarcodeScan_CameraScannerDetectsTheCodeInItsPicture()
        {
            // ScanType "multi" in discovery.json selects the camera scanner, shown as the livecam
            // page.
            using (var multi = ReplacementServer.With((file, json) => { if (file == "discovery.json") json["ScanType"] = "multi"; }))
            {
                var phone = SignedIn(multi, out _);

                Assert.Contains("[livecam]", phone.Execute(Script("b3", "Barcode", "Scan")));
                JObject scanned = Answer(phone.Execute("scan https://example.org/item/42"), "b3");

                Assert.Equal("OK", (string)scanned["StatusName"]);
                // Unlike the ZXing answer, type and sym are expected as the exact strings given
                // here.
                Assert.Equal("{\"data\":[{\"type\":\"256\",\"sym\":\"8\",\"value\":\"https://example.org/item/42\"}]}", scanned["Data"].ToString(Newtonsoft.Json.Formatting.None));
            }
        }

        [Fact]
        public void Camera_TakePhotoIsResizedAndPickPhotoIsAsRead_NoCameraIsNoResult()
        {
            var phone = SignedIn(server, out _);
            // UsePhoto has not run yet, so there is no photo and TakePhoto must answer NO_RESULT.
            JObject none = Answer(phone.Execute(Script("c0", "Camera", "TakePhoto")), "c0");
            UsePhoto();

            JObject taken = Answer(phone.Execute(Script("c1", "Camera", "TakePhoto")), "c1");
            JObject picked = Answer(phone.Execute(Script("c2", "Camera", "PickPhoto")), "c2");

            Assert.Equal("NO_RESULT", (string)none["StatusName"]);
            // The taken photo is expected scaled from 1600x1200 to 1024x768, which keeps the 4:3
            // ratio, while the picked photo must come back byte for byte.
            Assert.Equal((1024, 768), Size(Convert.FromBase64String((string)taken["Data"]["data"])));
            Assert.Equal(File.ReadAllBytes(photo), Convert.FromBase64String((string)picked["Data"]["data"]));
        }

        [Fact]
        public void Image_UploadedPhotoComesBackFromGetImage_UnknownOrEmptyFileIdIsAnError()
        {
            // The photo is set up before signing in here, unlike the camera test.
            UsePhoto();
            var phone = SignedIn(server, out _);

            // The data is a JSON string. uploadResult in the answer is itself a JSON string, so it
            // is parsed a second time to get FileId.
            JObject uploaded = Answer(phone.Execute(Script("i1", "Image", "CameraUpload", "\"{\\\"relPath\\\":\\\"images\\\",\\\"preview\\\":true}\"")), "i1");
            string fileId = (string)JObject.Parse((string)uploaded["Data"]["uploadResult"])["FileId"];
            JObject got = Answer(phone.Execute(Script("i2", "Image", "GetImage", "\"{\\\"fileId\\\":\\\"" + fileId + "\\\",\\\"relPath\\\":\\\"images\\\"}\"")), "i2");
            // Upload first shows a choice; answering "Choose from Library" picks the photo set by
            // UsePhoto, and i3's answer comes with that screen.
            phone.Execute(Script("i3", "Image", "Upload", "\"{\\\"relPath\\\":\\\"images\\\"}\""));
            JObject chosen = Answer(phone.Execute("answer Choose from Library"), "i3");
            JObject unknown = Answer(phone.Execute(Script("i4", "Image", "GetImage", "\"{\\\"fileId\\\":\\\"nosuch.png\\\",\\\"relPath\\\":\\\"images\\\"}\"")), "i4");
            JObject empty = Answer(phone.Execute(Script("i5", "Image", "ShowImage", "\"{\\\"fileId\\\":\\\"\\\",\\\"relPath\\\":\\\"images\\\"}\"")), "i5");

            Assert.Equal("PASS", (string)uploaded["StatusName"]);
            // With preview on, the preview keeps the full 1600x1200 size, unlike TakePhoto.
            Assert.Equal((1600, 1200), Size(Convert.FromBase64String((string)uploaded["Data"]["previewImage"])));
            // GetImage for the uploaded FileId must return the same base64 text as the preview.
            Assert.Equal((string)uploaded["Data"]["previewImage"], (string)got["Data"]["data"]);
            Assert.Equal("PASS", (string)chosen["StatusName"]);
            // An unknown file id surfaces the server's 404 inside the answer's Error.
            Assert.Contains("(404) Not Found", (string)unknown["Data"]["Error"]);
            Assert.Equal("fileId cant be null", (string)empty["Data"]["Error"]);
        }

        [Fact]
        public void FileUpload_PickedFileReachesTheFileService_BackAnswersNothing_BadDataIsHandled()
        {
            // A small local text file that the pickfile command hands to the app.
            string notes = Path.Combine(AppContext.BaseDirectory, "plugin-notes.txt");
            File.WriteAllText(notes, "visit notes");
            var phone = SignedIn(server, out _);

            // UploadFile starts a GET_CONTENT intent and waits; the following pickfile command
            // answers it.
            Assert.Contains("(intent: android.intent.action.GET_CONTENT", phone.Execute(Script("f1", "File", "UploadFile", "\"{\\\"relPath\\\":\\\"docs\\\"}\"")));
            JObject uploaded = Answer(phone.Execute("pickfile " + notes), "f1");
            phone.Execute(Script("f2", "File", "UploadFile", "\"{\\\"relPath\\\":\\\"docs\\\"}\""));
            string back = phone.Execute("back");
            // The inner string is not JSON, which the plugin is expected to catch and answer with
            // APP_HANDLED_EX.
            JObject bad = Answer(phone.Execute(Script("f3", "File", "UploadFile", "\"not json\"")), "f3");

            Assert.Equal("plugin-notes.txt", (string)JObject.Parse((string)uploaded["Data"]["uploadResult"])["Name"]);
            // Server request lines end with the status, so "-> 200" checks that the upload was
            // accepted.
            Assert.Contains(server.Requests, r => r.StartsWith("POST /fileservice/files?relPath=docs&fileName=plugin-notes.txt&extension=.txt -> 200"));
            Assert.Null(Answer(back, "f2"));
            Assert.Equal("APP_HANDLED_EX", (string)bad["StatusName"]);
        }

        [Fact]
        public void FileDownloadAndShare_PdfViewerSharesAndPrintsTheDownloadedPdf()
        {
            string pdf = Path.Combine(AppContext.BaseDirectory, "plugin-report.pdf");
            // A PDF with two empty 200x200 pages, so the print line can be checked for "2
            // page(s)".
            using (var file = File.Create(pdf))
            using (var document = SkiaSharp.SKDocument.CreatePdf(file))
            {
                document.BeginPage(200, 200);
                document.EndPage();
                document.BeginPage(200, 200);
                document.EndPage();
            }
            // viewdocsinline set to true makes DownloadAndShare open the file in PdfJsPage.
            using (var inline = ReplacementServer.With((file, json) => { if (file == "discovery.json") json["viewdocsinline"] = true; }))
            {
                var phone = SignedIn(inline, out string data);
                phone.Execute(Script("f1", "File", "UploadFile", "\"{\\\"relPath\\\":\\\"docs\\\"}\""));
                string fileId = (string)JObject.Parse((string)Answer(phone.Execute("pickfile " + pdf), "f1")["Data"]["uploadResult"])["FileId"];

                Assert.Contains("[PdfJsPage]", phone.Execute(Script("f2", "File", "DownloadAndShare", "\"{\\\"relPath\\\":\\\"docs\\\",\\\"fileId\\\":\\\"" + fileId + "\\\"}\"")));
                string shared = phone.Execute("tap btnShare");
                string printed = phone.Execute("tap btnPrint");

                // Share must send a SEND intent whose stream URI ends with the downloaded file's
                // FileId. Printing the same file must report its 2 pages.
                Assert.Matches("-> android.intent.action.SEND \\*/\\* stream content://[^/]+/root/\\S+/Norvano/" + Regex.Escape(fileId) + "\\)", shared);
                Assert.Matches("\\(printed: /\\S+/Norvano/" + Regex.Escape(fileId) + ", 2 page\\(s\\), ", printed);
                // A "files/error" folder in the data directory would mean a crash report was
                // written during share or print.
                Assert.False(Directory.Exists(Path.Combine(data, "files", "error")), "a crash report was written");
            }
        }

        [Fact]
        public void Nfc_TagReachesThePageWhileStarted_NotAfterStop()
        {
            var phone = SignedIn(server, out _);

            // Tag events arrive under the fixed callback id NFCRESULT, not under n1.
            phone.Execute(Script("n1", "NFC", "StartNFC"));
            JObject tag = Answer(phone.Execute("nfc 04A2B3 hi"), "NFCRESULT");
            phone.Execute(Script("n2", "NFC", "StopNFC"));
            string after = phone.Execute("nfc 04A2B3 hi");

            Assert.Equal("EventOk", (string)tag["StatusName"]);
            // The tag id given as 04A2B3 is expected in lower-case hex.
            Assert.Equal("04a2b3", (string)tag["Data"]["id"]);
            // The NDEF record payload is compared as lower-case hex bytes.
            Assert.Equal("02656e6869", (string)tag["Data"]["ndef_message"][0]["payload"]);
            // After StopNFC, the same tag reaches no reader and the phone replies with this error.
            Assert.Contains("! no app in front reads NFC tags", after);
        }

        [Fact]
        public void Sms_SendtoIntentAndAnswer_MissingNumberIsAnError()
        {
            var phone = SignedIn(server, out _);

            // With sms_to, SendSMS starts a SENDTO intent and answers OK; without it, the answer
            // is ERROR.
            string sent = phone.Execute(Script("m1", "SMS", "SendSMS", "\"{\\\"sms_to\\\":\\\"+15550100\\\",\\\"sms_body\\\":\\\"done\\\"}\""));
            JObject missing = Answer(phone.Execute(Script("m2", "SMS", "SendSMS", "\"{\\\"sms_body\\\":\\\"done\\\"}\"")), "m2");

            Assert.Contains("(intent: android.intent.action.SENDTO smsto:+15550100 ", sent);
            Assert.Equal("OK", (string)Answer(sent, "m1")["StatusName"]);
            Assert.Equal("ERROR", (string)missing["StatusName"]);
        }

        [Fact]
        public void Print_PrintedJobIsCompletedWithThePagesText_DoneCancels()
        {
            var phone = SignedIn(server, out _);
            // props and content become JSON string values inside print_props and print_content,
            // which sit inside the data string, itself a JSON literal inside a C# string. That is
            // why each quote needs this many backslashes.
            string props = "{\\\\\\\"document_name\\\\\\\":\\\\\\\"visit-report\\\\\\\",\\\\\\\"color_mode\\\\\\\":\\\\\\\"color\\\\\\\",\\\\\\\"orientation\\\\\\\":\\\\\\\"portrait\\\\\\\",\\\\\\\"duplex_mode\\\\\\\":\\\\\\\"none\\\\\\\"}";
            string content = "{\\\\\\\"mode\\\\\\\":\\\\\\\"online\\\\\\\",\\\\\\\"source\\\\\\\":\\\\\\\"<h1>Visit</h1>\\\\\\\"}";
            string data = "\"{\\\"print_props\\\":\\\"" + props + "\\\",\\\"print_content\\\":\\\"" + content + "\\\"}\"";

            Assert.Contains("[PrintPage]", phone.Execute(Script("p1", "Print", "Print", data)));
            // Printing writes a PDF whose path appears in the "(printed: ...)" line; its text is
            // read back with PdfPig.
            string printed = phone.Execute("tap btnPrint");
            phone.Execute(Script("p2", "Print", "Print", data));
            // Tapping Done instead of Print answers p2 with the status "cancelled".
            JObject cancelled = Answer(phone.Execute("tap btnDone"), "p2");
            // Same content with empty print_props, which is still expected to answer OK when
            // printed.
            string unset = "\"{\\\"print_props\\\":\\\"\\\",\\\"print_content\\\":\\\"" + content + "\\\"}\"";
            phone.Execute(Script("p3", "Print", "Print", unset));
            JObject unprinted = Answer(phone.Execute("tap btnPrint"), "p3");

            // The regex also checks the document name taken from print_props and the single page
            // of the printed HTML.
            string pdf = Regex.Match(printed, @"\(printed: visit-report, 1 page\(s\), (.*\.pdf)\)").Groups[1].Value;
            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
                Assert.Equal("Visit", string.Concat(document.GetPages().Select(p => p.Text)));
            Assert.Equal("Completed", (string)Answer(printed, "p1")["Data"]["state"]);
            Assert.Equal("cancelled", (string)cancelled["Data"]["status"]);
            Assert.Equal("OK", (string)unprinted["StatusName"]);
        }

        [Fact]
        public void ScreenShot_ScreenIsAnImageOfItsSize_UploadedAsFile_NotAnImageIsAnError()
        {
            var phone = SignedIn(server, out _);

            JObject shot = Answer(phone.Execute(Script("s1", "ScreenShot", "TakeScreenshot")), "s1");
            JObject uploaded = Answer(phone.Execute(Script("s2", "ScreenShot", "Upload_Screenshot", "\"{\\\"relPath\\\":\\\"shots\\\",\\\"fileName\\\":\\\"screen.jpg\\\",\\\"fileExt\\\":\\\".jpg\\\"}\"")), "s2");
            // Expected, as the test name says, to be rejected as not an image, so the answer is
            // ERROR.
            JObject bad = Answer(phone.Execute(Script("s3", "ScreenShot", "Upload_Long_Screenshot", "\"{\\\"relPath\\\":\\\"shots\\\",\\\"fileName\\\":\\\"l.png\\\",\\\"fileExt\\\":\\\".png\\\",\\\"fileBase64\\\":\\\"bm90IGFuIGltYWdl\\\"}\"")), "s3");

            // The screenshot Data is a JSON string holding base64, and its image must have the
            // 1080x1920 screen size.
            Assert.Equal((1080, 1920), Size(Convert.FromBase64String((string)JToken.Parse((string)shot["Data"]))));
            Assert.Equal("screen.jpg", (string)JObject.Parse((string)uploaded["Data"]["uploadResult"])["Name"]);
            Assert.Contains(server.Requests, r => r.StartsWith("POST /fileservice/files?relPath=shots&fileName=screen.jpg&extension=.jpg -> 200"));
            Assert.Equal("ERROR", (string)bad["StatusName"]);
        }

        [Fact]
        public void GeoTime_TwoRequestsBeforeAFix_TheFixAnswersWithoutAnError()
        {
            var phone = SignedIn(server, out _);
            // With GPS off, both requests wait. The single fix must then answer both without any
            // "! " error line, and g2 must get OK.
            phone.Execute("gps off");
            phone.Execute(Script("g1", "Geo", "GetLocationTime"));
            phone.Execute(Script("g2", "Geo", "GetLocationTime"));
            phone.Execute("gps on");

            string screen = phone.Execute("fix 12.9716,77.5946");

            Assert.DoesNotContain("! ", screen);
            Assert.Equal("OK", (string)Answer(screen, "g2")["StatusName"]);
        }

        [Fact]
        public void DeviceInfo_GetLocationAnswersTheDevicesAndroidId()
        {
            var phone = SignedIn(server, out string data);

            JObject info = Answer(phone.Execute(Script("d1", "DeviceInfo", "GetLocation")), "d1");

            // deviceid must equal the android_id file that the phone keeps in its data directory.
            Assert.Equal(File.ReadAllText(Path.Combine(data, "android_id")), (string)info["Data"]["deviceid"]);
        }

        /// <summary>Pixels of the ThumbIt stroke colour (green) in the mailed picture.</summary>
        static int Green(string screen)
        {
            string file = Regex.Match(screen, @"stream content://[^/]+/root(\S+)\)").Groups[1].Value;
            var bitmap = Android.Graphics.BitmapFactory.DecodeFile(file);
            var pixels = new int[bitmap.Width * bitmap.Height];
            bitmap.GetPixels(pixels, 0, bitmap.Width, 0, 0, bitmap.Width, bitmap.Height);
            // Counts pixels exactly equal to opaque pure green, 0xFF00FF00 in ARGB.
            return pixels.Count(p => p == unchecked((int)0xFF00FF00));
        }

        [Fact]
        public void ThumbIt_MailsTheScreenWithTheStrokesLeftAfterUndoAndRedo()
        {
            var phone = SignedIn(server, out _);
            phone.Execute("menu");

            // Opening ThumbIt from the menu must show the native mail button.
            Assert.Contains("[mailAction] native button", phone.Execute("tap ThumbItStack"));
            phone.Execute("draw 100,200 150,260 220,300");
            phone.Execute("tap undoAction");
            // After undo, the mailed picture has no green pixels; after redo, the stroke is back
            // with more than 500 of them.
            int undone = Green(phone.Execute("tap mailAction"));
            phone.Execute("tap redoAction");
            int redone = Green(phone.Execute("tap mailAction"));

            Assert.Equal(0, undone);
            Assert.True(redone > 500, redone + " green pixels");
        }
    }
}
