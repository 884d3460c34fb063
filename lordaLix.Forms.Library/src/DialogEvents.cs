/*
 * Event argument types for dialog controls. InputAccessoryEventArgs records which AccessoryButtons
 * value was pressed. NavigationControlEventArgs carries a NavigationTypes value and a target
 * string, both set by its constructor.
 */
using System;

namespace lordaLix.Forms.Library
{
    public class InputAccessoryEventArgs : EventArgs
    {
        /// <summary>
        /// This Empty is null and hides EventArgs.Empty, so passing it gives handlers a null
        /// argument.
        /// </summary>
        public static readonly InputAccessoryEventArgs Empty = null;

        public AccessoryButtons Type
        {
            get;
            set;
        }

        public InputAccessoryEventArgs()
        {
        }
    }

    public class NavigationControlEventArgs : EventArgs
    {
        public NavigationControlEventArgs(NavigationTypes navigationType,string target)
        {
            NavigationType = navigationType;
            Target = target;
        }

        public NavigationTypes NavigationType { get; set; }
        public string Target { get; set; }
    }
}
