/*
 * Extends Button with four touch-phase events: down, up, up outside and cancel. Each event is
 * raised by its public On method with the button as sender and EventArgs.Empty, and it is skipped
 * when nobody has subscribed.
 */
using System;
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
	public class VWButton : Button
	{
		public event EventHandler TouchDown;
		public void OnTouchDown()
		{
			if (TouchDown != null) 
			{
				TouchDown(this, EventArgs.Empty);
			}
		}

		public event EventHandler TouchUp;
		public void OnTouchUp()
		{
			if (TouchUp != null) 
			{
				TouchUp(this, EventArgs.Empty);
			}
		}

		public event EventHandler TouchUpOutside;
		public void OnTouchUpOutside()
		{
			if (TouchUpOutside != null) 
			{
				TouchUpOutside(this, EventArgs.Empty);
			}
		}

		public event EventHandler TouchCancel;
		public void OnTouchCancel()
		{
			if (TouchCancel != null) 
			{
				TouchCancel(this, EventArgs.Empty);
			}
		}
	}
}
