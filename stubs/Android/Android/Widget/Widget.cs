// Stand-in for Mono.Android: Android.Widget (text views, buttons, layouts, pickers, progress bar, toasts) and Android.Text.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }

        public Orientation Orientation { get; set; }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context)
            : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int w, int h)
                : base(w, h)
            {
            }
        }
    }

    public class TextView : View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public virtual string Text { get; set; } = string.Empty;
        public virtual string Hint { get; set; }
        public virtual GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public virtual Typeface Typeface { get; set; }
        public virtual float TextSize { get; set; } = 14f;
        public Color TextColor { get; private set; }
        public Color HintTextColor { get; private set; }
        public IInputFilter[] Filters { get; private set; } = new IInputFilter[0];
        public bool SingleLine { get; private set; }
        public bool IncludeFontPadding { get; private set; } = true;
        public int MinHeight { get; private set; }
        public int MaxHeight { get; private set; } = int.MaxValue;
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>Sets the text, applying the length filters as Android does.</summary>
        public virtual void SetText(string text, BufferType type)
        {
            foreach (IInputFilter filter in Filters)
                if (filter is InputFilterLengthFilter length && text != null && text.Length > length.Max)
                    text = text.Substring(0, length.Max);
            Text = text ?? string.Empty;
        }

        /// <summary>Raises EditorAction as the soft keyboard's action key does; returns whether a handler took it.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            if (EditorAction == null)
                return false;
            var e = new EditorActionEventArgs(false, actionCode, null);
            EditorAction(this, e);
            return e.Handled;
        }

        public virtual void SetTextColor(Color color) => TextColor = color;
        public virtual void SetHintTextColor(Color color) => HintTextColor = color;
        public virtual void SetFilters(IInputFilter[] filters) => Filters = filters ?? new IInputFilter[0];
        public virtual void SetSingleLine(bool singleLine) => SingleLine = singleLine;
        public virtual void SetIncludeFontPadding(bool includepad) => IncludeFontPadding = includepad;
        public virtual void SetMinHeight(int minPixels) => MinHeight = minPixels;
        public virtual void SetMaxHeight(int maxPixels) => MaxHeight = maxPixels;
        public virtual void SetHeight(int pixels) { MinHeight = pixels; MaxHeight = pixels; }
        /// <summary>
        /// Does nothing: no drawables are set or drawn, unlike Android.
        /// </summary>
        public virtual void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }

        public enum BufferType
        {
            Editable = 2,
            Normal = 0,
            Spannable = 1,
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        /// <summary>An edit text comes with its theme's background (the underline drawable), which apps tint.</summary>
        public EditText(Context context)
            : base(context)
        {
            Background = new Android.Graphics.Drawables.GradientDrawable();
        }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public virtual void SetSelection(int start, int stop)
        {
            if (start < 0 || stop > (Text?.Length ?? 0))
                throw new Java.Lang.IndexOutOfBoundsException("setSelection(" + start + ", " + stop + ")");
            SelectionStart = start;
            SelectionEnd = stop;
        }

        public virtual void SetSelection(int index) => SetSelection(index, index);
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context)
            : base(context)
        {
        }

        public Bitmap ImageBitmap { get; private set; }
        public int ImageResource { get; private set; }

        public virtual void SetImageBitmap(Bitmap bm) => ImageBitmap = bm;
        public virtual void SetImageResource(int resId) => ImageResource = resId;

        /// <summary>Draws its bitmap stretched over the view (scale type fitXY).</summary>
        protected internal override void OnDraw(Canvas canvas)
        {
            // Always stretches the bitmap over the whole view, unlike Android's default fitCenter
            // scale type, which keeps the aspect ratio. An image set with SetImageResource is only
            // recorded and never drawn.
            if (ImageBitmap != null && !ImageBitmap.IsRecycled)
                canvas.DrawBitmap(ImageBitmap, null, new RectF(0, 0, Width, Height), null);
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context)
            : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context)
            : base(context)
        {
        }

        public virtual Drawable ProgressDrawable { get; set; } = new ColorDrawable(Color.Transparent);
        /// <summary>
        /// Stored as given, not clamped to 0..Max as Android does.
        /// </summary>
        public virtual int Progress { get; set; }
        public virtual int Max { get; set; } = 100;
    }

    public class NumberPicker : LinearLayout
    {
        public NumberPicker(Context context)
            : base(context)
        {
        }

        public virtual int MinValue { get; set; }
        public virtual int MaxValue { get; set; }
        /// <summary>
        /// Stored as given, not brought within MinValue..MaxValue as Android's picker does.
        /// </summary>
        public virtual int Value { get; set; }
        public virtual bool WrapSelectorWheel { get; set; }
        public string[] DisplayedValues { get; private set; }

        public virtual void SetDisplayedValues(string[] displayedValues) => DisplayedValues = displayedValues;
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context)
            : base(context)
        {
        }

        public DateTime DateTime { get; set; } = DateTime.Today;
        public virtual bool CalendarViewShown { get; set; } = true;
        public virtual long MinDate { get; set; }
        /// <summary>
        /// Recorded only: neither value limits DateTime, unlike Android's picker.
        /// </summary>
        public virtual long MaxDate { get; set; }
    }

    public class TimePicker : FrameLayout
    {
        int hour;
        int minute;

        public TimePicker(Context context)
            : base(context)
        {
        }

        public event EventHandler<TimeChangedEventArgs> TimeChanged;

        public virtual Java.Lang.Integer CurrentHour
        {
            get => new Java.Lang.Integer(hour);
            set { hour = (int)value; TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour, minute)); }
        }

        public virtual Java.Lang.Integer CurrentMinute
        {
            get => new Java.Lang.Integer(minute);
            set { minute = (int)value; TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour, minute)); }
        }

        public class TimeChangedEventArgs : EventArgs
        {
            public TimeChangedEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }

    public enum ToastLength
    {
        Long = 1,
        Short = 0,
    }

    /// <summary>A toast; shown toasts are reported through Shown (the host prints them).</summary>
    public class Toast : Java.Lang.Object
    {
        Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        public static event EventHandler Shown;

        public Context Context { get; }
        public string Text { get; }
        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, [Android.Runtime.GeneratedEnum] ToastLength duration) => new Toast(context, text, duration);

        public virtual void Show() => Shown?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public class Html : Java.Lang.Object
    {
        /// <summary>The text of an HTML fragment: tags dropped, line breaks kept, entities decoded.</summary>
        [System.Obsolete("deprecated")]
        public static ISpanned FromHtml(string source)
        {
            string text = System.Text.RegularExpressions.Regex.Replace(source ?? string.Empty, @"<\s*(br|/p|/div|/h[1-6]|/li)\b[^>]*>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, @"<(script|style)\b.*?</\1\s*>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", string.Empty);
            text = System.Text.RegularExpressions.Regex.Replace(text, @"[ \t\r\n]+", m => m.Value.Contains("\n") ? "\n" : " ");
            return new SpannedString(System.Net.WebUtility.HtmlDecode(text).Trim());
        }

        sealed class SpannedString : Java.Lang.Object, ISpanned
        {
            readonly string text;

            public SpannedString(string text)
            {
                this.text = text;
            }

            public override string ToString() => text;
        }
    }

    public interface IInputFilter
    {
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }
    }
}
