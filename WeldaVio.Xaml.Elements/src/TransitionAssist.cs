using System.Windows;

namespace WeldaVio.Xaml.Elements;

/// <summary>
/// An attached flag that turns off the animated state changes of a control (such as the
/// Underline of a text box) and of the controls inside it.
/// </summary>
public static class TransitionAssist
{
    public static readonly DependencyProperty DisableTransitionsProperty =
        DependencyProperty.RegisterAttached("DisableTransitions", typeof(bool), typeof(TransitionAssist),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static bool GetDisableTransitions(DependencyObject element)
    {
        return (bool)element.GetValue(DisableTransitionsProperty);
    }

    public static void SetDisableTransitions(DependencyObject element, bool value)
    {
        element.SetValue(DisableTransitionsProperty, value);
    }
}
