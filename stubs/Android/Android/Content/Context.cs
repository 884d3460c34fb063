// Stand-in for Mono.Android: Android.Content.Context and ContextWrapper.
namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == LocationService)
                return new Android.Locations.LocationManager();
            return null;
        }
    }

    public class ContextWrapper : Context
    {
    }
}
