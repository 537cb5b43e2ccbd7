/*
 * Switches a control between the Active and Inactive visual states of the ActivationStates group
 * according to IsActive, and HasError can also force the Active state. Applying the template jumps
 * to the matching state without animation. Later IsActive changes animate unless TransitionAssist
 * disables transitions for the element.
 */
using System.Windows;
using System.Windows.Controls;

namespace WeldaVio.Xaml.Elements;

[TemplateVisualState(Name = ActiveStateName, GroupName = "ActivationStates")]
[TemplateVisualState(Name = InactiveStateName, GroupName = "ActivationStates")]
public class Underline : Control
{
    public const string ActiveStateName = "Active";
    public const string InactiveStateName = "Inactive";

    public static readonly DependencyProperty HasErrorProperty =
        DependencyProperty.Register(name: nameof(HasError),
            propertyType: typeof(bool),
            ownerType: typeof(Underline),
            typeMetadata: new FrameworkPropertyMetadata(default(bool),
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(HasErrorCallback)));

    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.Register(name: nameof(IsActive),
            propertyType: typeof(bool),
            ownerType: typeof(Underline),
            typeMetadata: new FrameworkPropertyMetadata(default(bool),
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(IsActivePropertyChangedCallback)));

    public bool HasError
    {
        get { return (bool)GetValue(HasErrorProperty); }
        set { SetValue(HasErrorProperty, value); }
    }

    private static void HasErrorCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
        // Only the switch to true acts: the state jumps to Active without transitions. Setting
        // HasError back to false leaves the state as it is until IsActive changes or the template
        // is applied again.
        if ((bool)dependencyPropertyChangedEventArgs.NewValue == true)
        {
            ((Underline)dependencyObject).GoToActiveState();
        }
    }

    /// <summary>
    /// Transitions are used unless TransitionAssist.GetDisableTransitions returns true for this
    /// control.
    /// </summary>
    private static void IsActivePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
        ((Underline)dependencyObject).GotoVisualState(TransitionAssist.GetDisableTransitions(dependencyObject) == false);
    }

    public bool IsActive
    {
        get { return (bool)GetValue(IsActiveProperty); }
        set { SetValue(IsActiveProperty, value); }
    }

    static Underline()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Underline),
            new FrameworkPropertyMetadata(typeof(Underline)));
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Without transitions, so the initial look matches IsActive immediately.
        GotoVisualState(false);
    }

    private void GoToActiveState()
    {
        System.Windows.VisualStateManager.GoToState(this, ActiveStateName, false);
    }

    private void GotoVisualState(bool useTransitions)
    {
        System.Windows.VisualStateManager.GoToState(this, SelectStateName(), useTransitions);
    }

    /// <summary>
    /// Only IsActive decides; HasError is not consulted here. Any IsActive change or template
    /// reapply therefore returns an erroring underline to Inactive while IsActive is false.
    /// </summary>
    private string SelectStateName()
    {
        if (IsActive)
        {
            return ActiveStateName;
        }
        else
        {
            return InactiveStateName;
        }
    }
}
