// Stand-in for Mono.Android: Android.App dialogs and fragments (Dialog, AlertDialog, Fragment, DialogFragment, FragmentManager).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public string Title { get; private set; }
        public bool IsShowing { get; private set; }
        /// <summary>
        /// Null unless a subclass sets it, whereas an Android dialog always has a window.
        /// </summary>
        public Window Window { get; protected set; }
        public View ContentView { get; private set; }

        /// <summary>Where a shown or dismissed dialog is reported (the host prints it).</summary>
        public static event EventHandler Shown;
        public static event EventHandler Dismissed;

        public virtual void SetTitle(string title) => Title = title;

        /// <summary>
        /// Always true here; Android returns whether the feature is supported and throws once
        /// content is set.
        /// </summary>
        public virtual bool RequestWindowFeature(int featureId) => true;

        public virtual void SetContentView(View view) => ContentView = view;

        /// <summary>
        /// The flag is ignored; on Android it decides whether back or an outside tap cancels the
        /// dialog.
        /// </summary>
        public virtual void SetCancelable(bool flag)
        {
        }

        /// <summary>
        /// Only sets IsShowing and raises Shown; nothing is drawn, unlike Android, which shows the
        /// dialog's window.
        /// </summary>
        public virtual void Show()
        {
            IsShowing = true;
            Shown?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Dismissed?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        readonly Dictionary<DialogButtonType, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();

        protected internal AlertDialog(Context context)
            : base(context)
        {
        }

        public string Message { get; private set; }

        public void SetMessage(string message) => Message = message;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => buttons[DialogButtonType.Positive] = (text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => buttons[DialogButtonType.Negative] = (text, handler);
        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => buttons[DialogButtonType.Neutral] = (text, handler);

        /// <summary>The texts of the buttons, for the screen.</summary>
        public IEnumerable<KeyValuePair<DialogButtonType, string>> Buttons
        {
            get
            {
                foreach (var pair in buttons)
                    yield return new KeyValuePair<DialogButtonType, string>(pair.Key, pair.Value.Text);
            }
        }

        /// <summary>Presses a button: runs its handler and dismisses the dialog, as a tap does.</summary>
        public void Click(DialogButtonType which)
        {
            if (buttons.TryGetValue(which, out var button))
                button.Handler?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public virtual Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public virtual Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public virtual Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(text, handler); return this; }
            public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton2(text, handler); return this; }
            public virtual Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton3(text, handler); return this; }
            /// <summary>
            /// Returns the one dialog every call; Android's Builder builds a new AlertDialog on
            /// each Create.
            /// </summary>
            public virtual AlertDialog Create() => dialog;

            public virtual AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Neutral = -3,
        Positive = -1,
    }

    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
        public Activity Activity { get; internal set; }
        public string Tag { get; internal set; }
        public bool IsAdded => Activity != null;

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnDestroy()
        {
        }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        /// <summary>Adds the fragment with the transaction and commits it, as Android does; returns the commit id.</summary>
        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            transaction.Add(this, tag);
            return transaction.Commit();
        }

        internal void ShowDialog()
        {
            Dialog = OnCreateDialog(null);
            View view = OnCreateView(LayoutInflater.From(Activity), null, null);
            if (view != null)
                Dialog.SetContentView(view);
            Dialog.Show();
        }

        public virtual void Dismiss()
        {
            Dialog?.Dismiss();
            Activity?.FragmentManager.BeginTransaction().Remove(this).Commit();
        }
    }

    /// <summary>Keeps the fragments added to an activity, by tag.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> fragments = new List<Fragment>();
        int commits;

        internal FragmentManager(Activity activity)
        {
            Activity = activity;
        }

        internal Activity Activity { get; }

        public IList<Fragment> Fragments => fragments.AsReadOnly();

        public virtual FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public virtual Fragment FindFragmentByTag(string tag) => fragments.Find(f => f.Tag == tag);

        internal int Apply(List<(bool Add, Fragment Fragment, string Tag)> ops)
        {
            foreach (var op in ops)
            {
                if (op.Add)
                {
                    op.Fragment.Activity = Activity;
                    op.Fragment.Tag = op.Tag;
                    fragments.Add(op.Fragment);
                    // Passes Arguments as the saved state; Android passes the saved instance
                    // state, null for a fresh fragment.
                    op.Fragment.OnCreate(op.Fragment.Arguments);
                    (op.Fragment as DialogFragment)?.ShowDialog();
                }
                else if (fragments.Remove(op.Fragment))
                {
                    op.Fragment.OnDestroy();
                    op.Fragment.Activity = null;
                }
            }
            // A running count; Android returns the back stack entry id, or a negative number
            // without AddToBackStack.
            return ++commits;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<(bool Add, Fragment Fragment, string Tag)> ops = new List<(bool, Fragment, string)>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public virtual FragmentTransaction Add(Fragment fragment, string tag) { ops.Add((true, fragment, tag)); return this; }
        public virtual FragmentTransaction Remove(Fragment fragment) { ops.Add((false, fragment, null)); return this; }
        /// <summary>
        /// Ignored here; on Android back then pops the transaction.
        /// </summary>
        public virtual FragmentTransaction AddToBackStack(string name) => this;
        /// <summary>
        /// Runs the operations at once; Android schedules a commit to run later on the main thread.
        /// </summary>
        public virtual int Commit() => manager.Apply(ops);
    }
}
