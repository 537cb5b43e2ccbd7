/*
 * Exposes three values a style or template can bind to as dependency properties on a content
 * control: an integer corner radius defaulting to 0, a Viewbox icon defaulting to null, and a
 * checked flag defaulting to false. The class has no behaviour of its own. The static constructor
 * points the default style key at this type, so the theme style keyed to ContextMenuButton is
 * applied.
 */
using System.Windows;
using System.Windows.Controls;

namespace WeldaVio.Xaml.Elements;
public class ContextMenuButton : ContentControl
{
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(name: "CornerRadius",
            propertyType: typeof(int),
            ownerType: typeof(ContextMenuButton),
            typeMetadata: new PropertyMetadata(0));


    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(name: "Icon",
            propertyType: typeof(Viewbox),
            ownerType: typeof(ContextMenuButton),
            typeMetadata: new PropertyMetadata(null));

    /// <summary>
    /// Only stored here: nothing in this class sets it, so clicking leaves it unchanged unless a
    /// template or caller writes it.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register(name: "IsChecked",
            propertyType: typeof(bool),
            ownerType: typeof(ContextMenuButton),
            typeMetadata: new PropertyMetadata(default(bool)));

    public int CornerRadius
    {
        get { return (int)GetValue(CornerRadiusProperty); }
        set { SetValue(CornerRadiusProperty, value); }
    }

    public Viewbox Icon
    {
        get { return (Viewbox)GetValue(IconProperty); }
        set { SetValue(IconProperty, value); }
    }

    public bool IsChecked
    {
        get { return (bool)GetValue(IsCheckedProperty); }
        set { SetValue(IsCheckedProperty, value); }
    }

    static ContextMenuButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ContextMenuButton),
                new FrameworkPropertyMetadata(typeof(ContextMenuButton)));
    }
}
