/*
 * An Entry behavior that caps text at MaxLength characters. It subscribes to TextChanged when
 * attached and unsubscribes when detached. On each change it cuts longer text down to its first
 * MaxLength characters.
 */
using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
    public class MaxLengthValidator : Behavior<Entry>
    {

        /// <summary>
        /// Bindable, so MaxLength can be set or bound in XAML. It defaults to 0.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
  BindableProperty.Create(propertyName: "MaxLength",
                     returnType: typeof(int),
                     declaringType: typeof(MaxLengthValidator),
                     defaultValue: default(int));

        /// <summary>
        /// Gets or sets the maximum length.
        /// </summary>
        /// <value>The maximum length.</value>
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += bindable_TextChanged;
        }

        private void bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Assigning the cut text raises TextChanged again, but the new text is no longer than
            // MaxLength, so the second pass does nothing. With MaxLength 5, typing "abcdef" leaves
            // "abcde". With the default of 0, any non-empty text is cleared to "".
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > MaxLength)
            {
                ((Entry)sender).Text = e.NewTextValue.Substring(0, MaxLength);
            }
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= bindable_TextChanged;
        }
       
    }
}
