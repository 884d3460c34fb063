// Stand-in for Mono.Android: Android.Views windows, inflater, input events and their enums (+ Android.Views.InputMethods).
using System;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Context @base, int themeResId)
            : base(@base)
        {
        }

        public virtual void SetTheme(int resid)
        {
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024,
        KeepScreenOn = 128,
        Secure = 8192,
        TranslucentStatus = 67108864,
        DrawsSystemBarBackgrounds = -2147483648,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustPan = 32,
        AdjustResize = 16,
        AdjustUnspecified = 0,
        StateAlwaysHidden = 3,
        StateHidden = 2,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Fullscreen = 4,
        HideNavigation = 2,
        ImmersiveSticky = 4096,
        LayoutStable = 256,
        Visible = 0,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    [Flags]
    public enum GravityFlags
    {
        Bottom = 80,
        Center = 17,
        CenterHorizontal = 1,
        CenterVertical = 16,
        End = 8388613,
        Left = 3,
        NoGravity = 0,
        RelativeHorizontalGravityMask = 8388615,
        Right = 5,
        Start = 8388611,
        Top = 48,
        VerticalGravityMask = 112,
    }

    /// <summary>An activity's window: its flags, soft-input mode, status-bar colour and the decor view that holds its content.</summary>
    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            Context = context;
            DecorView = new DecorViewGroup(context);
        }

        public Context Context { get; }
        public View DecorView { get; }
        public WindowManagerFlags Flags { get; private set; }
        public SoftInput SoftInputMode { get; private set; }
        public Color StatusBarColor { get; private set; }

        public virtual void SetFlags([Android.Runtime.GeneratedEnum] WindowManagerFlags flags, [Android.Runtime.GeneratedEnum] WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public virtual void AddFlags([Android.Runtime.GeneratedEnum] WindowManagerFlags flags) => Flags |= flags;
        public virtual void ClearFlags([Android.Runtime.GeneratedEnum] WindowManagerFlags flags) => Flags &= ~flags;
        public virtual void SetSoftInputMode([Android.Runtime.GeneratedEnum] SoftInput mode) => SoftInputMode = mode;
        public virtual void SetStatusBarColor(Color color) => StatusBarColor = color;
        /// <summary>
        /// Always true and accepted at any time, unlike Android, which throws
        /// AndroidRuntimeException once content has been added.
        /// </summary>
        public virtual bool RequestFeature([Android.Runtime.GeneratedEnum] WindowFeatures featureId) => true;

        sealed class DecorViewGroup : ViewGroup
        {
            public DecorViewGroup(Context context)
                : base(context)
            {
                // The content frame (android.R.id.content) that an activity's content and its snackbars go into.
                AddView(new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content });
                // The window fills the screen, on the theme's white window background.
                SetBackgroundColor(Color.White);
                // The decor view is laid out as soon as the window exists. It uses the context's
                // screen size or, without resources, the 1080 by 1920 of a new DisplayMetrics
                // here; on Android layout happens only once the window is attached.
                Android.Util.DisplayMetrics screen = context?.Resources?.DisplayMetrics ?? new Android.Util.DisplayMetrics();
                Layout(0, 0, screen.WidthPixels, screen.HeightPixels);
            }
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>The window service: its display is the screen the given metrics describe.</summary>
    public class WindowManager : Java.Lang.Object, IWindowManager
    {
        public WindowManager(Android.Util.DisplayMetrics metrics)
        {
            DefaultDisplay = new Display(metrics);
        }

        public Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        readonly Android.Util.DisplayMetrics metrics;

        public Display(Android.Util.DisplayMetrics metrics)
        {
            this.metrics = metrics;
        }

        public virtual void GetMetrics(Android.Util.DisplayMetrics outMetrics) => outMetrics.SetTo(metrics);
    }

    /// <summary>
    /// Builds views from layout resources. From(context) asks the context for its inflater (the host's context hands out
    /// one that reads the app's layout files); without one a layout id cannot be found.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";

        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// A null context or a missing inflater service gives a plain inflater whose Inflate always
        /// throws. Android instead fails here with an AssertionError.
        /// </summary>
        public static LayoutInflater From(Context context) => context?.GetSystemService(LayoutInflaterService) as LayoutInflater ?? new LayoutInflater(context);

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot) => throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));

        /// <summary>
        /// Unless a subclass overrides it, the clone is a plain inflater that cannot find any
        /// layout; on Android this method is abstract and each inflater clones itself.
        /// </summary>
        public virtual LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext);
    }

    public enum Keycode
    {
        Back = 4,
        Enter = 66,
        Menu = 82,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent([Android.Runtime.GeneratedEnum] KeyEventActions action, [Android.Runtime.GeneratedEnum] Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum MotionEventActions
    {
        Cancel = 3,
        Down = 0,
        Move = 2,
        Outside = 4,
        Up = 1,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float x;
        readonly float y;

        MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// downTime, eventTime and metaState are dropped, unlike Android, which keeps them on the
        /// event.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, [Android.Runtime.GeneratedEnum] MotionEventActions action, float x, float y, int metaState)
            => new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;
        public float RawX => x;
        public float RawY => y;
        public float GetX() => x;
        public float GetY() => y;
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Done = 6,
        Go = 2,
        Next = 5,
        None = 1,
        Search = 3,
        Send = 4,
    }
}
