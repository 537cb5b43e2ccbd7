/*
 * Exposes the shared FlowDirectionManager.FlowDirection as a bindable Value and raises
 * PropertyChanged for Value each time the manager reports a change, so bindings read the new
 * direction.
 */
using System.ComponentModel;
using System.Windows;

namespace WeldaVio.Xaml.Elements.MarkupExtensions;

public class FlowDirectionData : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public FlowDirection Value
    {
        get { return FlowDirectionManager.FlowDirection; }
    }

    public FlowDirectionData()
    {
        FlowDirectionManager.FlowDirectionChanged += (sender, e) =>
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
        };
    }
}
