using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
    /// <summary>
    /// Holds the page content in a RelativeLayout and shows at most one popup above it, placed by
    /// the constraints given to ShowPopup. While a popup is shown the content takes no input.
    /// </summary>
    public class PopupLayout : ContentView
    {
        private readonly RelativeLayout layout;
        private View content;
        private View popup;

        public PopupLayout()
        {
            layout = new RelativeLayout();
            base.Content = layout;
        }

        /// <summary>
        /// The page content, sized to fill the layout.
        /// </summary>
        public new View Content
        {
            get { return content; }
            set
            {
                if (content != null)
                {
                    layout.Children.Remove(content);
                }
                content = value;
                if (content != null)
                {
                    layout.Children.Add(content,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height; }));
                    // A popup already shown stays above the new content.
                    if (popup != null)
                    {
                        content.InputTransparent = true;
                        layout.RaiseChild(popup);
                    }
                }
            }
        }

        public bool IsPopupActive
        {
            get { return popup != null; }
        }

        /// <summary>
        /// Replaces any popup already shown.
        /// </summary>
        public void ShowPopup(View popupView, Constraint xConstraint, Constraint yConstraint, Constraint widthConstraint = null, Constraint heightConstraint = null)
        {
            DismissPopup();
            popup = popupView;
            if (content != null)
            {
                content.InputTransparent = true;
            }
            layout.Children.Add(popup, xConstraint, yConstraint, widthConstraint, heightConstraint);
            layout.ForceLayout();
        }

        /// <summary>
        /// Removes the popup and gives input back to the content. Does nothing when no popup is shown.
        /// </summary>
        public void DismissPopup()
        {
            if (popup != null)
            {
                layout.Children.Remove(popup);
                popup = null;
            }
            if (content != null)
            {
                content.InputTransparent = false;
            }
        }
    }
}
