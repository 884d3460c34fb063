using System;
using lordaLix.RT;
using Xamarin.Forms;

namespace lordaLix.Droid.Library.Renderers
{
    /// <summary>
    /// The toolbar half of ThumbitRenderer: one click handler for the five buttons of
    /// ThubmItLayout.
    /// </summary>
    public partial class ThumbitRenderer
    {
        /// <summary>
        /// Clear all, undo and redo act on the drawing view; mail saves the drawing and shares it;
        /// close leaves the ThumbIt page, which HamburgerPage pushed modally.
        /// </summary>
        private async void Perform_Action(object sender, EventArgs e)
        {
            try
            {
                if (sender == ClearAllButton)
                {
                    mDrawingView?.ClearAll();
                }
                else if (sender == UndoButton)
                {
                    mDrawingView?.Undo();
                }
                else if (sender == RedoButton)
                {
                    mDrawingView?.Redo();
                }
                else if (sender == MailButton)
                {
                    SaveAndEmail();
                }
                else if (sender == CloseButton)
                {
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[ThumbitRenderer.Perform_Action] Exception ", ex);
            }
        }
    }
}
