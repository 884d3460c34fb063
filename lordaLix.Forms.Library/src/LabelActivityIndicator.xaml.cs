/*
 * Code-behind for a ContentView that exposes a loading flag and a caption as bindable properties.
 * When Label changes, the lblInfo label shows the text, and it is hidden when the text is null or
 * empty. IsLoading is only stored here; nothing in this code-behind reacts to it.
 */
using System;
using Xamarin.Forms;
using lordaLix.RT;

namespace lordaLix.Forms.Library
{
    public partial class LabelActivityIndicator : ContentView
    {
        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Both properties bind two-way by default; IsLoading starts false and Label starts as an
        /// empty string.
        /// </summary>
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create("IsLoadingProperty", typeof(bool), typeof(ActivityIndicatorTransparentView), false, BindingMode.TwoWay);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create("LabelProperty", typeof(string), typeof(ActivityIndicatorTransparentView), string.Empty, BindingMode.TwoWay);

        public LabelActivityIndicator()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            try
            {

                // The registered name is "LabelProperty", not "Label", so the check compares
                // against that name. Setting Label to "Saving" shows "Saving" and makes lblInfo
                // visible; setting it to an empty string hides lblInfo.
                if (propertyName == LabelProperty.PropertyName)
                {
                    lblInfo.Text = !string.IsNullOrEmpty(Label) ? Label : string.Empty;
                    lblInfo.IsVisible = !string.IsNullOrEmpty(Label);
                }             
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and swallowed, so a property change never throws
                // to its caller.
                AppManager.Timber.Log(LogSeverity.Warning, "[Exception][ActivityIndicatioTransparentView][OnPropertyChanged] : " + ex.Message);
            }
        }
    }
}
