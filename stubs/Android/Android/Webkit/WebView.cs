// Stand-in for Mono.Android: Android.Webkit.WebView.
namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
    }
}
