/*
 * Extends ImageButton so that its icon state follows a checked flag. The new IsChecked setter
 * writes the base flag and sets IconState to Active when true and Normal when false, and leaving
 * the mouse restores that same icon state.
 */
using System.Windows;
using System.Windows.Input;

namespace WeldaVio.Xaml.Elements;
public class ToggleImageButton : ImageButton
{
    static ToggleImageButton()
    {
        // The style key is ImageButton, so this control reuses the base control's style rather
        // than a style of its own.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
    }

    public ToggleImageButton()
    {
        Click += (sender, e) =>
        {
            IsChecked = !IsChecked;
        };
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        IconState = IsChecked ? ImageButtonIconStates.Active : ImageButtonIconStates.Normal;
    }

    protected override void OnClick()
    {
        IsChecked = !IsChecked;

        base.OnClick();
    }

    public new bool IsChecked
    {
        get { return base.IsChecked; }
        set
        {
            base.IsChecked = value;
            IconState = value ? ImageButtonIconStates.Active : ImageButtonIconStates.Normal;
        }
    }
}
