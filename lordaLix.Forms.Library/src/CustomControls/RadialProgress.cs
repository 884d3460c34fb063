/*
 * Lays out a progress readout as an AbsoluteLayout holding two white labels. A large bold label is
 * bound to ProgressValue, and a small fixed "Min" caption sits below it. ProgressValue,
 * ScaleValue, RadialViewStyle and IsScale are all string bindable properties. setRadialGridSize
 * passes a width and height pair on to whoever handles RadialSize.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    public class RadialProgress : AbsoluteLayout
    {
       
        #region "---- Radial Progress Implemenation------"

        /// <summary>
        /// The default is "0", so the tracker label shows "0" until a value is assigned.
        /// </summary>
        public static readonly BindableProperty ProgressValueProperty =
        BindableProperty.Create("ProgressValue", typeof(string), typeof(RadialProgress), "0");

        public string ProgressValue
        {
            get { return (string)this.GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        public static readonly BindableProperty ScaleValueProperty =
        BindableProperty.Create("ScaleValue", typeof(string), typeof(RadialProgress), null);

        public string ScaleValue
        {
            get { return (string)this.GetValue(ScaleValueProperty); }
            set { SetValue(ScaleValueProperty, value); }
        }

        public static readonly BindableProperty RadialViewStyleProperty =
       BindableProperty.Create("RadialViewStyle", typeof(string), typeof(RadialProgress), null);

        public string RadialViewStyle
        {
            get { return (string)this.GetValue(RadialViewStyleProperty); }
            set { SetValue(RadialViewStyleProperty, value); }
        }

        public static readonly BindableProperty IsScaleProperty =
       BindableProperty.Create("IsScale", typeof(string), typeof(RadialProgress), null);

        public string IsScale
        {
            get { return (string)this.GetValue(IsScaleProperty); }
            set { SetValue(IsScaleProperty, value); }
        }
       

        /// <summary>
        /// Both sizes travel as strings, width first and height second.
        /// </summary>
        public delegate void RadialProgressEvent(string progressWidth, string progressHeight);
        public event RadialProgressEvent RadialSize;

        public RadialProgress()
        {
            Label radialTracker = new Label { FontSize = 20, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
            // All four values are proportional (flags All). X 0.52 sits just right of centre and y
            // 0.2 leans toward the top, at 60% width and 30% height; in a 200x200 layout the label
            // is 120x60.
            AbsoluteLayout.SetLayoutBounds(radialTracker, new Rectangle(0.52, 0.2, .6, .3));
            AbsoluteLayout.SetLayoutFlags(radialTracker, AbsoluteLayoutFlags.All);
            // The binding source is this control, so the label follows ProgressValue whatever the
            // BindingContext is.
            radialTracker.SetBinding(Label.TextProperty, new Binding(nameof(ProgressValue), source: this));
            Label minHealth = new Label { Text = "Min", BackgroundColor = Color.Transparent, VerticalTextAlignment = TextAlignment.End, FontSize = 12, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            // The caption uses the same horizontal anchor but lies lower at y 0.65 and is 80%
            // wide. Its text is bottom-aligned, so it hugs the lower edge of its box.
            AbsoluteLayout.SetLayoutBounds(minHealth, new Rectangle(0.52, 0.65, 0.8, 0.3));
            AbsoluteLayout.SetLayoutFlags(minHealth, AbsoluteLayoutFlags.All);
            Children.Add(radialTracker);
            Children.Add(minHealth);
        }

        /// <summary>
        /// Raises RadialSize only when a handler is attached; with none, the call does nothing.
        /// </summary>
        public void setRadialGridSize(string width, string height)
        {
              if (RadialSize != null)
            {
                RadialSize(width, height);
            }
        }

        #endregion
    }
}
