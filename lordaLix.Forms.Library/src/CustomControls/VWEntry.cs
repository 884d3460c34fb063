/*
 * Entry control that adds bindable styling (font, alignments, border, placeholder color, max
 * length), keyboard state, previous/next strings, prediction data and search strings to the base
 * entry. It also exposes navigation, prediction and swipe callbacks, which outside code invokes
 * through the On... methods. Two values are kept in step with others: ShowPrediction follows
 * IsMandatory, and IsKeyboardVisible follows focus. Both are handled in OnPropertyChanged, so
 * changes made by bindings, which call SetValue directly and skip the CLR setters, are caught as
 * well. The constructor sets a default height, background, text color, font size and bottom
 * vertical alignment.
 */
using lordaLix.RT.Library;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{ 
    /// <summary>
    /// Custon control for entry with special functions
    /// </summary>
    public class VWEntry : Entry, INavigationControl, IPredictionControl
    {
        public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(VWEntry), default(Font), BindingMode.OneWay);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(VWEntry), TextAlignment.Start, BindingMode.OneWay);
        /// <summary>
        /// Registered under the name VerticalTextAlignmentProperty, so change notifications and
        /// name-based bindings use that string rather than VerticalTextAlignment.
        /// </summary>
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignmentProperty", typeof(TextAlignment), typeof(VWEntry), TextAlignment.End, BindingMode.OneWay);
        public static readonly BindableProperty IsBorderVisibleProperty = BindableProperty.Create("IsBorderVisible", typeof(bool), typeof(VWEntry), false, BindingMode.OneWay);
        public static readonly BindableProperty PlaceholderTextColorProperty = BindableProperty.Create("PlaceholderTextColor", typeof(Color), typeof(VWEntry), Color.Default, BindingMode.OneWay);
        /// <summary>
        /// The default of int.MaxValue means there is no length limit unless one is set; this class
        /// stores the value but never shortens Text itself.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create("MaxLength", typeof(int), typeof(VWEntry), int.MaxValue, BindingMode.OneWay);
        /// <summary>
        /// The field is called IsKeyboardProperty, but its registered name is IsKeyboardVisible,
        /// matching the CLR property below, so notifications report IsKeyboardVisible.
        /// </summary>
        public static readonly BindableProperty IsKeyboardProperty = BindableProperty.Create("IsKeyboardVisible", typeof(bool), typeof(VWEntry), true, BindingMode.OneWay);
        public static readonly BindableProperty IsMandatoryProperty = BindableProperty.Create("IsMandatory", typeof(bool), typeof(VWEntry), false, BindingMode.OneWay);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(VWEntry), Color.FromHex("a5a5a5"), BindingMode.OneWay);
        public static readonly BindableProperty NextProperty = BindableProperty.Create("Next", typeof(string), typeof(VWEntry), null, BindingMode.OneWay);
        public static readonly BindableProperty PreviousProperty = BindableProperty.Create("Previous", typeof(string), typeof(VWEntry), null, BindingMode.OneWay);
        public static readonly BindableProperty ShowPredictionProperty = BindableProperty.Create("ShowPrediction", typeof(bool), typeof(VWEntry), false, BindingMode.OneWay);
        /// <summary>
        /// Defaults to null, so code that reads PredictiveList must handle the case where no list
        /// has been set.
        /// </summary>
        public static readonly BindableProperty PredictiveListProperty = BindableProperty.Create("PredictiveList", typeof(List<string>), typeof(VWEntry), null, BindingMode.OneWay);
        public static readonly BindableProperty ControlNameProperty = BindableProperty.Create("ControlName", typeof(string), typeof(VWEntry), null, BindingMode.OneWay);
        public static readonly BindableProperty SearchNameProperty = BindableProperty.Create("SearchName", typeof(string), typeof(VWEntry), null, BindingMode.OneWay);
        public static readonly BindableProperty SearchItemProperty = BindableProperty.Create("SearchItem", typeof(string), typeof(VWEntry), null, BindingMode.OneWay);
        public static readonly BindableProperty SearchDescriptionProperty = BindableProperty.Create("SearchDescription", typeof(string), typeof(VWEntry), null, BindingMode.OneWay);
        public static readonly BindableProperty PageObjectProperty = BindableProperty.Create("PageObject", typeof(IPageBase), typeof(VWEntry), null, BindingMode.OneWay);

        public bool IsKeyboardVisible
        {
            get { return (bool)GetValue(IsKeyboardProperty); }
            set { SetValue(IsKeyboardProperty, value); }
        }

        public bool IsMandatory
        {
            get { return (bool)GetValue(IsMandatoryProperty); }
            // Setting IsMandatory through this setter also sets ShowPrediction to the same value;
            // for example, IsMandatory = true gives ShowPrediction = true. OnPropertyChanged
            // repeats the same copy for changes that bypass this setter.
            set { SetValue(IsMandatoryProperty, value); ShowPrediction = value; }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public string Next
        {
            get { return (string)GetValue(NextProperty); }
            set { SetValue(NextProperty, value); }
        }

        public string Previous
        {
            get { return (string)GetValue(PreviousProperty); }
            set { SetValue(PreviousProperty, value); }
        }

        public event NavigationControlEventHandler NavigationEvent;

        /// <summary>
        /// Passes the caller's sender and args through unchanged, and does nothing when no handler
        /// is attached.
        /// </summary>
        public void OnNavigationButtonTapped(object sender, NavigationControlEventArgs args)
        {
            if (NavigationEvent != null)
            {
                NavigationEvent(sender, args);
            }
        }

        /// <summary>
        /// Takes IsMandatory's value whenever IsMandatory changes, but can be set on its own
        /// afterwards; the last write wins.
        /// </summary>
        public bool ShowPrediction
        {
            get { return (bool)GetValue(ShowPredictionProperty); }
            set { SetValue(ShowPredictionProperty, value); }
        }


        public List<string> PredictiveList
        {
            get { return (List<string>)GetValue(PredictiveListProperty); }
            set { SetValue(PredictiveListProperty, value); }
        }

        public delegate void EnterEventHandler(object sender, EventArgs e);
        public event PredictEventHandler PredictedItemTapped;

        /// <summary>
        /// Same pattern as navigation: forwards sender and args unchanged and does nothing when
        /// there is no subscriber.
        /// </summary>
        public void OnPredictedItemTapped(object sender, PredictEventArgs args)
        {
            if (PredictedItemTapped != null)
            {
                PredictedItemTapped(sender, args);
            }
        }

        /// <summary>
        /// Has no bindable property of its own: reading or writing it reads or replaces the entry's
        /// Text directly.
        /// </summary>
        public string PredictedValue
        {
            get { return Text; }
            set { Text = value; }
        }

        public string ControlName
        {
            get { return (string)GetValue(ControlNameProperty); }
            set { SetValue(ControlNameProperty, value); }
        }

        public string SearchName
        {
            get { return (string)GetValue(SearchNameProperty); }
            set { SetValue(SearchNameProperty, value); }
        }

        public string SearchItem
        {
            get { return (string)GetValue(SearchItemProperty); }
            set { SetValue(SearchItemProperty, value); }
        }

        public string SearchDescription
        {
            get { return (string)GetValue(SearchDescriptionProperty); }
            set { SetValue(SearchDescriptionProperty, value); }
        }

        public IPageBase PageObject
        {
            get { return (IPageBase)GetValue(PageObjectProperty); }
            set { SetValue(PageObjectProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public Font Font
        {
            get { return (Font)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        public TextAlignment HorizontalTextAlignment
        {
            get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }

        public TextAlignment VerticalTextAlignment
        {
            get { return (TextAlignment)GetValue(VerticalTextAlignmentProperty); }
            set { SetValue(VerticalTextAlignmentProperty, value); }
        }

        public bool IsBorderVisible
        {
            get { return (bool)GetValue(IsBorderVisibleProperty); }
            set { SetValue(IsBorderVisibleProperty, value); }
        }

        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }

        /// <summary>
        /// These are public delegate fields rather than events, so outside code can assign or clear
        /// them outright as well as add handlers.
        /// </summary>
        public EventHandler LeftSwipe;
        public EventHandler RightSwipe;

        /// <summary>
        /// Copies the delegate to a local before the null check, then invokes it with this control
        /// as the sender, ignoring the sender argument; OnRightSwipe works the same way.
        /// </summary>
        public void OnLeftSwipe(object sender, EventArgs e)
        {
            var handler = LeftSwipe;
            if (handler != null) handler(this, e);
        }

        public void OnRightSwipe(object sender, EventArgs e)
        {
            var handler = RightSwipe;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Defaults applied on every construction: height 45, white background, black text, font
        /// size 20 and bottom vertical alignment. XAML or the caller can override any of them
        /// afterwards.
        /// </summary>
        public VWEntry()
        {
            HeightRequest = 45;
            BackgroundColor = Color.White;
            TextColor = Color.Black;
            FontSize = 20;
            VerticalTextAlignment = TextAlignment.End;
        }

        /// <summary>
        /// The base call runs first, so PropertyChanged for the original property is raised before
        /// the notification for the derived property.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsMandatoryProperty.PropertyName)
            {
                // Copies IsMandatory into ShowPrediction, covering bindings and SetValue calls
                // that never reach the IsMandatory setter.
                SetValue(ShowPredictionProperty, IsMandatory);
            }
            if(propertyName == IsFocusedProperty.PropertyName)
            {
                // Keyboard visibility tracks focus: gaining focus sets IsKeyboardVisible to true
                // and losing it sets false, overwriting any value set earlier.
                SetValue(IsKeyboardProperty, IsFocused);
            }
        }
    }
}
