/*
 * A XAML markup extension that turns the resource key in Text into a localized string. It takes
 * the culture from the platform ILocalize service when constructed. It then looks the key up with
 * a ResourceManager built from the app manager's ResourceId. A null Text gives an empty string,
 * and a key with no resource gives the key itself.
 */
using System;
using System.Resources;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lordaLix.RT.Native.Utils;
using lordaLix.RT;
using lordaLix.RT.Library;

namespace lordaLix.Forms.Library
{
    /// <summary>
    /// ContentProperty lets the key be given as the extension's unnamed argument instead of being
    /// written as Text=.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        public TranslateExtension()
        {
            ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        }

        public string Text { get; set; }       

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                if (Text == null)
                {
                    return "";
                }

                    // A new ResourceManager is created on every lookup, using the culture captured
                    // in the constructor.
                    ResourceManager resourceManager = new ResourceManager(AppManager.GetAppManager().ResourceId);                
                    string value = resourceManager.GetString(Text, ci);
                    if (value == null)
                    {
                        // For example, Text "Save" with no matching resource displays "Save".
                        value = Text; // Returns the input text if resource is not available.
                    }
                    return value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
