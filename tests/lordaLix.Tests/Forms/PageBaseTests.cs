/*
 * Checks PageBase's layering. A page's own content is wrapped in a PopupLayout, and the busy
 * indicators and the PreProcess cover go into a RelativeLayout that is the popup's first child.
 * The file also drives PrintPage through appearing, printing and Done. The constructor sets Forms
 * up and, when no logger is set yet, gives AppManager the shared test platform as its Timber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lordaLix.Forms.Library;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using Xamarin.Forms;
using Xunit;

namespace lordaLix.Tests.Forms
{
    public class PageBaseTests
    {
        public PageBaseTests()
        {
            FormsTestPlatform.Init();
            if (AppManager.Timber == null) AppManager.SetTimber(lordaLix.Tests.RT.TestPlatform.Instance);
        }

        /// <summary>
        /// A page that sets its own Content, as a XAML subclass of PageBase does.
        /// </summary>
        class FormPage : PageBase
        {
            public Label body = new Label { Text = "body" };
            public FormPage() { Content = body; }
            public void Pre() { PreProcess(); }
            public void Post() { PostProcess(); }
        }

        /// <summary>
        /// Returns the views on the overlay layer, which is the RelativeLayout at child 0 of the
        /// PopupLayout. The casts throw if the page content has any other shape.
        /// </summary>
        static IList<View> Layer(PageBase page) => ((RelativeLayout)((PopupLayout)page.Content).Children[0]).Children.ToList();

        [Fact]
        public void Own_content_sits_inside_the_popup_layout()
        {
            var page = new FormPage();

            var popup = Assert.IsType<PopupLayout>(page.Content);
            Assert.Same(page.body, popup.Content);
        }

        [Fact]
        public void ShowBusy_shows_one_indicator_with_its_text_and_HideBusy_removes_it()
        {
            var page = new FormPage();

            // ShowBusy is called twice; the test expects one indicator whose label shows the newer
            // text.
            page.ShowBusy("Syncing");
            page.ShowBusy("Still syncing");

            var indicator = Assert.Single(Layer(page).OfType<LabelActivityIndicator>());
            var info = indicator.FindByName<Label>("lblInfo");
            Assert.Equal("Still syncing", info.Text);
            Assert.True(info.IsVisible);
            // While the page is busy its own content is input-transparent, so taps do not reach
            // it. HideBusy is expected to turn that off again.
            Assert.True(page.body.InputTransparent);

            page.HideBusy();

            Assert.Empty(Layer(page).OfType<LabelActivityIndicator>());
            Assert.False(page.body.InputTransparent);
        }

        [Fact]
        public void ShowBusy_without_text_hides_the_label()
        {
            var page = new FormPage();

            // With no text, the label stays inside the indicator but is hidden.
            page.ShowBusy();

            var indicator = Assert.Single(Layer(page).OfType<LabelActivityIndicator>());
            Assert.False(indicator.FindByName<Label>("lblInfo").IsVisible);
        }

        [Fact]
        public void PreProcess_covers_the_page_until_PostProcess()
        {
            var page = new FormPage();

            // An AppManager is created from a new Context before PreProcess runs. The test expects
            // exactly one ActivityIndicatorTransparentView on the overlay until PostProcess
            // removes it.
            AppManager.GetAppManager(new Context());
            page.Pre();
            Assert.Single(Layer(page).OfType<ActivityIndicatorTransparentView>());

            page.Post();
            Assert.Empty(Layer(page).OfType<ActivityIndicatorTransparentView>());
        }

        [Fact]
        public void PrintPage_prints_the_source_of_its_content_and_Done_reports_cancelled()
        {
            var tcs = new TaskCompletionSource<Dictionary<string, string>>();
            var page = new PrintPage(tcs);
            // The "content" entry is a JSON string whose "source" field holds the markup to print.
            // Appearing is expected to load that markup into the browser.
            page.BindingContext = new Dictionary<string, string> { ["content"] = "{\"mode\":\"offline\",\"source\":\"<p>bill</p>\"}" };
            var browser = page.FindByName<PrintWebView>("browser");

            page.SendAppearing();
            Assert.Equal("<p>bill</p>", browser.SourceString);

            page.PrintClicked(null, EventArgs.Empty);
            Assert.True(browser.Print);

            // Done with nothing else settled is expected to complete the task with status
            // "cancelled". Result is read synchronously, so the test would hang if Done never
            // completed the task.
            page.DoneClicked(null, EventArgs.Empty);
            Assert.Equal("cancelled", tcs.Task.Result["status"]);
        }
    }
}
