using System.Windows;
using System.Windows.Controls;

namespace WeldaVio.Xaml.Elements;

/// <summary>
/// A slider with a text beside it (the reading speed step); ValueChanged is raised when the
/// user or the code moves it.
/// </summary>
public class SliderControl : Control
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(double), typeof(SliderControl),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueChangedCallback));

    public static readonly DependencyProperty SliderTextContentProperty =
        DependencyProperty.Register("SliderTextContent", typeof(string), typeof(SliderControl), new PropertyMetadata(""));

    public static readonly RoutedEvent ValueChangedEvent =
        EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(SliderControl));

    public double Value
    {
        get { return (double)GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    public string SliderTextContent
    {
        get { return (string)GetValue(SliderTextContentProperty); }
        set { SetValue(SliderTextContentProperty, value); }
    }

    public event RoutedPropertyChangedEventHandler<double> ValueChanged
    {
        add { AddHandler(ValueChangedEvent, value); }
        remove { RemoveHandler(ValueChangedEvent, value); }
    }

    /// <summary>
    /// Raised for every actual change, whether by the user, code or a binding. Setting an equal
    /// value raises nothing.
    /// </summary>
    private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SliderControl)d).RaiseEvent(new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue, ValueChangedEvent));
    }

    static SliderControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SliderControl), new FrameworkPropertyMetadata(typeof(SliderControl)));
    }
}
