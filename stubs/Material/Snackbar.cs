// Stand-in for Xamarin.Google.Android.Material: Google.Android.Material.Snackbar (Snackbar, BaseTransientBottomBar).
using System;
using Android.Content;
using Android.Views;

namespace Google.Android.Material.Snackbar
{
    public abstract class BaseTransientBottomBar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthLong = 0;
        public const int LengthShort = -1;

        protected BaseTransientBottomBar(ViewGroup parent, View content)
        {
            Parent = parent;
            View = content;
        }

        public ViewGroup Parent { get; }
        public View View { get; }
        public int Duration { get; set; }
        public bool IsShown { get; private set; }

        /// <summary>Reports each shown bar (the host prints it).</summary>
        public static event EventHandler Shown;

        public virtual void Show()
        {
            // Unlike Material, the bar is shown at once rather than queued, and Duration never
            // hides it; it stays shown until Dismiss or PerformAction.
            IsShown = true;
            Shown?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss() => IsShown = false;
    }

    public class Snackbar : BaseTransientBottomBar
    {
        Snackbar(ViewGroup parent, SnackbarContentLayout content)
            : base(parent, content)
        {
        }

        public string Text => ((SnackbarContentLayout)View).Message;
        public string ActionText { get; private set; }
        public Action<View> Action { get; private set; }

        /// <summary>Makes a snackbar under the nearest parent of the view, as Material does (it needs one).</summary>
        public static Snackbar Make(View view, string text, int duration)
        {
            // Material walks up from the view to a CoordinatorLayout or the window's content
            // layout; this stub takes the view itself if it is a ViewGroup, or else only its
            // direct parent.
            ViewGroup parent = view as ViewGroup ?? view?.Parent;
            if (parent == null)
                throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            return new Snackbar(parent, new SnackbarContentLayout(parent.Context, text)) { Duration = duration };
        }

        public virtual Snackbar SetAction(string text, Action<View> clickHandler)
        {
            ActionText = text;
            Action = clickHandler;
            return this;
        }

        /// <summary>Taps the action: runs its handler and dismisses the bar.</summary>
        public void PerformAction()
        {
            Action?.Invoke(View);
            Dismiss();
        }

        sealed class SnackbarContentLayout : ViewGroup
        {
            public SnackbarContentLayout(Context context, string message)
                : base(context)
            {
                Message = message;
            }

            public string Message { get; }
        }
    }
}
