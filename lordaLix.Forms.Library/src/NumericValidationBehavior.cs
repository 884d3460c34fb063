/*
 * An Entry behavior that turns the text red while it does not parse as a double and restores the
 * default colour once it does. It changes only TextColor and never alters the text.
 */
using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
    public class NumericValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            double result;
            // Parses with the current culture. Null or empty text fails, so a cleared entry is
            // marked red, while text such as "-3" parses and keeps the default colour.
            bool isValid = double.TryParse(args.NewTextValue, out result);
            ((Entry)sender).TextColor = isValid ? Color.Default : Color.Red;
        }
    }
}
