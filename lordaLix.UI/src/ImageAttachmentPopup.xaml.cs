using System;
using System.IO;
using lordaLix.RT;
using Xamarin.Forms;

namespace lordaLix.UI
{
    /// <summary>
    /// A modal page that shows one image from a stream (ImagePlugin.ShowImage through
    /// VWWebPage.ShowAttachmentPopup). Closing it pops the page and then calls the opener's
    /// DismissPopup.
    /// </summary>
    public partial class ImageAttachmentPopup : ContentPage
    {
        public delegate void DismissPopup(object sender, EventArgs e);

        private DismissPopup onClose;

        public ImageAttachmentPopup(Stream image, DismissPopup onClose)
        {
            InitializeComponent();
            this.onClose = onClose;
            // The stream is read once, when the image first loads.
            imgAttachment.Source = ImageSource.FromStream(() => image);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Close_Tapped;
            btnClose.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private async void Close_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopModalAsync();
                onClose?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[ImageAttachmentPopup.Close_Tapped] Exception ", ex);
            }
        }
    }
}
