/*
 * Builds a toolbar button from five named template parts (a vector icon, an animated loading
 * image, a vector arrow, an inset shadow and a tooltip), which OnApplyTemplate looks up and caches
 * in fields. Dependency property changes then drive those parts. IsChecked shows or hides the
 * inset shadow; ToolTip, DisabledToolTip and IsEnabled choose the tooltip text; ToggleIcon swaps
 * the icon and arrow for the loading image. Callbacks that can fire before the template exists
 * check the cached parts for null and skip their work, while SetIcon needs the template to have
 * been applied first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WeldaVio.Xaml.Elements;
public class ToolbarButton : Control
{
    /// <summary>
    /// Cached template parts are null until OnApplyTemplate runs, and non-null afterwards because
    /// the lookup throws for a missing part.
    /// </summary>
    private VectorImage? _icon;
    private GifImage? _iconLoading;
    private VectorImage? _arrow;
    private InsetShadow? _insetShadow;
    private ToolTip? _toolTip;

    public static readonly DependencyProperty ToolbarButtonIconProperty =
        DependencyProperty.Register(name: "ToolbarButtonIcon",
            propertyType: typeof(Viewbox),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(null));

    /// <summary>
    /// When null, the arrow part is collapsed on template apply and stays collapsed when ToggleIcon
    /// restores the normal icon.
    /// </summary>
    public static readonly DependencyProperty ButtonArrowProperty =
        DependencyProperty.Register(name: "ButtonArrow",
            propertyType: typeof(Viewbox),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(null));

    public static readonly DependencyProperty ToolbarButtonIconBrushProperty =
        DependencyProperty.Register(name: "ToolbarButtonIconBrush",
            propertyType: typeof(Brush),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(null));

    public static readonly DependencyProperty EnableIconToggleProperty =
        DependencyProperty.Register(name: "EnableIconToggle",
            propertyType: typeof(bool),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(false));

    /// <summary>
    /// Changes run IsCheckedChangedCallback, which shows or hides the inset shadow.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register(name: "IsChecked",
            propertyType: typeof(bool),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(false, IsCheckedChangedCallback));

    /// <summary>
    /// Read-only from outside: only ToggleIcon writes it, through the private setter.
    /// </summary>
    public static readonly DependencyProperty IsLoadingProperty =
        DependencyProperty.Register(name: "IsLoading",
            propertyType: typeof(bool),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(false));

    public static readonly DependencyProperty KeepIconOriginColorProperty =
        DependencyProperty.Register(name: "KeepIconOriginColor",
            propertyType: typeof(bool),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(false));

    /// <summary>
    /// Defaults to true; when false, the Loaded handler skips sizing the shadow and IsChecked
    /// changes never show it.
    /// </summary>
    public static readonly DependencyProperty UseShadowProperty =
        DependencyProperty.Register(name: "UseShadow",
            propertyType: typeof(bool),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(true));

    /// <summary>
    /// Changes re-run UpdateToolTip, which chooses between this text and DisabledToolTip.
    /// </summary>
    public static readonly DependencyProperty ToolTipProperty =
        DependencyProperty.Register(name: "ToolTip",
            propertyType: typeof(string),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(null, ToolTipChanged));

    /// <summary>
    /// The icon size defaults to 24 by 24 and is not read anywhere in this class.
    /// </summary>
    public static readonly DependencyProperty ToolbarButtonIconWidthProperty =
        DependencyProperty.Register(name: "ToolbarButtonIconWidth",
            propertyType: typeof(double),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(24d));

    public static readonly DependencyProperty ToolbarButtonIconHeightProperty =
        DependencyProperty.Register(name: "ToolbarButtonIconHeight",
            propertyType: typeof(double),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(24d));

    public static readonly DependencyProperty DisabledToolTipProperty =
        DependencyProperty.Register(name: "DisabledToolTip",
            propertyType: typeof(string),
            ownerType: typeof(ToolbarButton),
            typeMetadata: new PropertyMetadata(null, DisabledToolTipChanged));

    static ToolbarButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarButton),
                new FrameworkPropertyMetadata(typeof(ToolbarButton)));
    }

    /// <summary>
    /// Every part must be found before the handlers and visibility steps below run; each
    /// GetTemplateChild call throws if its part is missing or of another type.
    /// </summary>
    public override void OnApplyTemplate()
    {
        _icon = GetTemplateChild<VectorImage>("icon");
        _icon.OnApplyTemplate();
        _iconLoading = GetTemplateChild<GifImage>("IconLoading");
        _arrow = GetTemplateChild<VectorImage>("arrow");
        _arrow.OnApplyTemplate();
        _insetShadow = GetTemplateChild<InsetShadow>("shadow");
        _toolTip = GetTemplateChild<ToolTip>("ToolTip");

        // Subscribed here rather than in the constructor, so both handlers only run once the parts
        // are cached.
        Loaded += ToolbarButton_Loaded;
        IsEnabledChanged += ToolbarButton_IsEnabledChanged;

        // With toggling enabled, ToggleIcon(false) resets IsLoading to false, hides the loader and
        // restores the icon and arrow; otherwise only the loading image is hidden, leaving the
        // icon as the template shows it.
        if (EnableIconToggle)
            ToggleIcon(false);
        else
            _iconLoading.Visibility = Visibility.Collapsed;
        // Hides the arrow part when no arrow Viewbox is set.
        if (ButtonArrow == null)
            _arrow.Visibility = Visibility.Collapsed;

        // Sets the initial tooltip, because the property callbacks may have fired before _toolTip
        // existed and returned early.
        UpdateToolTip();
    }

    /// <summary>
    /// Picks the tooltip content by priority: DisabledToolTip when the button is disabled and that
    /// text is set, else ToolTip when set, else the part is collapsed. For example, a disabled
    /// button with only ToolTip set shows ToolTip, and an enabled button with both set shows
    /// ToolTip.
    /// </summary>
    private void UpdateToolTip()
    {
        if (_toolTip == null)
            return;

        if (!IsEnabled && DisabledToolTip != null)
        {
            _toolTip.Visibility = Visibility.Visible;
            _toolTip.Content = DisabledToolTip;
            return;
        }

        if (ToolTip != null)
        {
            _toolTip.Visibility = Visibility.Visible;
            _toolTip.Content = ToolTip;
            return;
        }

        _toolTip.Visibility = Visibility.Collapsed;
    }

    private void ToolbarButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        UpdateToolTip();
    }

    private void ToolbarButton_Loaded(object sender, RoutedEventArgs e)
    {
        if (!UseShadow)
            return;

        // Sizes the shadow to the rendered size and pins Width to ActualWidth, so a later
        // IsChecked change sees a fixed Width instead of NaN and computes the shadow from it.
        _insetShadow.Width = this.ActualWidth;
        _insetShadow.Height = this.ActualHeight;
        this.Width = this.ActualWidth;
        _insetShadow.ApplyTemplate();
    }

    /// <summary>
    /// Returns the named part cast to T. It throws NullReferenceException carrying the part name if
    /// the template has no such part or the part is not a T, so a template lacking a part fails in
    /// OnApplyTemplate.
    /// </summary>
    private T GetTemplateChild<T>(string name) where T : DependencyObject
    {
        var templateChild = GetTemplateChild(name) as T;
        if (templateChild is null)
        {
            throw new System.NullReferenceException(name);
        }
        return templateChild;
    }

    public Viewbox ToolbarButtonIcon
    {
        get { return (Viewbox)GetValue(ToolbarButtonIconProperty); }
        set { SetValue(ToolbarButtonIconProperty, value); }
    }
    public Viewbox ButtonArrow
    {
        get { return (Viewbox)GetValue(ButtonArrowProperty); }
        set { SetValue(ButtonArrowProperty, value); }
    }
    public Brush ToolbarButtonIconBrush
    {
        get { return (Brush)GetValue(ToolbarButtonIconBrushProperty); }
        set { SetValue(ToolbarButtonIconBrushProperty, value); }
    }
    public bool EnableIconToggle
    {
        get { return (bool)GetValue(EnableIconToggleProperty); }
        set { SetValue(EnableIconToggleProperty, value); }
    }
    public bool IsChecked
    {
        get { return (bool)GetValue(IsCheckedProperty); }
        set { SetValue(IsCheckedProperty, value); }
    }

    private static void IsCheckedChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var toolbarButton = (ToolbarButton)obj;

        // Ignores the change before the template is applied or when shadows are off; a checked
        // state set earlier is not applied by this callback.
        if (toolbarButton._insetShadow == null || !toolbarButton.UseShadow)
            return;

        if (toolbarButton.IsChecked)
        {
            // The shadow is 2 units smaller than the button in each direction. It uses the set
            // size unless that is unset (NaN) or 0, in which case it uses the rendered size. For
            // example, Width NaN with ActualWidth 40 gives 38, and Width 32 gives 30.
            toolbarButton._insetShadow.Width = double.IsNaN(toolbarButton.Width) || toolbarButton.Width == 0 ? toolbarButton.ActualWidth - 2 : toolbarButton.Width - 2;
            toolbarButton._insetShadow.Height = double.IsNaN(toolbarButton.Height) || toolbarButton.Height == 0 ? toolbarButton.ActualHeight - 2 : toolbarButton.Height - 2;
            toolbarButton._insetShadow.ApplyTemplate();
            toolbarButton._insetShadow.Visibility = Visibility.Visible;
        }
        else
        {
            toolbarButton._insetShadow.Visibility = Visibility.Collapsed;
        }
    }
    public bool IsLoading
    {
        get { return (bool)GetValue(IsLoadingProperty); }
        private set { SetValue(IsLoadingProperty, value); }
    }
    public bool KeepIconOriginColor
    {
        get { return (bool)GetValue(KeepIconOriginColorProperty); }
        set { SetValue(KeepIconOriginColorProperty, value); }
    }
    public bool UseShadow
    {
        get { return (bool)GetValue(UseShadowProperty); }
        set { SetValue(UseShadowProperty, value); }
    }

    public string? ToolTip
    {
        get { return (string)GetValue(ToolTipProperty); }
        set { SetValue(ToolTipProperty, value); }
    }

    public double ToolbarButtonIconWidth
    {
        get { return (double)GetValue(ToolbarButtonIconWidthProperty); }
        set { SetValue(ToolbarButtonIconWidthProperty, value); }
    }

    public double ToolbarButtonIconHeight
    {
        get { return (double)GetValue(ToolbarButtonIconHeightProperty); }
        set { SetValue(ToolbarButtonIconHeightProperty, value); }
    }

    private static void ToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ToolbarButton)d).UpdateToolTip();
    }

    public string? DisabledToolTip
    {
        get { return (string)GetValue(DisabledToolTipProperty); }
        set { SetValue(DisabledToolTipProperty, value); }
    }

    private static void DisabledToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ToolbarButton)d).UpdateToolTip();
    }

    public void ToggleIcon(bool enableLoading = false)
    {
        // Loading only turns on when requested and not already on, so ToggleIcon(true) alternates:
        // the first call from idle shows the loader and a second call restores the icon.
        // ToggleIcon(false) always restores the icon.
        IsLoading = enableLoading && !IsLoading;

        if (IsLoading)
        {
            if (this._icon != null)
            {
                this._icon.Visibility = Visibility.Collapsed;
            }
            if (this._arrow != null)
            {
                this._arrow.Visibility = Visibility.Collapsed;
            }
            if (this._iconLoading != null)
            {
                this._iconLoading.Visibility = Visibility.Visible;
            }
        }
        else
        {
            if (this._iconLoading != null)
            {
                this._iconLoading.Visibility = Visibility.Collapsed;
            }
            if (this._icon != null)
            {
                this._icon.Visibility = Visibility.Visible;
            }
            if (this._arrow != null)
            {
                // The arrow reappears only if an arrow Viewbox is set, matching the check in
                // OnApplyTemplate.
                this._arrow.Visibility = (ButtonArrow == null) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// Replaces the icon part's source and reapplies its template. Call it only after
    /// OnApplyTemplate, because _icon is null until then.
    /// </summary>
    public void SetIcon(Viewbox view)
    {
        _icon.Source = view;
        _icon.ApplyTemplate();
    }
}
