using System.Windows;
using System.Windows.Controls;

namespace WeldaVio.Xaml.Elements;

/// <summary>
/// The line between sections of a context menu.
/// </summary>
public class TextSeparator : Control
{
    static TextSeparator()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TextSeparator), new FrameworkPropertyMetadata(typeof(TextSeparator)));
    }
}

/// <summary>
/// The line between a window's content and its buttons.
/// </summary>
public class Separator : Control
{
    static Separator()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Separator), new FrameworkPropertyMetadata(typeof(Separator)));
    }
}
