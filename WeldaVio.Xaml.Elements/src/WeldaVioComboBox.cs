using System.Windows;
using System.Windows.Controls;

namespace WeldaVio.Xaml.Elements;

/// <summary>
/// The program's drop-down list; its items are WeldaVioComboBoxItems.
/// </summary>
public class WeldaVioComboBox : ComboBox
{
    protected override DependencyObject GetContainerForItemOverride()
    {
        return new WeldaVioComboBoxItem();
    }

    protected override bool IsItemItsOwnContainerOverride(object item)
    {
        return item is WeldaVioComboBoxItem;
    }
}

public class WeldaVioComboBoxItem : ComboBoxItem
{
}
