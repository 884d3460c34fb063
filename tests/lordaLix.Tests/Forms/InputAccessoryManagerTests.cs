/*
 * Tests InputAccessoryManager on a small page with two VWEntry views and a VWEditor. The tests
 * check that navigation buttons move focus to the control they name, that a prediction tapped in a
 * mandatory entry becomes its text, and that Dispose stops navigation from being handled. Since
 * nothing is drawn, focus is seen through FocusChangeRequested events rather than real focus.
 */
using System.Collections.Generic;
using System.Reflection;
using lordaLix.Forms.Library;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using Xamarin.Forms;
using Xunit;

namespace lordaLix.Tests.Forms
{
    public class InputAccessoryManagerTests
    {
        public InputAccessoryManagerTests()
        {
            FormsTestPlatform.Init();
            // GetCacheManager casts the current AppManager to IDataCache, which it is not, so the
            // manager is only usable while no AppManager exists (other tests create one).
            typeof(AppManager).GetField("Me", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// A page holding its controls in fields, as XAML pages do, with the names registered so
        /// FindByName finds them.
        /// </summary>
        class FormPage : ContentPage, IPageBase
        {
            public UIContext PageUIContext { get; set; }
            public VWEntry first = new VWEntry();
            public VWEntry second = new VWEntry();
            public VWEditor notes = new VWEditor();
            public List<string> focusRequests = new List<string>();

            /// <summary>
            /// The views go into the layout and are also registered by name in the page's
            /// NameScope, because navigation targets are looked up by name, not through these
            /// fields.
            /// </summary>
            public FormPage()
            {
                Content = new StackLayout { Children = { first, second, notes } };
                var scope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(this, scope);
                Register(scope, "first", first);
                Register(scope, "second", second);
                Register(scope, "notes", notes);
            }

            void Register(Xamarin.Forms.Internals.NameScope scope, string name, VisualElement view)
            {
                ((Xamarin.Forms.Internals.INameScope)scope).RegisterName(name, view);
                // Only requests to gain focus are recorded, in the order they happen, under the
                // registered name. This lets tests check both whether focus moved and where it
                // went.
                view.FocusChangeRequested += (s, e) => { if (e.Focus) focusRequests.Add(name); };
            }
        }

        /// <summary>
        /// Each row gives a navigation type, a target name, and the one name expected in
        /// focusRequests, or null when nothing should be focused. DONE names a real target yet
        /// moves nothing, and a missing or empty name finds nothing.
        /// </summary>
        [Theory]
        [InlineData(NavigationTypes.NEXT, "second", "second")]
        [InlineData(NavigationTypes.PREVIOUS, "notes", "notes")]
        [InlineData(NavigationTypes.DONE, "second", null)]
        [InlineData(NavigationTypes.NEXT, "missing", null)]
        [InlineData(NavigationTypes.NEXT, "", null)]
        public void Navigation_button_moves_focus_to_the_named_target_except_on_DONE(NavigationTypes type, string target, string focused)
        {
            var page = new FormPage();
            // The manager is created before the tap because creating it is what attaches the
            // handlers to the page's controls.
            var manager = new InputAccessoryManager(page);

            page.first.OnNavigationButtonTapped(page.first, new NavigationControlEventArgs(type, target));

            if (focused == null) Assert.Empty(page.focusRequests);
            else Assert.Equal(new[] { focused }, page.focusRequests);
        }

        [Fact]
        public void Editor_navigation_is_wired_too()
        {
            var page = new FormPage();
            var manager = new InputAccessoryManager(page);

            // The editor follows the same path as the entries: PREVIOUS with target "first"
            // focuses the first entry.
            page.notes.OnNavigationButtonTapped(page.notes, new NavigationControlEventArgs(NavigationTypes.PREVIOUS, "first"));

            Assert.Equal(new[] { "first" }, page.focusRequests);
        }

        [Fact]
        public void Dispose_detaches_navigation()
        {
            var page = new FormPage();
            var manager = new InputAccessoryManager(page);
            // After Dispose, a NEXT tap that would otherwise focus "second" must leave
            // focusRequests empty.
            manager.Dispose();

            page.first.OnNavigationButtonTapped(page.first, new NavigationControlEventArgs(NavigationTypes.NEXT, "second"));

            Assert.Empty(page.focusRequests);
        }

        [Fact]
        public void Tapped_prediction_becomes_the_entry_text()
        {
            var page = new FormPage();
            page.second.IsMandatory = true; // IsMandatory turns ShowPrediction on
            var manager = new InputAccessoryManager(page);

            // The tapped prediction is expected to replace the entry's text.
            page.second.OnPredictedItemTapped(page.second, new PredictEventArgs("Chennai"));

            Assert.Equal("Chennai", page.second.Text);
        }

        [Fact]
        public void Entry_without_prediction_ignores_tapped_predictions()
        {
            var page = new FormPage();
            var manager = new InputAccessoryManager(page);

            // "first" is left as constructed, so the tapped prediction is expected to be ignored
            // and Text to stay null.
            page.first.OnPredictedItemTapped(page.first, new PredictEventArgs("Chennai"));

            Assert.Null(page.first.Text);
        }
    }
}
