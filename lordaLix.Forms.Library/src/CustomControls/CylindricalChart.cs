/*
 * Draws a vertical gauge: a grey outer frame of fixed height with a second frame laid over it,
 * whose height and colour follow a numeric text value. Setting CurrentCylinderValue calls
 * SetFrameHeightColor at once. That method turns the text into a fraction of MaxCylinderValue,
 * sizes the inner frame to that share of the outer frame's HeightRequest, and picks red, orange or
 * green by comparing the fraction with two thresholds. A property change raised under the name
 * "CurCylinderVal" runs the same recalculation.
 */
using System;
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    public class CylindricalChart : StackLayout
    {
        public Frame RangeFrame;
        public Frame OuterFrame;
        public Slider slider;

        /// <summary>
        /// Colour thresholds, as fractions of the maximum: up to 0.15 is red, above that up to 0.6
        /// is orange, and above that up to 1 is green.
        /// </summary>
        private double CriticalLevel = 0.15;
        private double AvgLevel = 0.6;
        /// <summary>
        /// Divisor that maps the value to a fraction, so a value of 100 fills the whole outer
        /// frame.
        /// </summary>
        private double MaxCylinderValue = 100.00;
        private string _CurrentCylinderValue = "";
        /// <summary>
        /// The value is parsed with Convert.ToInt32, so it must be integer text; text such as
        /// "12.5" or "abc" makes that call throw a FormatException from the setter.
        /// </summary>
        public string CurrentCylinderValue {
            get {
                return _CurrentCylinderValue;
            }
            set {
                _CurrentCylinderValue = value;
                SetFrameHeightColor();
            }
        }

        public CylindricalChart()
        {
            StackLayout stackLayout = new StackLayout();
            stackLayout.VerticalOptions = LayoutOptions.Center;
            stackLayout.HorizontalOptions = LayoutOptions.Center;
            stackLayout.Orientation = StackOrientation.Vertical;

            OuterFrame = new Frame
            {
                Padding = 0,
                HeightRequest = 100,
                WidthRequest = 50,
                BackgroundColor = Color.FromHex("#E1E1E1"),
                OutlineColor = Color.FromHex("#E1E1E1"),
                HasShadow = false,
            };

            RangeFrame = new Frame
            {
                Padding = 0,
                WidthRequest = 50,
                BackgroundColor = Color.Green,
                VerticalOptions = LayoutOptions.Fill,
                HasShadow = false,
            };

            AbsoluteLayout layLeg = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            AbsoluteLayout.SetLayoutFlags(OuterFrame, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(OuterFrame, new Rectangle(100, 200, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(RangeFrame, AbsoluteLayoutFlags.PositionProportional);
            // With PositionProportional, (1,1) aligns the inner frame's bottom-right corner with
            // the layout's bottom-right, so a shorter fill sits at the bottom and grows upward.
            AbsoluteLayout.SetLayoutBounds(RangeFrame, new Rectangle(1,1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            layLeg.Children.Add(OuterFrame);
            layLeg.Children.Add(RangeFrame);

            StackLayout sl = new StackLayout() { Orientation = StackOrientation.Horizontal };
            sl.Children.Add(layLeg);

            stackLayout.Children.Add(sl);

            Children.Add(stackLayout);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            try
            {
                if (propertyName == "CurCylinderVal")
                {
                    SetFrameHeightColor();
                }
            }catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SetFrameHeightColor()
        {
            // Convert.ToInt32 returns an int, but MaxCylinderValue is a double, so the division
            // keeps its fraction: "30" gives 100 * (30 / 100.0) = 30 units of height.
            RangeFrame.HeightRequest = OuterFrame.HeightRequest * (Convert.ToInt32(CurrentCylinderValue) / MaxCylinderValue);
            double progress = Convert.ToInt32(CurrentCylinderValue) / MaxCylinderValue;

            // Example: "30" gives a progress of 0.3, which is above 0.15 and at most 0.6, so the
            // fill turns orange. Zero or negative values fall into this red branch.
            if (progress <= CriticalLevel)
            {
                RangeFrame.BackgroundColor = Color.Red;
            }
            else if (progress > CriticalLevel && progress <= AvgLevel)
            {
                RangeFrame.BackgroundColor = Color.FromHex("FF9900");
            }
            else if (progress > AvgLevel && progress <= 1)
            {
                RangeFrame.BackgroundColor = Color.Green;
            }
            
        }
    }
}
