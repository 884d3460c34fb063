// Stand-in for Mono.Android: Android.Views.View, ViewGroup and their event arguments (a tree of views with ids).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum ViewStates
    {
        Gone = 8,
        Invisible = 4,
        Visible = 0,
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        protected View()
        {
        }

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, Android.Util.IAttributeSet attrs)
            : this(context)
        {
        }

        public Context Context { get; private set; }
        public virtual int Id { get; set; } = NoId;
        public object Tag { get; set; }
        public ViewGroup Parent { get; internal set; }
        public virtual ViewStates Visibility { get; set; } = ViewStates.Visible;
        public virtual bool Enabled { get; set; } = true;
        public virtual Drawable Background { get; set; }
        public Color BackgroundColor { get; private set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public float Alpha { get; set; } = 1f;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool DrawingCacheEnabled { get; set; }
        /// <summary>The view drawn (Draw) into a bitmap of its size, while the drawing cache is enabled.</summary>
        public virtual Bitmap DrawingCache
        {
            get
            {
                if (!DrawingCacheEnabled)
                    return null;
                // A fresh bitmap is drawn on every read, and a view of zero size still yields a 1
                // by 1 bitmap. Android keeps the built cache and gives null for a view with no
                // size.
                Bitmap bitmap = Bitmap.CreateBitmap(Math.Max(1, Width), Math.Max(1, Height), Bitmap.Config.Argb8888);
                Draw(new Canvas(bitmap));
                return bitmap;
            }
        }
        public virtual SystemUiFlags SystemUiVisibility { get; set; }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>
        /// Asking for NoId returns a view whose Id was never set, unlike Android, which returns
        /// null for NO_ID.
        /// </summary>
        public virtual View FindViewById(int id) => id == Id ? this : null;

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public virtual bool PerformClick()
        {
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool CallOnClick() => PerformClick();

        /// <summary>Delivers a touch: first to the Touch handlers, then to OnTouchEvent, as Android does.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Enabled is not checked, unlike Android, which passes a touch to the Touch handlers
            // only while the view is enabled.
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// Always false, so a touch never raises Click here, unlike Android, where a clickable view
        /// consumes the touch and clicks on release.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual bool DispatchKeyEvent(KeyEvent e) => false;

        public virtual void CancelLongPress()
        {
        }

        /// <summary>
        /// Nothing is redrawn and no OnDraw follows, unlike Android, which schedules a new draw.
        /// </summary>
        public virtual void Invalidate()
        {
        }

        public void PostInvalidate() => Invalidate();

        public virtual void RequestLayout()
        {
        }

        /// <summary>
        /// Takes the size from each spec whatever its mode, with no OnMeasure step, so an AtMost
        /// spec still gives the full size.
        /// </summary>
        public virtual void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasuredWidth = MeasureSpec.GetSize(widthMeasureSpec);
            MeasuredHeight = MeasureSpec.GetSize(heightMeasureSpec);
        }

        public virtual void Layout(int l, int t, int r, int b)
        {
            int oldw = Width, oldh = Height;
            Width = r - l;
            Height = b - t;
            if (oldw != Width || oldh != Height)
                OnSizeChanged(Width, Height, oldw, oldh);
            // changed is always true here, unlike Android, which passes whether the frame moved or
            // resized.
            OnLayout(true, l, t, r, b);
        }

        protected internal virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected internal virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        /// <summary>Draws the background colour, then the view's own content (OnDraw).</summary>
        public virtual void Draw(Canvas canvas)
        {
            // Only a colour set by SetBackgroundColor is painted. A drawable assigned to
            // Background or by SetBackgroundDrawable is not drawn, unlike Android.
            if (BackgroundColor.A != 0)
                canvas.DrawColor(BackgroundColor);
            OnDraw(canvas);
        }

        protected internal virtual void OnDraw(Canvas canvas)
        {
        }

        public virtual void OnWindowSystemUiVisibilityChanged([Android.Runtime.GeneratedEnum] SystemUiFlags visible)
        {
        }

        public virtual void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            Background = new ColorDrawable(color);
        }

        [Obsolete("deprecated")]
        public virtual void SetBackgroundDrawable(Drawable background) => Background = background;

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public static class MeasureSpec
        {
            public const int Exactly = 1073741824;
            public const int AtMost = -2147483648;
            public const int Unspecified = 0;

            public static int MakeMeasureSpec(int size, [Android.Runtime.GeneratedEnum] MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class DragEventArgs : EventArgs
        {
            public DragEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public enum MeasureSpecMode
    {
        AtMost = -2147483648,
        Exactly = 1073741824,
        Unspecified = 0,
    }

    public enum DescendantFocusability
    {
        AfterDescendants = 262144,
        BeforeDescendants = 131072,
        BlockDescendants = 393216,
    }

    /// <summary>A view holding child views; FindViewById searches the children.</summary>
    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup()
        {
        }

        protected ViewGroup(Context context)
            : base(context)
        {
        }

        protected ViewGroup(Context context, Android.Util.IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            // An index past the end appends here, unlike Android, which throws
            // IndexOutOfBoundsException.
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
            if (Width > 0 && Height > 0)
                child.Layout(0, 0, Width, Height);
        }

        /// <summary>There is no measuring here: each child is laid out over the group's whole area.</summary>
        protected internal override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            foreach (View child in children.ToArray())
                child.Layout(0, 0, right - left, bottom - top);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
        }

        public virtual void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (View child in children)
                child.Parent = null;
            children.Clear();
        }

        public override View FindViewById(int id)
        {
            View self = base.FindViewById(id);
            if (self != null)
                return self;
            foreach (View child in children)
            {
                View found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            // Children are drawn whatever their Visibility, unlike Android, which skips children
            // that are Gone or Invisible.
            foreach (View child in children)
                child.Draw(canvas);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
