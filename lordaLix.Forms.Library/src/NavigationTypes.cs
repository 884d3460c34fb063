namespace lordaLix.Forms.Library
{
    /// <summary>
    /// Kind of a navigation request. DONE never moves focus.
    /// </summary>
    public enum NavigationTypes
    {
        NEXT,
        PREVIOUS,
        DONE
    }

    /// <summary>
    /// The button of the input accessory bar that raised an event.
    /// </summary>
    public enum AccessoryButtons
    {
        NEXT,
        PREVIOUS,
        DONE
    }
}
