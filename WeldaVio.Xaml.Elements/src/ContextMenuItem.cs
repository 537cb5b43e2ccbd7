using System.Windows;
using System.Windows.Controls;

namespace WeldaVio.Xaml.Elements;

/// <summary>
/// Each name must match a visual state in the template, because the state is chosen by ToString.
/// Renaming a value loses its state.
/// </summary>
public enum ContextMenuItemIconStates
{
    Default,
    Loading,
    Ticked,
    Unticked,
    Error,
    Checked,
    None
}

/// <summary>
/// One entry of the toolbar's context menus: an icon that shows the entry's state (a tick box,
/// a check mark, loading or error) beside its content. Each state is a visual state of the
/// template, named as the enum value.
/// </summary>
[TemplateVisualState(GroupName = "IconStates", Name = nameof(ContextMenuItemIconStates.Default))]
[TemplateVisualState(GroupName = "IconStates", Name = nameof(ContextMenuItemIconStates.Loading))]
[TemplateVisualState(GroupName = "IconStates", Name = nameof(ContextMenuItemIconStates.Ticked))]
[TemplateVisualState(GroupName = "IconStates", Name = nameof(ContextMenuItemIconStates.Unticked))]
[TemplateVisualState(GroupName = "IconStates", Name = nameof(ContextMenuItemIconStates.Error))]
[TemplateVisualState(GroupName = "IconStates", Name = nameof(ContextMenuItemIconStates.Checked))]
[TemplateVisualState(GroupName = "IconStates", Name = nameof(ContextMenuItemIconStates.None))]
public class ContextMenuItem : Control
{
    public static readonly DependencyProperty MenuItemContentProperty =
        DependencyProperty.Register("MenuItemContent", typeof(object), typeof(ContextMenuItem), new PropertyMetadata(null));

    public static readonly DependencyProperty IconStateProperty =
        DependencyProperty.Register("IconState", typeof(ContextMenuItemIconStates), typeof(ContextMenuItem),
            new PropertyMetadata(ContextMenuItemIconStates.Default, (d, e) => ((ContextMenuItem)d).GoToIconState()));

    public object MenuItemContent
    {
        get { return GetValue(MenuItemContentProperty); }
        set { SetValue(MenuItemContentProperty, value); }
    }

    public ContextMenuItemIconStates IconState
    {
        get { return (ContextMenuItemIconStates)GetValue(IconStateProperty); }
        set { SetValue(IconStateProperty, value); }
    }

    static ContextMenuItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ContextMenuItem), new FrameworkPropertyMetadata(typeof(ContextMenuItem)));
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // A state set before the template existed is applied now.
        GoToIconState();
    }

    private void GoToIconState()
    {
        // false: the state changes without transition animations.
        VisualStateManager.GoToState(this, IconState.ToString(), false);
    }
}
