// Stand-in for Xamarin.AndroidX.AppCompat and Xamarin.AndroidX.Fragment: AppCompatActivity, its ActionBar, FragmentActivity.
namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.AppCompat.App
{
    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract bool IsShowing { get; }
        public abstract void Hide();
        public abstract void Show();
    }

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        ActionBar supportActionBar;

        /// <summary>
        /// Never null here and only flips a flag; AppCompat returns null under a no-action-bar
        /// theme.
        /// </summary>
        public virtual ActionBar SupportActionBar => supportActionBar ??= new WindowActionBar();

        sealed class WindowActionBar : ActionBar
        {
            bool showing = true;

            public override bool IsShowing => showing;
            public override void Hide() => showing = false;
            public override void Show() => showing = true;
        }
    }
}
