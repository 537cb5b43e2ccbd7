namespace WeldaVio.Xaml.Elements;

/// <summary>
/// Which brush an ImageButton's icon shows. Normal is the resting state, the same as Default.
/// </summary>
public enum ImageButtonIconStates
{
    Default,
    Active,
    MouseOver,
    None,
    Normal = Default
}
