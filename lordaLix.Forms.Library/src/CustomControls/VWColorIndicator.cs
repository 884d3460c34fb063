/*
 * Draws a small colour swatch as a 20x20 Frame with padding 5 around an inner Frame, which leaves
 * roughly a 10x10 inner square. BorderColor drives OutlineColor, OuterColor drives the outer
 * background, and InnerColor drives the inner frame's background. Each setter stores the bindable
 * value and also copies it onto the visual property. Setting IsClickable to true attaches one
 * TapGestureRecognizer to both frames, and taps then raise IndicatorTapped with the indicator as
 * sender.
 */
using System;

using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    public class VWColorIndicator : Frame
    {
        public bool IndicatorState { get; set; }
        /// <summary>
        /// Created in the constructor; the InnerColor setter and OnPropertyChanged both dereference
        /// it, so it must exist before InnerColor is set.
        /// </summary>
        public Frame innerButton;

        public static readonly BindableProperty BorderColorProperty =
BindableProperty.Create("BorderColor", typeof(Color), typeof(VWColorIndicator), Color.Black);

        public static readonly BindableProperty OuterColorProperty =
            BindableProperty.Create("OuterColor", typeof(Color), typeof(VWColorIndicator), Color.White);

        public static readonly BindableProperty InnerColorProperty =
            BindableProperty.Create("InnerColor", typeof(Color), typeof(VWColorIndicator), Color.White);

        public static readonly BindableProperty IsClickableProperty =
           BindableProperty.Create("IsClickable", typeof(bool), typeof(VWColorIndicator), false);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); OutlineColor = value; }
        }

        public Color OuterColor
        {
            get { return (Color)GetValue(OuterColorProperty); }
            set { SetValue(OuterColorProperty, value); BackgroundColor = value; }
        }

        public Color InnerColor
        {
            get { return (Color)GetValue(InnerColorProperty); }
            set { SetValue(InnerColorProperty, value); innerButton.BackgroundColor = value; }
        }

        public event EventHandler IndicatorTapped;

        TapGestureRecognizer _tap;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // This covers changes that bypass the CLR setter, such as bindings, so the inner frame
            // still picks up the new colour.
            if (propertyName == InnerColorProperty.PropertyName)
            {
                innerButton.BackgroundColor = InnerColor;
            }

            if(propertyName == IsClickableProperty.PropertyName)
            {
                // The old recognizer is removed from both frames before any new one is added.
                // Toggling therefore never stacks handlers, and setting false leaves the indicator
                // untappable.
                if (_tap != null)
                {
                    _tap.Tapped -= ColorIndicator_Tapped;
                    this.GestureRecognizers.Remove(_tap);
                    innerButton.GestureRecognizers.Remove(_tap);
                    _tap = null;
                }

                if (IsClickable)
                {
                    // A single recognizer instance is shared by the outer and inner frames, and
                    // _tap keeps it so the next change can detach it.
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += ColorIndicator_Tapped;

                    this.GestureRecognizers.Add(tap);
                    innerButton.GestureRecognizers.Add(tap);
                    _tap = tap;
                }
            }
        }
       
        string _ColorName;
        /// <summary>
        /// A plain field-backed property, not bindable, so changing it notifies nothing.
        /// </summary>
        public string ColorName { get { return _ColorName; } set { _ColorName = value; } }

        public bool IsClickable { get { return (bool)GetValue(IsClickableProperty); }
            set { SetValue(IsClickableProperty, value); }
        }

        public VWColorIndicator()
        {
            try
            {
                IndicatorState = false;
                this.Padding = 5;
                 innerButton = new Frame();
                innerButton.Padding = 0;
                this.HasShadow = false;
                innerButton.HasShadow = false;
                // 20x20 minus padding 5 on each side leaves the inner frame about 10x10.
                this.HeightRequest = 20;
                this.WidthRequest = 20;
                this.Content = innerButton;
                BorderColor = Color.Black;
                OuterColor = Color.White;
                // This comes after innerButton is assigned because the setter writes the inner
                // frame's background.
                InnerColor = Color.White;
                
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Re-raises the tap with the indicator itself as sender rather than the recognizer.
        /// </summary>
        void ColorIndicator_Tapped(object sender, EventArgs e)
        {
            if (IndicatorTapped != null)
            {
                IndicatorTapped(this, e);
            }
        }
    }
}
