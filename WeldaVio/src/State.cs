namespace WeldaVio
{
    /// <summary>
    /// OutOfFocus is 0, the default value of an unassigned State.
    /// </summary>
    public enum State
    {
        OutOfFocus, SetFocusControl
    }
}
