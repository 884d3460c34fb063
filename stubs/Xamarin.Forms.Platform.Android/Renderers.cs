// Stand-in for Xamarin.Forms.Platform.Android: the renderer base classes (VisualElementRenderer, ViewRenderer and the
// built-in renderers the app derives from), ElementChangedEventArgs, VisualElementTracker, FormsViewGroup, FormsEditText.
using System;
using System.ComponentModel;
using Android.Content;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Renderer bases on which SetElement swaps the watched element, builds a tracker once, and
    /// raises the typed then the untyped ElementChanged; native-control renderers create their
    /// plain Android view only on the first non-null element.
    /// </summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }
        public TElement OldElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement)
            : base(oldElement, newElement)
        {
        }
    }

    public class FormsViewGroup : global::Android.Views.ViewGroup
    {
        public FormsViewGroup(Context context)
            : base(context)
        {
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context)
            : base(context)
        {
        }
    }

    /// <summary>Follows an element's layout for its renderer.</summary>
    public class VisualElementTracker : IDisposable
    {
        /// <summary>
        /// Only keeps the renderer, which Dispose clears; the Xamarin.Forms tracker also follows
        /// the element's bounds and moves the native view.
        /// </summary>
        public VisualElementTracker(IVisualElementRenderer renderer)
        {
            Renderer = renderer;
        }

        public IVisualElementRenderer Renderer { get; private set; }

        public void Dispose() => Renderer = null;
    }

    /// <summary>
    /// Xamarin.Forms also has ElementPropertyChanged, GetDesiredSize, SetLabelFor and UpdateLayout
    /// here.
    /// </summary>
    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }
        VisualElementTracker Tracker { get; }
        AView View { get; }
        event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        void SetElement(VisualElement element);
    }

    /// <summary>
    /// Draws a Xamarin.Forms element with Android views. SetElement hands the renderer its element: it raises
    /// OnElementChanged and then forwards the element's property changes to OnElementPropertyChanged.
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use VisualElementRenderer(Context) instead.")]
        protected VisualElementRenderer()
            : this(null)
        {
        }

        protected VisualElementRenderer(Context context)
            : base(context)
        {
        }

        public TElement Element { get; private set; }
        public VisualElementTracker Tracker { get; private set; }
        public AView View => this;

        VisualElement IVisualElementRenderer.Element => Element;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;
        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        event EventHandler<VisualElementChangedEventArgs> elementChangedNonGeneric;

        event EventHandler<VisualElementChangedEventArgs> IVisualElementRenderer.ElementChanged
        {
            add => elementChangedNonGeneric += value;
            remove => elementChangedNonGeneric -= value;
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            if (!(element is TElement typed))
                throw new ArgumentException("element is not of type " + typeof(TElement), nameof(element));
            SetElement(typed);
        }

        /// <summary>
        /// Unlike Xamarin.Forms, no packager builds child renderers here and no effects are
        /// registered.
        /// </summary>
        public void SetElement(TElement element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));
            TElement oldElement = Element;
            Element = element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChangedHandler;
            element.PropertyChanged += OnElementPropertyChangedHandler;
            if (Tracker == null)
                Tracker = new VisualElementTracker(this);
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            elementChangedNonGeneric?.Invoke(this, new VisualElementChangedEventArgs(oldElement, element));
        }

        void OnElementPropertyChangedHandler(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) => ElementPropertyChanged?.Invoke(this, e);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Tracker?.Dispose();
                Tracker = null;
                if (Element != null)
                    Element.PropertyChanged -= OnElementPropertyChangedHandler;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>A renderer whose element is drawn by one native control (Control), added as its child.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer()
            : this(null)
        {
        }

        protected ViewRenderer(Context context)
            : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            if (control != null)
                AddView(control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                RemoveView(Control);
                Control.Dispose();
                Control = null;
            }
            base.Dispose(disposing);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use WebViewRenderer(Context) instead.")]
        public WebViewRenderer()
        {
        }

        public WebViewRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Only adds an empty WebView; the Xamarin.Forms renderer also loads the element's source
        /// and sets up its clients.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
        }
    }

    /// <summary>
    /// Draws nothing; the Xamarin.Forms BoxRenderer paints the box's colour.
    /// </summary>
    public class BoxRenderer : VisualElementRenderer<BoxView>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use BoxRenderer(Context) instead.")]
        public BoxRenderer()
        {
        }

        public BoxRenderer(Context context)
            : base(context)
        {
        }
    }

    public abstract class EntryRendererBase<TControl> : ViewRenderer<Entry, TControl> where TControl : AView
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRendererBase(Context) instead.")]
        protected EntryRendererBase()
        {
        }

        protected EntryRendererBase(Context context)
            : base(context)
        {
        }

        protected abstract TControl CreateNativeControl();

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
                SetNativeControl(CreateNativeControl());
        }
    }

    public class EntryRenderer : EntryRendererBase<FormsEditText>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead.")]
        public EntryRenderer()
        {
        }

        public EntryRenderer(Context context)
            : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use LabelRenderer(Context) instead.")]
        public LabelRenderer()
        {
        }

        public LabelRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Only adds an empty TextView; the Xamarin.Forms renderer also copies text, colour and
        /// font and updates them on change.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Widget.TextView(Context));
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ButtonRenderer(Context) instead.")]
        public ButtonRenderer()
        {
        }

        public ButtonRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Only adds a bare Button; the Xamarin.Forms renderer also sets its text and click
        /// handling.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Widget.Button(Context));
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use PickerRenderer(Context) instead.")]
        public PickerRenderer()
        {
        }

        public PickerRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Widget.EditText(Context));
        }
    }

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, global::Android.Widget.ProgressBar>
    {
        [Obsolete("This constructor is obsolete as of version 2.5. Please use ProgressBarRenderer(Context) instead.")]
        public ProgressBarRenderer()
        {
        }

        public ProgressBarRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Widget.ProgressBar(Context));
        }
    }
}
