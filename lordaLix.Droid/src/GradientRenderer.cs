/*
 * Android platform effect that Xamarin.Forms resolves under the group name lordaLix and the effect
 * id GradientEffect. It calls SetLayer when it is attached and again when the element's
 * HeightRequest changes. When the Background property changes and the element is a View, it calls
 * UpdateBackground.
 */
using System.ComponentModel;

using Android.Graphics;
using lordaLix.Droid;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("lordaLix")]
[assembly: ExportEffect(typeof(GradientRenderer), "GradientEffect")]
namespace lordaLix.Droid
{
    public class GradientRenderer : PlatformEffect
    {
        protected override void OnAttached()
        {
            SetLayer();
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            // A HeightRequest change re-runs SetLayer and returns early, so the base
            // property-change handler is skipped for that property only.
            if (args.PropertyName == nameof(View.HeightRequest))
            {
                SetLayer();
                return;
            }
            base.OnElementPropertyChanged(args);

            if (args.PropertyName == VisualElement.BackgroundProperty.PropertyName)
            {
                if (Element is View view)
                {
                    UpdateBackground();
                }
            }
        }

        void UpdateBackground()
        {
        }

        void SetLayer()
        {
            if (!(Element is View view))
                return;
        }
        public bool value;
    }
}
