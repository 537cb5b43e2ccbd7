/*
 * A templated icon button whose template supplies a VectorImage named "Icon" and a ToolTip named
 * "ToolTip". IconState drives the icon colour: its setter calls UpdateItemIconState, which writes
 * IconBrush, and the IconBrush setter passes the brush and IconSource on to the VectorImage. Mouse
 * enter, leave, press and release move the state between MouseOver, Active and a saved previous
 * state. A left press followed by a release on the control raises the bubbling Click event.
 * Changes to IsChecked, ToolTip, DisabledToolTip and IsEnabled update the state or the tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WeldaVio.Xaml.Elements;

public class ImageButton : Control
{
    /// <summary>
    /// Both parts stay null until OnApplyTemplate; methods that use them return early before that.
    /// </summary>
    private VectorImage _icon = null!;
    private ToolTip _toolTip = null!;

    /// <summary>
    /// The setter re-applies the brush even when the same state is assigned again.
    /// </summary>
    private ImageButtonIconStates _iconState;

    public ImageButtonIconStates IconState 
    {         
        get
        {
            return _iconState;
        }
        set
        {
            _iconState = value;
            // Before the template is applied this only records the state, and OnApplyTemplate
            // derives it again from IsChecked.
            UpdateItemIconState();
        }
    }

    private T GetTemplateChild<T>(string name) where T : DependencyObject
    {
        if (GetTemplateChild(name) is not T child)
        {
            throw new NullReferenceException(name);
        }

        return child;
    }

    public override void OnApplyTemplate()
    {
        _icon = GetTemplateChild<VectorImage>("Icon");
        // The icon's template is applied here, before the IconState assignment below routes a
        // brush into it through UpdateVectorImageSource.
        _icon.OnApplyTemplate();
        _toolTip = GetTemplateChild<ToolTip>("ToolTip");
        // Lets the tooltip switch between DisabledToolTip and ToolTip as the button is enabled or
        // disabled.
        IsEnabledChanged += ImageButton_IsEnabledChanged;

        // Default sets IconBrush to the first recorded brush, or to the DarkGreyBrush resource; a
        // button checked before its template came shows ActiveBrush.
        IconState = IsChecked ? ImageButtonIconStates.Active : ImageButtonIconStates.Default;
        UpdateToolTip();
    }

    /// <summary>
    /// ToolTip here is this class's string property, which hides the inherited one. DisabledToolTip
    /// wins only while disabled; otherwise ToolTip is shown if set. For example, a disabled button
    /// with only ToolTip set shows ToolTip, and an enabled button with only DisabledToolTip set
    /// collapses the tooltip.
    /// </summary>
    private void UpdateToolTip()
    {
        if (_toolTip is null)
        {
            return;
        }
        if (!IsEnabled && DisabledToolTip is not null)
        {
            _toolTip.Visibility = Visibility.Visible;
            _toolTip.Content = DisabledToolTip;
            return;
        }
        else if (ToolTip is not null)
        {
            _toolTip.Visibility = Visibility.Visible;
            _toolTip.Content = ToolTip;
            return;
        }

        _toolTip.Visibility = Visibility.Collapsed;
    }

    private void ImageButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        UpdateToolTip();
    }

    /// <summary>
    /// Before the template is applied only the value is stored. The icon receives it when
    /// OnApplyTemplate sets IconState, because that reassigns IconBrush, and the IconBrush setter
    /// passes IconSource along.
    /// </summary>
    public static readonly DependencyProperty IconSourceProperty =
        DependencyProperty.Register("IconSource", typeof(Viewbox), typeof(ImageButton), new PropertyMetadata(null));

    public Viewbox IconSource
    {
        get { return (Viewbox)GetValue(IconSourceProperty); }
        set 
        { 
            SetValue(IconSourceProperty, value);

            if (_icon is not null)
            {
                if (IconBrush is not null)
                {
                    _icon.UpdateVectorImageSource(value, IconBrush);
                }
                else
                {
                    _icon.UpdateVectorImageSource(value, null);
                }
            }
        }
    }

    /// <summary>
    /// Holds the first non-null IconBrush value, captured by IconBrushChangedCallback; the Default
    /// state restores it. This may be a state brush written by UpdateItemIconState, if no brush was
    /// set before the first state change.
    /// </summary>
    private Brush _initialIconBrush;
    /// <summary>
    /// With two-way binding by default, brush swaps made by state changes are pushed back to a
    /// bound source.
    /// </summary>
    public static readonly DependencyProperty IconBrushProperty =
        DependencyProperty.Register("IconBrush", typeof(Brush), typeof(ImageButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IconBrushChangedCallback));

    public Brush IconBrush
    {
        get { return (Brush)GetValue(IconBrushProperty); }
        set 
        { 
            SetValue(IconBrushProperty, value);

            if (_icon is not null)
            {
                if (IconSource is not null)
                {
                    _icon.UpdateVectorImageSource(IconSource, value);
                }
            }
        }
    }

    private static void IconBrushChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        ImageButton imageButton = (ImageButton)dependencyObject;
        // A null new value leaves the field null, so the next non-null brush is the one captured.
        if (imageButton._initialIconBrush == null)
        {
            imageButton._initialIconBrush = imageButton.IconBrush;
        }
    }

    public static readonly DependencyProperty MouseOverBrushProperty =
        DependencyProperty.Register("MouseOverBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

    public Brush MouseOverBrush
    {
        get { return (Brush)GetValue(MouseOverBrushProperty); }
        set { SetValue(MouseOverBrushProperty, value); }
    }

    public static readonly DependencyProperty ActiveBrushProperty =
        DependencyProperty.Register("ActiveBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

    public Brush ActiveBrush
    {
        get { return (Brush)GetValue(ActiveBrushProperty); }
        set { SetValue(ActiveBrushProperty, value); }
    }

    public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register("IsChecked", typeof(bool), typeof(ImageButton), new PropertyMetadata(false, CheckedChangedCallback));

    public bool IsChecked
    {
        get { return (bool)GetValue(IsCheckedProperty); }
        set { SetValue(IsCheckedProperty, value); }
    }

    public static void CheckedChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        ImageButton imageButton = (ImageButton)dependencyObject;
        // Checking shows ActiveBrush. Unchecking returns to the Default brush. It is also the state
        // that leaving the button restores, when the change comes while the mouse is over it.
        imageButton._prevState = imageButton.IconState = imageButton.IsChecked ? ImageButtonIconStates.Active : ImageButtonIconStates.Default;
    }

    public static readonly DependencyProperty ToolTipProperty =
        DependencyProperty.Register("ToolTip", typeof(string), typeof(ImageButton), new PropertyMetadata(null, ToolTipChanged));

    public string ToolTip
    {
        get { return (string)GetValue(ToolTipProperty); }
        set { SetValue(ToolTipProperty, value); }
    }

    private static void ToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ImageButton imageButton = (ImageButton)d;
        imageButton.UpdateToolTip();
    }

    public static readonly DependencyProperty DisabledToolTipProperty =
        DependencyProperty.Register("DisabledToolTip", typeof(string), typeof(ImageButton), new PropertyMetadata(null, DisabledToolTipChanged));

    public string DisabledToolTip
    {
        get { return (string)GetValue(DisabledToolTipProperty); }
        set { SetValue(DisabledToolTipProperty, value); }
    }

    private static void DisabledToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ImageButton imageButton = (ImageButton)d;
        imageButton.UpdateToolTip();
    }

    /// <summary>
    /// Default falls back to the "DarkGreyBrush" resource; FindResource throws if no such resource
    /// can be found. A null ActiveBrush or MouseOverBrush is assigned as null. None changes no
    /// brush and hides the icon only when it has a source.
    /// </summary>
    private void UpdateItemIconState()
    {
        if (_icon is null)
        {
            return;
        }

        switch (_iconState)
        {
            case ImageButtonIconStates.Default:
                IconBrush = _initialIconBrush ?? (Brush)FindResource("DarkGreyBrush");
                break;
            case ImageButtonIconStates.Active:
                IconBrush = ActiveBrush;
                break;
            case ImageButtonIconStates.MouseOver:
                IconBrush = MouseOverBrush;
                break;
            case ImageButtonIconStates.None:
                if (_icon?.Source is not null)
                {
                    _icon.Visibility = Visibility.Hidden;
                }
                break;
        }
    }

    /// <summary>
    /// The press marks _wasMouseDown, so the matching release on this control raises Click.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        IconState = ImageButtonIconStates.Active;
        _wasMouseDown = true;
        base.OnMouseLeftButtonDown(e);
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        IconState = ImageButtonIconStates.MouseOver;
        base.OnMouseLeftButtonUp(e);

        // Click is raised only after a press on this control, and only once, since the flag is
        // cleared right after.
        if (_wasMouseDown)
        {
            OnClick();
            _wasMouseDown = false;
        }
    }

    /// <summary>
    /// The event bubbles, so ancestors of the button can handle Click.
    /// </summary>
    private static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
        "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageButton));

    public event RoutedEventHandler Click
    {
        add { AddHandler(ClickEvent, value); }
        remove { RemoveHandler(ClickEvent, value); }
    }

    protected virtual void OnClick()
    {
        RaiseEvent(new RoutedEventArgs(ClickEvent, this));
    }

    /// <summary>
    /// Saved on mouse enter and restored on mouse leave; CheckedChangedCallback also overwrites it.
    /// </summary>
    private
    ImageButtonIconStates _prevState;
    /// <summary>
    /// Trace for an unchecked button: entering saves Default and shows MouseOver; a press shows
    /// Active; the release shows MouseOver and raises Click; leaving restores Default. A checked
    /// button saves and restores Active.
    /// </summary>
    protected override void OnMouseEnter(MouseEventArgs e)
    {
        _prevState = IconState;
        IconState = ImageButtonIconStates.MouseOver;
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        IconState = _prevState;
        base.OnMouseLeave(e);
    }

    bool _wasMouseDown = false;

    static ImageButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
    }
}
