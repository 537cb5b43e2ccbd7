using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WeldaVio.Xaml.Elements;

/// <summary>
/// Shows a copy of a vector drawing (a Viewbox resource), optionally with every shape filled in
/// one brush. A copy is shown because a resource element can have only one parent.
/// </summary>
public class VectorImage : ContentControl
{
    private Brush? _brush;

    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register("Source", typeof(Viewbox), typeof(VectorImage), new PropertyMetadata(null, (d, e) => ((VectorImage)d).Render()));

    public Viewbox Source
    {
        get { return (Viewbox)GetValue(SourceProperty); }
        set { SetValue(SourceProperty, value); }
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Render();
    }

    public void UpdateVectorImageSource(Viewbox source, Brush? brush = null)
    {
        _brush = brush;
        if (Source == source)
            Render();
        else
            Source = source;
    }

    private void Render()
    {
        if (Source == null)
        {
            Content = null;
            return;
        }

        var copy = (Viewbox)XamlReader.Parse(XamlWriter.Save(Source));
        if (_brush != null)
            Fill(copy, _brush);
        Content = copy;
    }

    private static void Fill(DependencyObject element, Brush brush)
    {
        if (element is Shape shape)
            shape.Fill = brush;
        foreach (var child in LogicalTreeHelper.GetChildren(element))
            if (child is DependencyObject dependencyObject)
                Fill(dependencyObject, brush);
    }
}
