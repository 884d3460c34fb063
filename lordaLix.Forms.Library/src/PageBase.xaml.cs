/*
 * The base content page that derived pages build on. Its XAML supplies popuplayout, which stays as
 * the page's Content while any content a subclass sets is moved inside it. That lets overlays
 * appear over every page. ShowBusy and HideBusy manage one reusable labelled activity indicator.
 * PreProcess starts a new request ID, clears messages and shows a transparent activity view.
 * PostProcess dismisses the current popup. Errors in these helpers are logged rather than thrown.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using lordaLix.RT;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using lordaLix.RT.Library;

namespace lordaLix.Forms.Library
{
    public partial class PageBase : ContentPage, IPageBase, IDisposable
    {
        public static string ResAssembly = string.Empty;
        protected string Component { get; set; }
        protected string Activity { get; set; }
        protected string ILBO { get; set; }
        protected Dictionary<string, string> DTContext;

        public UIContext PageUIContext { get; set; }

        string[] tokens;        
        LabelActivityIndicator busyIndicator;
        protected int OU { get; set; }

        protected View PageContent { get { return popuplayout.Content; }
            set {  popuplayout.Content = value; }
        }

        protected PopupLayout popupLayout { get { return popuplayout;  }  }

        protected Type ResourceId { get; set; }

        public PageBase()
        {
            // Splits the runtime type's full name at each dot. For example, "A.B.LoginPage" gives
            // the tokens A, B and LoginPage, and the namespace part "A.B".
            String newSpace = GetType().FullName;
            tokens = newSpace.Split(new char[] { '.' });
            String parentSpace = String.Join(".", tokens.Take(tokens.Count() - 1));
            InitializeComponent();           
        }

        /// <summary>
        /// A subclass whose XAML sets Content gets it put inside popuplayout, which stays the page's
        /// Content, so ShowBusy/PreProcess popups show on every page.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The popuplayout != null check skips changes raised before InitializeComponent has
            // set the field. The Content != popuplayout check stops the reassignment on the next
            // line from repeating the swap.
            if (propertyName == ContentProperty.PropertyName && popuplayout != null && Content != popuplayout)
            {
                View content = Content;
                Content = popuplayout;
                popuplayout.Content = content;
            }
        }

        /// <summary>
        /// The page's own handling of that Content change runs last and unparents the view that
        /// popuplayout now holds; once popuplayout is the page's child again the view is put back in it.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child == popuplayout && popuplayout.Content != null && popuplayout.Content.Parent == null)
            {
                popuplayout.Content = popuplayout.Content;
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                // Dispose runs each time the page disappears. Its body is empty, so the page stays
                // usable when it reappears.
                this.Dispose();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public void ShowBusy(String info = "")
        {
            try
            {
                // The indicator is created once and reused. Only its label changes between calls.
                if (busyIndicator == null)
                {
                    busyIndicator = new LabelActivityIndicator();
                    TapGestureRecognizer TapGesture = new TapGestureRecognizer();
                }
                busyIndicator.Label = String.IsNullOrEmpty(info) ? "" : info;
                // IsLoading prevents a second overlay if ShowBusy is called twice. HideBusy clears
                // the flag.
                if (!busyIndicator.IsLoading)
                {
                    // The constraints follow the Content's position and size, so the overlay
                    // covers the page area.
                    popuplayout.ShowPopup(busyIndicator, Constraint.RelativeToParent((x) => { return Content.X; }),
                        Constraint.RelativeToParent((x) => { return Content.Y; }),
                        Constraint.RelativeToParent((x) => { return Content.Width; }),
                        Constraint.RelativeToParent((x) => { return Content.Height; }));
                    busyIndicator.IsLoading = true;
                }
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(LogSeverity.Error, "[PageBase.ShowBusy] Exception ", ex);
            }
        }
        public void HideBusy()
        {
            try
            {
                // Dismisses only when ShowBusy showed the indicator, so an unmatched HideBusy does
                // nothing.
                if (busyIndicator != null && busyIndicator.IsLoading == true)
                {
                    popuplayout.DismissPopup();
                    busyIndicator.IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(LogSeverity.Error, "[PageBase.HideBusy] Exception ", ex);
            }
        }

        public void Dispose()
        {
        }


        protected void PreProcess()
        {
            try
            {
                AppManager.GetAppManager().CreateRequestID();
                AppManager.GetAppManager().ClearMessages();
                // Callers pair this with PostProcess on both the success and catch paths, as
                // DebugPage's handlers do, so the overlay is dismissed even when the work throws.
                popuplayout.ShowPopup(new ActivityIndicatorTransparentView(), Constraint.RelativeToParent((x) => { return Content.X; }),
                   Constraint.RelativeToParent((x) => { return Content.Y; }),
                   Constraint.RelativeToParent((x) => { return Content.Width; }),
                   Constraint.RelativeToParent((x) => { return Content.Height; }));
                popuplayout.Content.InputTransparent = false;
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(LogSeverity.Error, "[PageBase.PreProcess] Exception ", ex);
            }
        }

        protected void PostProcess() 
        {
            try
            {
                popuplayout.DismissPopup();               
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(LogSeverity.Error, "[PageBase.PostProcess] Exception ", ex);
            }
        }

        protected void PostProcess(Exception Exp)
        {
            try
            {
                // Dismisses the popup the same way as the overload with no arguments. Callers pass
                // the exception in from their catch blocks.
                popuplayout.DismissPopup();
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(LogSeverity.Error, "[PageBase.PostProcess(Exception Exp)] Exception ", ex);
            }
        }


    }
}
