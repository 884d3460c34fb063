namespace lordaLix.Forms.Library.CustomControls
{
    /// <summary>
    /// Which picker of a DateTimePicker the keyboard navigator moves to.
    /// </summary>
    public enum KeyboardNavigationTypes
    {
        DATEPICKER,
        TIMEPICKER
    }
}
