using System;
using System.Windows;
using WeldaVio.Xaml.Elements.Translation;

namespace WeldaVio.Xaml.Elements.MarkupExtensions;

/// <summary>
/// The flow direction of the current culture: right to left for cultures such as Arabic.
/// </summary>
public static class FlowDirectionManager
{
    public static event EventHandler? FlowDirectionChanged;

    public static FlowDirection FlowDirection
    {
        get { return TranslationManager.Current.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }
    }

    static FlowDirectionManager()
    {
        TranslationManager.Current.CultureChanged += (sender, e) => FlowDirectionChanged?.Invoke(null, EventArgs.Empty);
    }
}
