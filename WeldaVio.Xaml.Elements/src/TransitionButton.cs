using System.Windows;
using System.Windows.Controls;

namespace WeldaVio.Xaml.Elements;

/// <summary>
/// A step marker of a sequence (as in the OCR window): filled once the step is reached.
/// </summary>
public class TransitionButton : Control
{
    public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register("IsChecked", typeof(bool), typeof(TransitionButton), new PropertyMetadata(false));

    public bool IsChecked
    {
        get { return (bool)GetValue(IsCheckedProperty); }
        set { SetValue(IsCheckedProperty, value); }
    }

    static TransitionButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitionButton), new FrameworkPropertyMetadata(typeof(TransitionButton)));
    }
}
