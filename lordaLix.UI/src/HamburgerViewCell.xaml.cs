/*
 * List cell that shows a star for a BPCDetails item and lets the user toggle it as a favourite.
 * The constructor attaches a tap recognizer to the star's container. Binding sets the starting
 * image from IsFav. Each tap animates the image, flips IsFav on the bound object and broadcasts
 * that object through MessagingCenter under "FavouriteClicked".
 */
using System;

using Xamarin.Forms;
using lordaLix.RT;

namespace lordaLix.UI
{
	public partial class HamburgerViewCell : ViewCell
	{
		public HamburgerViewCell()
		{
			try
			{
				InitializeComponent();

				// The recognizer goes on favImgStack rather than favImg, so a tap anywhere in that
				// stack counts.
				var favImgGestureRecognizer = new TapGestureRecognizer();
				favImgStack.GestureRecognizers.Add(favImgGestureRecognizer);

				//assign method to be executed on tapping the star image control
				favImgGestureRecognizer.Tapped += favImgGestureRecognizer_Tapped;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			
		}

        protected override void OnBindingContextChanged ()
        {
            try
            {
                base.OnBindingContextChanged();

                // Shows the starred image for a favourite and the disabled star otherwise,
                // and a context that is not BPCDetails throws here.
                if (BindingContext != null && (BindingContext as BPCDetails).IsFav == true){
                    favImg.Source = "fav.png";
                }
                else {
                    favImg.Source = "fav_disabled.png";
                }
	}
            catch (Exception ex)
            {
                throw ex;
            }
            
        }
	
	private async void favImgGestureRecognizer_Tapped(object sender, EventArgs e)
	{
            try
            {
                var objBPCDetails = BindingContext as BPCDetails;

                // Both branches shrink the star to half size over 200 ms, swap the image, then
                // grow it back. The new star therefore appears at its smallest. The same message
                // name is sent either way, so receivers read IsFav to tell an add from a removal.
                if (objBPCDetails.IsFav == false)
                {
                    await favImg.ScaleTo(0.5, 200, Easing.Linear);
                    favImg.Source = "fav.png";
                    await favImg.ScaleTo(1, 200, Easing.Linear);

                    objBPCDetails.IsFav = true;

                    MessagingCenter.Send<BPCDetails>(objBPCDetails, "FavouriteClicked");
                }
                else
                {
                    await favImg.ScaleTo(0.5, 200, Easing.Linear);
                    favImg.Source = "fav_disabled.png";
                    await favImg.ScaleTo(1, 200, Easing.Linear);

                    objBPCDetails.IsFav = false;

                    MessagingCenter.Send<BPCDetails>(objBPCDetails, "FavouriteClicked");
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
		
	}

}
}
