using System.Globalization;
using System.Resources;

namespace lordaLix.UI.Resx
{
    /// <summary>
    /// Strongly typed access to AppResources.resx; App.SetCultureInfo sets Culture from ILocalize.
    /// </summary>
    public class AppResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal AppResources()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("lordaLix.UI.Resx.AppResources", typeof(AppResources).Assembly);
                }
                return resourceMan;
            }
        }

        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
    }
}
