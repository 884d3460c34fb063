namespace lordaLix.Forms.Library
{
    public delegate void NavigationControlEventHandler(object sender, NavigationControlEventArgs e);

    /// <summary>
    /// A control with Next/Previous/Done navigation. InputAccessoryManager subscribes to
    /// NavigationEvent and moves focus to the target the event names.
    /// </summary>
    public interface INavigationControl
    {
        event NavigationControlEventHandler NavigationEvent;
    }
}
