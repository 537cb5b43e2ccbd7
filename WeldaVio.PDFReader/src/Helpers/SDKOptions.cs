namespace WeldaVio.PDFReader.Helpers
{
    /// <summary>
    /// Values of the SDK's operation options and window styles that the reader sets.
    /// </summary>
    public enum DropdownPageRanges
    {
        AllPages,
        CurrentPage,
        SelectedPages
    }

    public enum AnnotationsAdvOptions
    {
        None,
        Retain
    }

    public enum NBitSetChange
    {
        Set,
        Add
    }

    public enum DocDurationOptions
    {
        ShowInUI,
        HideInUI
    }

    public enum DocCloseMask
    {
        e_docCloseNoForce = 0
    }

    public enum PaneMask : long
    {
        kpaneHasLeftCmdBar = 0x1,
        kpaneHasBottomCmdBar = 0x2,
        kpaneLeftMinimalWidth = 0x4,
        kpaneRightMinimalWidth = 0x8,
        kpaneBottomMinimalHeight = 0x10
    }
}
