// The host's device inputs that the user gives with a command: a code held before the camera (scan), a file picked
// in the document picker (pickfile), an NFC tag (nfc), a finger
// stroke (draw); the buttons of a custom view's native layout are shown and tapped by their id.
using System;
using System.Linq;
using Xamarin.Forms;
using XPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace lordaLix.Host
{
    public sealed partial class Phone
    {
        /// <summary>scan &lt;text&gt; [format]: the user holds a code (QR_CODE unless a ZXing format is named) before the
        /// scanner on the screen. The ZXing scanner page reads it at once; the camera scanner view (livecam) sees it drawn
        /// and the user presses its shutter, so that its detector finds the code in the picture.</summary>
        string Scan(string rest)
        {
            string text = rest;
            ZXing.BarcodeFormat format = ZXing.BarcodeFormat.QR_CODE;
            int space = rest.LastIndexOf(' ');
            if (space > 0 && Enum.TryParse(rest.Substring(space + 1), true, out ZXing.BarcodeFormat named) && Enum.IsDefined(named))
            {
                format = named;
                text = rest.Substring(0, space);
            }
            if (text.Length == 0)
                return "scan <text> [format]";
            if (Current() is ZXing.Net.Mobile.Forms.ZXingScannerPage zxing)
            {
                zxing.Scanned(new ZXing.Result(text, null, null, format));
                return null;
            }
            var view = items.Select(i => i.Element).OfType<lordaLix.Forms.Library.CustomControls.VWCameraScanView>().FirstOrDefault();
            if (view == null)
                return "no scanner on the screen";
            bool square = format == ZXing.BarcodeFormat.QR_CODE || format == ZXing.BarcodeFormat.DATA_MATRIX || format == ZXing.BarcodeFormat.AZTEC;
            var writer = new ZXing.BarcodeWriterPixelData { Format = format, Options = { Width = square ? 400 : 600, Height = square ? 400 : 240, Margin = 10 } };
            ZXing.Rendering.PixelData drawn = writer.Write(text);
            int[] colors = new int[drawn.Width * drawn.Height];
            Buffer.BlockCopy(drawn.Pixels, 0, colors, 0, drawn.Pixels.Length);
            Android.Gms.Vision.CameraSource.Scene = Android.Graphics.Bitmap.CreateBitmap(colors, drawn.Width, drawn.Height, Android.Graphics.Bitmap.Config.Argb8888);
            var shutter = Native(XPlatform.GetRenderer(view)?.View).OfType<Android.Widget.ImageButton>().FirstOrDefault(b => b.Visibility == Android.Views.ViewStates.Visible);
            if (shutter == null || !shutter.PerformClick())
                return "the scanner's shutter does not respond";
            return null;
        }

        /// <summary>pickfile &lt;path&gt;: the user picks that file in the document picker that waits (GET_CONTENT); the app gets
        /// its content Uri, which the content resolver opens.</summary>
        string PickFile(string path)
        {
            if (instrumentation.PendingPick == null)
                return "no document picker is waiting";
            if (!System.IO.File.Exists(path))
                return "no file " + path;
            instrumentation.AnswerPick(Device.Documents.Add(path));
            return null;
        }

        /// <summary>nfc &lt;id&gt; &lt;text&gt;: a writable NDEF tag (hex id, one text record) touches the device; the NFC service
        /// sends its tag intent through the foreground dispatch that the activity in front enabled.</summary>
        string Nfc(string rest)
        {
            string[] p = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 2 || p[0].Length % 2 != 0 || !p[0].All(Uri.IsHexDigit))
                return "nfc <id in hex> <text>";
            byte[] id = Convert.FromHexString(p[0]);
            byte[] text = System.Text.Encoding.UTF8.GetBytes(p[1]);
            byte[] payload = new byte[] { 2, (byte)'e', (byte)'n' }.Concat(text).ToArray();
            var message = new Android.Nfc.NdefMessage(new[] { new Android.Nfc.NdefRecord(Android.Nfc.NdefRecord.TnfWellKnown, new[] { (byte)'T' }, null, payload) });
            var tag = new Android.Nfc.Tag(id, new[] { "android.nfc.tech.NfcA", "android.nfc.tech.Ndef" }, message, 137, true);
            var adapter = ((Android.Nfc.NfcManager)Device.GetSystemService(Android.Content.Context.NfcService)).DefaultAdapter;
            if (adapter.ForegroundActivity == null || adapter.ForegroundActivity != instrumentation.Top)
                return "no app in front reads NFC tags";
            var intent = new Android.Content.Intent(adapter.ForegroundIntent.Intent)
                .SetAction(Android.Nfc.NfcAdapter.ActionNdefDiscovered)
                .PutExtra(Android.Nfc.NfcAdapter.ExtraTag, tag)
                .PutExtra(Android.Nfc.NfcAdapter.ExtraNdefMessages, new Android.OS.IParcelable[] { message });
            instrumentation.ExecStartActivity(adapter.ForegroundActivity, intent, -1);
            return null;
        }

        /// <summary>draw &lt;x,y&gt; &lt;x,y&gt; ...: one finger stroke on the screen (touch down at the first point, moves, up at the
        /// last), delivered to the topmost native view of the page that takes the touch.</summary>
        string Draw(string rest)
        {
            var points = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(',')).ToList();
            if (points.Count == 0 || points.Any(p => p.Length != 2 || !float.TryParse(p[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _) || !float.TryParse(p[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)))
                return "draw <x,y> <x,y> ...";
            Android.Views.MotionEvent Touch(Android.Views.MotionEventActions action, string[] p)
                => Android.Views.MotionEvent.Obtain(0, 0, action, float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture), 0);
            var views = items.Select(i => i.Element).OfType<VisualElement>().Select(e => XPlatform.GetRenderer(e)?.View)
                .Where(v => v != null).SelectMany(Native).Reverse().ToList();
            Android.Views.View target = views.FirstOrDefault(v => v.Visibility == Android.Views.ViewStates.Visible && v.DispatchTouchEvent(Touch(Android.Views.MotionEventActions.Down, points[0])));
            if (target == null)
                return "nothing on the screen takes a touch";
            foreach (var p in points.Skip(1))
                target.DispatchTouchEvent(Touch(Android.Views.MotionEventActions.Move, p));
            target.DispatchTouchEvent(Touch(Android.Views.MotionEventActions.Up, points[points.Count - 1]));
            return null;
        }

        /// <summary>The buttons of a custom view's native layout, shown by their android:id (tap &lt;id&gt; presses one).</summary>
        void NativeButtons(System.Text.StringBuilder sb, System.Collections.Generic.List<Item> found, View element, int depth)
        {
            foreach (var button in Native(XPlatform.GetRenderer(element)?.View).Where(v => (v is Android.Widget.Button || v is Android.Widget.ImageButton) && v.Visibility == Android.Views.ViewStates.Visible))
            {
                string name = IdName(button.Id);
                string text = Icon((button as Android.Widget.TextView)?.Text);
                Add(sb, found, depth, new Item { Name = name, Text = text, Native = button }, "[" + name + "] native button" + (string.IsNullOrEmpty(text) ? "" : " " + Q(text)));
            }
        }

        /// <summary>The name of a view id in the app's Resource.Id class.</summary>
        static string IdName(int id) => DeviceContext.AppResourceName("Id", id) ?? ("id" + id);

        /// <summary>What a chooser offers (its target intent) and the file a share carries.</summary>
        static string Inner(Android.Content.Intent intent)
        {
            var target = intent?.GetParcelableExtra(Android.Content.Intent.ExtraIntent) as Android.Content.Intent;
            var stream = intent?.GetParcelableExtra(Android.Content.Intent.ExtraStream);
            return (stream != null ? " stream " + stream : "") + (target != null ? " -> " + target.Action + (target.Data != null ? " " + target.Data : "") + " " + target.Type + Inner(target) : "");
        }

        /// <summary>The native view and all views inside it.</summary>
        static System.Collections.Generic.IEnumerable<Android.Views.View> Native(Android.Views.View view)
        {
            if (view == null)
                yield break;
            yield return view;
            if (view is Android.Views.ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var child in Native(group.GetChildAt(i)))
                        yield return child;
        }
    }
}
