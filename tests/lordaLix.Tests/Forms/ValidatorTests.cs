/*
 * Checks two Entry behaviours: MaxLengthValidator cuts text that is set past MaxLength and stops
 * doing so once removed, and NumericValidationBehavior turns non-numeric text red while leaving
 * the text as typed.
 */
using lordaLix.Forms.Library;
using Xamarin.Forms;
using Xunit;

namespace lordaLix.Tests.Forms
{
    public class ValidatorTests
    {
        public ValidatorTests() { FormsTestPlatform.Init(); }

        /// <summary>
        /// The rows cover text over, at and under the limit, plus a limit of zero, which leaves an
        /// empty string.
        /// </summary>
        [Theory]
        [InlineData(5, "abcdefg", "abcde")]
        [InlineData(5, "abcde", "abcde")]
        [InlineData(5, "abc", "abc")]
        [InlineData(0, "abc", "")]
        public void MaxLengthValidator_cuts_typed_text_to_MaxLength(int maxLength, string typed, string expected)
        {
            var entry = new Entry();
            entry.Behaviors.Add(new MaxLengthValidator { MaxLength = maxLength });

            entry.Text = typed;

            Assert.Equal(expected, entry.Text);
        }

        [Fact]
        public void MaxLengthValidator_stops_cutting_once_removed()
        {
            var entry = new Entry();
            var validator = new MaxLengthValidator { MaxLength = 2 };
            entry.Behaviors.Add(validator);
            // Removing the behaviour must detach its handler, so a longer text then stays whole.
            entry.Behaviors.Remove(validator);

            entry.Text = "abcd";

            Assert.Equal("abcd", entry.Text);
        }

        [Theory]
        [InlineData("12", false)]
        [InlineData("-3.5", false)]
        [InlineData("12a", true)]
        [InlineData("abc", true)]
        [InlineData("", true)]
        public void NumericValidationBehavior_marks_non_numbers_red_and_keeps_the_text(string typed, bool red)
        {
            // The entry starts with text "0" so that setting the typed text is always a real
            // change. Per the rows, signed decimals count as numeric and the empty string turns
            // red.
            var entry = new Entry { Text = "0" };
            entry.Behaviors.Add(new NumericValidationBehavior());

            entry.Text = typed;

            Assert.Equal(red ? Color.Red : Color.Default, entry.TextColor);
            Assert.Equal(typed, entry.Text);
        }
    }
}
