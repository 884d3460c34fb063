// Stand-in for Mono.Android: Android.App.Application (the application context).
namespace Android.App
{
    public class Application : Android.Content.ContextWrapper
    {
        static Application context;

        public static Android.Content.Context Context => context ??= new Application();
    }
}
