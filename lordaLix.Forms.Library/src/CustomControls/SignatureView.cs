using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    /// <summary>
    /// Signature pad drawn by the platform. Each change of bImg asks it to load the captured image
    /// (NativeAccess.LoadImage flips it).
    /// </summary>
    public class SignatureView : View
    {
        public static readonly BindableProperty bImgProperty = BindableProperty.Create("bImg", typeof(bool), typeof(SignatureView), false, BindingMode.OneWay);
        public bool bImg
        {
            get { return (bool)GetValue(bImgProperty); }
            set { SetValue(bImgProperty, value); }
        }
    }
}
