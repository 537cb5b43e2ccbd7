namespace WeldaVio
{
    /// <summary>
    /// Focus states of the application.
    /// </summary>
    public enum State
    {
        OutOfFocus,
        SetFocusControl
    }
}
