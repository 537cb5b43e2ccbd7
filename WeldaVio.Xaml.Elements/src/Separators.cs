using System.Windows;
using System.Windows.Controls;

namespace WeldaVio.Xaml.Elements;

/// <summary>
/// The heading of a section of a context menu: its text over a line.
/// </summary>
public class TextSeparator : Control
{
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(TextSeparator), new PropertyMetadata(""));

    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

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
