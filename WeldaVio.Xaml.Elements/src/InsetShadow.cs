/*
 * A templated control that draws a rounded rectangle through two template parts: a Rectangle named
 * "Rectangle" and a RectangleGeometry named "Geometry". Both take the control's explicit Width and
 * Height less 2 and use Radius for their corners. These values are copied once in OnApplyTemplate,
 * so later changes to Width, Height or Radius do not reach the parts. A visual state is chosen
 * from Visibility when the template is applied and on each IsVisibleChanged; outside design mode
 * the switch is queued on the Dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WeldaVio.Xaml.Elements;

/// <summary>
/// The template must define VisualStates with these names in this group; otherwise GoToState finds
/// no state to apply.
/// </summary>
[TemplateVisualState(GroupName = VisibleStatesGroupName, Name = VisibleName)]
[TemplateVisualState(GroupName = VisibleStatesGroupName, Name = NotVisibleName)]
public class InsetShadow : Control
{
    /// <summary>
    /// Stroke, Fill and StrokeThickness are not read in this class; only the template can use them.
    /// </summary>
    public static readonly DependencyProperty StrokeProperty =
        DependencyProperty.Register("Stroke", typeof(Brush), typeof(InsetShadow), new PropertyMetadata(null));

    public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register("Fill", typeof(Brush), typeof(InsetShadow), new PropertyMetadata(null));

    public static readonly DependencyProperty StrokeThicknessProperty =
        DependencyProperty.Register("StrokeThickness", typeof(double), typeof(InsetShadow), new PropertyMetadata(0.0));

    public static readonly DependencyProperty RadiusProperty =
        DependencyProperty.Register("Radius", typeof(double), typeof(InsetShadow), new PropertyMetadata(0.0));

    static InsetShadow()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(InsetShadow), new FrameworkPropertyMetadata(typeof(InsetShadow)));
    }

    private T GetTemplateChild<T>(string name) where T : DependencyObject
    {
        if (GetTemplateChild(name) is not T child)
        {
            throw new NullReferenceException(name);
        }

        return child;
    }

    private Rectangle _rectangle = null!;
    private RectangleGeometry _geometry = null!;

    public override void OnApplyTemplate()
    {
        // Width and Height are NaN when not set explicitly, and NaN passes through unchanged.
        // Width 100 gives 98, while a Width of 2 or less is kept as it is.
        double width = Width;
        double height = Height;

        if (!double.IsNaN(Width) && Width > 2.0)
        {
            width -= 2.0;
        }

        if (!double.IsNaN(Height) && Height > 2.0)
        {
            height -= 2.0;
        }

        _rectangle = GetTemplateChild<Rectangle>("Rectangle");
        _rectangle.RadiusX = Radius;
        _rectangle.RadiusY = Radius;
        _rectangle.Width = width;
        _rectangle.Height = height;
        _rectangle.ClipToBounds = true;

        // Given the same origin, size and radii as the rectangle, the geometry follows the same
        // outline. For example, Width 100, Height 40 and Radius 6 give Rect(0, 0, 98, 38) with
        // radii 6.
        _geometry = GetTemplateChild<RectangleGeometry>("Geometry");
        _geometry.Rect = new Rect(0, 0, width, height);
        _geometry.RadiusX = _rectangle.RadiusX;
        _geometry.RadiusY = _rectangle.RadiusY;

        GotoVisualState(false);

        // IsVisible can change while Visibility does not, for example when a parent is collapsed;
        // the state is still chosen from this control's own Visibility.
        IsVisibleChanged += InsetShadow_IsVisibleChanged;
    }

    private void InsetShadow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        GotoVisualState(false);
    }

    public Brush Stroke
    {
        get { return (Brush)GetValue(StrokeProperty); }
        set { SetValue(StrokeProperty, value); }
    }

    public Brush Fill
    {
        get { return (Brush)GetValue(FillProperty); }
        set { SetValue(FillProperty, value); }
    }

    public double StrokeThickness
    {
        get { return (double)GetValue(StrokeThicknessProperty); }
        set { SetValue(StrokeThicknessProperty, value); }
    }

    public double Radius
    {
        get { return (double)GetValue(RadiusProperty); }
        set { SetValue(RadiusProperty, value); }
    }

    /// <summary>
    /// Both callers pass false. Outside the designer, BeginInvoke queues the switch so that it runs
    /// after the current work, such as applying the template; in the designer it runs at once.
    /// </summary>
    private void GotoVisualState(bool useTransitions)
    {
        Action action = () =>
        {
            string stateName = Visibility == Visibility.Visible ? VisibleName : NotVisibleName;
            VisualStateManager.GoToState(this, stateName, useTransitions);
        };
        

        if (DesignerProperties.GetIsInDesignMode(this))
        {
            action();
        }
        else
        {
            Dispatcher.BeginInvoke(action);
        }
    }

    public const string VisibleStatesGroupName = "VisibleStates";
    public const string VisibleName = "Visible";
    public const string NotVisibleName = "NotVisisble";
}
