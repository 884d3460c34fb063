/*
 * Wires the input controls of one page to keyboard-accessory behaviour. At construction it uses
 * reflection over the page's fields to find every INavigationControl and every VWEntry whose
 * ShowPrediction is true, and subscribes to their events. A navigation event moves focus to the
 * control named by its target. A prediction entry loads its cached values when focused, stores its
 * value in the cache when unfocused, and takes a tapped prediction as its value. Cache entries are
 * keyed by the page's PageUIContext Activity and Ilbo plus the control's ControlName. Dispose
 * looks the controls up again to unsubscribe, so the page's fields must still hold the same
 * instances.
 */
using System;
using Xamarin.Forms;
using lordaLix.Forms.Library;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lordaLix.Forms.Library
{
    public class InputAccessoryManager : IDisposable
    {
        /// <summary>
        /// Makes Dispose(bool) run its cleanup once, however many times Dispose is called.
        /// </summary>
        private bool disposed = false;

        public IPageBase Page { get; private set; }
        public IDataCache CacheManager { get; private set; }

        #region Constructor/Initializer

        /// <summary>
        /// Subscribes at once, and the controls' events then hold references to this manager, so
        /// the instance must be disposed to release them.
        /// </summary>
        public InputAccessoryManager(IPageBase page)
        {
            try
            {
                Init(page);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void Init(IPageBase page)
        {
            Page = page;
            // If this returns null, the focus and unfocus handlers skip all caching.
            CacheManager = AppManager.GetCacheManager();
            AddEventListeners();
        }

        #endregion

        #region Add/Remove EventListeners

        void AddEventListeners()
        {
            try
            {
                // A null page leaves the manager with no subscriptions.
                if (Page != null)
                {
                    AddNavigationHandlers(Page);
                    AddPredictionHandlers(Page);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // activate event handlers for each navigation control
        private void AddNavigationHandlers(IPageBase page)
        {
            // Each call scans the fields again, so the list reflects what the fields hold at that
            // moment.
            var lstCtrls = GetAllControlsOfType<INavigationControl>(page);
            if (lstCtrls != null && lstCtrls.Count > 0)
            {
                // All is used only to run the lambda on each control; the lambda always returns
                // true, so the walk never stops early.
                lstCtrls.All(ctrls => { ctrls.NavigationEvent += NavigationControl_NavigationEvent; return true; });
            }
        }

        // show predictions for the entry controls
        private void AddPredictionHandlers(IPageBase page)
        {
            // Entries with ShowPrediction false are left unwired.
            var lstPredictionCtrls = GetAllControlsOfType<VWEntry>(page).Where(e => e.ShowPrediction == true).ToList();

            if (lstPredictionCtrls != null && lstPredictionCtrls.Count > 0)
            {

                lstPredictionCtrls.All(predictionCtrl =>
                {
                    // PageObject is set only when SearchName is non-empty; other entries keep
                    // their current PageObject.
                    if (predictionCtrl.SearchName != null && predictionCtrl.SearchName != "")
                    {
                        predictionCtrl.PageObject = Page;
                    }
                    predictionCtrl.Focused += predictionCtrl_Focused;
                    predictionCtrl.Unfocused += predictionCtrl_Unfocused;
                    predictionCtrl.PredictedItemTapped += predictionCtrl_PredictedItemTapped;
                    return true;
                });
            }
        }

        // deactivate navigation controls and entry control predictions
        private void RemoveEventListeners()
        {
            try
            {
                if (Page != null)
                {
                    RemoveNavigationHandlers(Page);
                    RemovePredictionHandlers(Page);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // remove event handlers for each navigation control
        private void RemoveNavigationHandlers(IPageBase page)
        {
            var lstCtrls = GetAllControlsOfType<INavigationControl>(page);
            if (lstCtrls != null && lstCtrls.Count > 0)
            {
                lstCtrls.All(ctrls => { ctrls.NavigationEvent -= NavigationControl_NavigationEvent; return true; });
            }
        }

        // remove prediction related listeners from the entry control
        private void RemovePredictionHandlers(IPageBase page)
        {
            // This uses the same filter as subscription, so for an entry to be unsubscribed its
            // ShowPrediction must still be true when this runs.
            var lstPredictionCtrls = GetAllControlsOfType<VWEntry>(page).Where(e => e.ShowPrediction == true).ToList();
            if (lstPredictionCtrls != null && lstPredictionCtrls.Count > 0)
            {
                lstPredictionCtrls.All(predictionCtrl =>
                {
                    predictionCtrl.Focused -= predictionCtrl_Focused;
                    predictionCtrl.Unfocused -= predictionCtrl_Unfocused;
                    predictionCtrl.PredictedItemTapped -= predictionCtrl_PredictedItemTapped;
                    return true;
                });
            }
        }

        #endregion

        #region Miscellaneous

        // return a list of all the controls in page of type T
        private List<T> GetAllControlsOfType<T>(IPageBase page)
        {
            try
            {
                // Reads the value of every field the runtime reports for the page's type, public
                // or not, and OfType keeps only non-null values of type T. For example, a page
                // whose fields hold two VWEntry controls and a Label yields a two-item list when T
                // is VWEntry.
                return page.GetType().GetRuntimeFields().Select(fieldValue => fieldValue.GetValue(page)).OfType<T>().ToList();
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Event Handlers

        // once the predicted item is tapped, set it to entry text
        private void predictionCtrl_PredictedItemTapped(object sender, PredictEventArgs eventArgs)
        {
            // A sender that does not implement IPredictionControl is ignored.
            IPredictionControl predictionCtrl = sender as IPredictionControl;
            if (predictionCtrl != null)
                predictionCtrl.PredictedValue = eventArgs.Item;
        }

        // once the entry box is unfocused, cache its last known value
        void predictionCtrl_Unfocused(object sender, FocusEventArgs e)
        {
            IPredictionControl predictionCtrl = sender as IPredictionControl;
            // Null, empty or whitespace values are not cached, and a control with no ControlName
            // is skipped.
            if (predictionCtrl != null && !string.IsNullOrWhiteSpace(predictionCtrl.PredictedValue) && !string.IsNullOrEmpty(predictionCtrl.ControlName) &&  CacheManager != null)
            {
                CacheManager.InsertCacheData(Page.PageUIContext.Activity, Page.PageUIContext.Ilbo, predictionCtrl.ControlName, predictionCtrl.PredictedValue);
            }
        }

        // when an entry box is focused, get its cached predictions
        // and bind it its predictive list
        void predictionCtrl_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                IPredictionControl predictionCtrl = sender as IPredictionControl;
                if (predictionCtrl != null && !string.IsNullOrEmpty(predictionCtrl.ControlName) && CacheManager != null)
                {
                    // The list is replaced on every focus, so values cached by earlier unfocus
                    // events show up the next time the entry is focused.
                    predictionCtrl.PredictiveList = CacheManager.GetCachedData(Page.PageUIContext.Activity, Page.PageUIContext.Ilbo, predictionCtrl.ControlName);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // once a navigation button is pressed, check the button's target
        // and move the focus to the target control
        private void NavigationControl_NavigationEvent(object sender, NavigationControlEventArgs eventArgs)
        {
            try
            {
                // An empty target, or the DONE type, moves no focus.
                if (!string.IsNullOrEmpty(eventArgs.Target) && eventArgs.NavigationType != NavigationTypes.DONE)
                {
                    // The page must be a Xamarin.Forms Element for this cast; if no element has
                    // the target name, focus stays where it is.
                    View target = ((Element)Page).FindByName<View>(eventArgs.Target);
                    if (target != null)
                        target.Focus();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Destructor/Dispose

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        // Clean up managed events
        // other clean ups are as per the document -  https://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.110).aspx
        // or https://msdn.microsoft.com/en-us/library/b1yfkh5e%28v=vs.110%29.aspx
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Handlers are removed only on an explicit Dispose; on the finalizer path
                    // disposing is false, the controls are not touched, and only the references
                    // are cleared.
                    RemoveEventListeners();
                }
                Page = null;
                CacheManager = null;
                disposed = true;
            }
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        
        ~InputAccessoryManager()      
        {
            // Passes false, so no other objects are touched during finalization.
            Dispose(false);
        }
        #endregion
    }
}
