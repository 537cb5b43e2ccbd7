namespace WeldaVio
{
    /// <summary>
    /// Focus states of the application.
    /// OutOfFocus is 0, the default value of an unassigned State.
    /// </summary>
    public enum State
    {
        OutOfFocus,
        SetFocusControl
    }
}
