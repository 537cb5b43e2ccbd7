/*
 * A templated control that shows a language flag with an optional label and arrow. While IsLoading
 * is true it swaps them for a loading image, and while IsChecked is true it draws an inset shadow.
 * Dependency property callbacks push values onto the named template parts but return early until
 * OnApplyTemplate has looked those parts up. OnApplyTemplate then replays the flag and loading
 * state set before it ran. UpdateToolTip chooses the tooltip text from IsEnabled, DisabledToolTip
 * and ToolTip, and runs again whenever any of the three changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace WeldaVio.Xaml.Elements;

public class LanguageButton : Control
{
    /// <summary>
    /// Template parts stay null until OnApplyTemplate runs; the callbacks test _flag or _shadow for
    /// null to tell whether the template has been applied yet.
    /// </summary>
    private InsetShadow _shadow;

    private VectorImage _flag;

    private Image _loading;

    private VectorImage _arrow;

    private ToolTip _toolTip;
    static LanguageButton()
    {
        // The flag source binds two-way by default, so a flag assigned inside the control, such as
        // the NoLanguage fallback in OnApplyTemplate, flows back to a bound source.
        LanguageButtonFlagSourceProperty =
           DependencyProperty.Register("LanguageButtonFlagSource", typeof(Viewbox), typeof(LanguageButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, LanguageButtonFlagSourceChangedCallback));

        IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(LanguageButton),
                new PropertyMetadata(false, IsLoadingChangedCallback));

        IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(LanguageButton),
                new PropertyMetadata(false, IsCheckedChangedCallback));

        ButtonArrowProperty =
           DependencyProperty.Register("ButtonArrow", typeof(Viewbox), typeof(LanguageButton),
               new PropertyMetadata(null));

        ToolTipProperty =
            DependencyProperty.Register("ToolTip", typeof(string), typeof(LanguageButton),
                new PropertyMetadata(null, ToolTipChanged));

        DisabledToolTipProperty =
            DependencyProperty.Register("DisabledToolTip", typeof(string), typeof(LanguageButton),
                new PropertyMetadata(null, DisabledToolTipChanged));

        // Points the default style at a Style keyed by this type, so the look and the named parts
        // this class looks up come from that style's template.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(LanguageButton), new FrameworkPropertyMetadata(typeof(LanguageButton)));
    }

    public override void OnApplyTemplate()
    {
        _shadow = GetTemplateChild<InsetShadow>("shadow");
        _flag = GetTemplateChild<VectorImage>("LanguageButtonFlag");
        _loading = GetTemplateChild<Image>("LanguageButtonLoading");
        _arrow = GetTemplateChild<VectorImage>("arrow");
        _arrow.OnApplyTemplate();
        _toolTip = GetTemplateChild<ToolTip>("ToolTip");

        // FindResource throws if no NoLanguage resource is in scope. A flag or loading state set
        // before the template came is shown now.
        if (LanguageButtonFlagSource == null)
            LanguageButtonFlagSource = FindResource("NoLanguage") as Viewbox;
        else
            _flag.UpdateVectorImageSource(LanguageButtonFlagSource);
        // Passing default args works because the callback reads IsLoading from the control itself,
        // not from the event args.
        if (IsLoading)
            IsLoadingChangedCallback(this, default);

        UpdateToolTip();

        // Loaded fires after layout, when ActualWidth and ActualHeight hold real sizes to give the
        // shadow.
        Loaded += LanguageButton_Loaded;
        IsEnabledChanged += LanguageButton_IsEnabledChanged;
    }

    /// <summary>
    /// Priority is: a disabled control with DisabledToolTip shows that text, otherwise ToolTip is
    /// shown if set, and with neither the part is collapsed. For example, with IsEnabled false,
    /// DisabledToolTip null and ToolTip "X", the tooltip shows "X".
    /// </summary>
    private void UpdateToolTip()
    {
        if (_toolTip == null) return;

        if (IsEnabled == false && DisabledToolTip != null)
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

    private void LanguageButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        UpdateToolTip();
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);
    }

    private void LanguageButton_Loaded(object sender, RoutedEventArgs e)
    {
        _shadow.Width = ActualWidth;
        _shadow.Height = ActualHeight;

        //only update ActualWidth or will be double increment.
        Width = ActualWidth;
        _shadow.ApplyTemplate();
    }

    /// <summary>
    /// Wraps the base lookup so that a missing or wrongly typed part fails at once with its name,
    /// instead of as a null access later.
    /// </summary>
    private T GetTemplateChild<T>(string name)
        where T : DependencyObject
    {
        if (GetTemplateChild(name) is not T child)
            throw new NullReferenceException(name);
        return child;
    }

    #region LanguageButtonFlagSource

    /// <summary>
    /// Holds the Viewbox whose drawing the flag part displays; a null value at template time is
    /// replaced by the NoLanguage resource.
    /// </summary>
    public Viewbox LanguageButtonFlagSource
    {
        get { return (Viewbox)GetValue(LanguageButtonFlagSourceProperty); }
        set { SetValue(LanguageButtonFlagSourceProperty, value); }
    }

    public static readonly DependencyProperty LanguageButtonFlagSourceProperty;

    /// <summary>
    /// Before the template is applied there is no _flag yet; OnApplyTemplate shows the flag then.
    /// </summary>
    private static void LanguageButtonFlagSourceChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var languageButton = (LanguageButton)dependencyObject;
        languageButton._flag?.UpdateVectorImageSource(languageButton.LanguageButtonFlagSource);
    }
    #endregion

    #region LanguageButtonLabelContent

    /// <summary>
    /// The text shown beside the flag, such as the language's short name.
    /// </summary>
    public object LanguageButtonLabelContent
    {
        get { return GetValue(LanguageButtonLabelContentProperty); }
        set { SetValue(LanguageButtonLabelContentProperty, value); }
    }

    public static readonly DependencyProperty LanguageButtonLabelContentProperty =
        DependencyProperty.Register("LanguageButtonLabelContent", typeof(object), typeof(LanguageButton), new PropertyMetadata(null));

    #endregion

    #region IsLoading

    public bool IsLoading
    {
        get { return (bool)GetValue(IsLoadingProperty); }
        set { SetValue(IsLoadingProperty, value); }
    }

    public static readonly DependencyProperty IsLoadingProperty;

    /// <summary>
    /// Like the flag callback, it waits for the template. When loading ends, the arrow comes back
    /// only if ButtonArrow is set.
    /// </summary>
    private static void IsLoadingChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var languageButton = (LanguageButton)obj;
        if (languageButton._flag == null) return;
        if (languageButton.IsLoading)
        {
            // After OnApplyTemplate has finished, _arrow and _loading are also non-null, because a
            // missing part throws there.
            languageButton._flag.Visibility = Visibility.Collapsed;
            languageButton._arrow.Visibility = Visibility.Collapsed;
            languageButton._loading.Visibility = Visibility.Visible;
        }
        else
        {
            languageButton._loading.Visibility = Visibility.Collapsed;
            languageButton._flag.Visibility = Visibility.Visible;
            languageButton._arrow.Visibility = languageButton.ButtonArrow == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
    #endregion

    #region IsChecked 
    public bool IsChecked
    {
        get { return (bool)GetValue(IsCheckedProperty); }
        set { SetValue(IsCheckedProperty, value); }
    }

    public static readonly DependencyProperty IsCheckedProperty;

    private static void IsCheckedChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var languageButton = (LanguageButton)obj;

        // A check change made before the template exists is not replayed, because OnApplyTemplate
        // restores only the flag and loading state.
        if (languageButton._shadow == null) return;

        if (languageButton.IsChecked == true)
        {
            // Uses the explicit Width and Height when they are set and falls back to the actual
            // size when they are NaN (auto), taking 2 off the height in both cases. For example,
            // Width NaN, ActualWidth 60 and Height 30 give a 60 by 28 shadow.
            languageButton._shadow.Width = double.IsNaN(languageButton.Width) ? languageButton.ActualWidth : languageButton.Width;
            languageButton._shadow.Height = double.IsNaN(languageButton.Height) ? languageButton.ActualHeight - 2 : languageButton.Height - 2;
            languageButton._shadow.ApplyTemplate();
            languageButton._shadow.Visibility = Visibility.Visible;
        }
        else
        {
            languageButton._shadow.Visibility = Visibility.Collapsed;
        }
    }
    #endregion

    #region ButtonArrow
    /// <summary>
    /// In this class it is only tested for null when loading ends, and a null arrow keeps the arrow
    /// part hidden.
    /// </summary>
    public Viewbox ButtonArrow
    {
        get { return (Viewbox)GetValue(ButtonArrowProperty); }
        set { SetValue(ButtonArrowProperty, value); }
    }

    public static readonly DependencyProperty ButtonArrowProperty;
    #endregion

    #region ToolTip 
    /// <summary>
    /// This string property hides the inherited FrameworkElement.ToolTip: it is registered as its
    /// own property named ToolTip on this type, and its text reaches the screen only through the
    /// template's ToolTip part.
    /// </summary>
    public string ToolTip
    {
        get { return (string)GetValue(ToolTipProperty); }
        set { SetValue(ToolTipProperty, value); }
    }

    public static readonly DependencyProperty ToolTipProperty;

    private static void ToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (LanguageButton)d;
        button.UpdateToolTip();
    }
    #endregion

    #region DisabledToolTip
    public string DisabledToolTip
    {
        get { return (string)GetValue(DisabledToolTipProperty); }
        set { SetValue(DisabledToolTipProperty, value); }
    }

    public static readonly DependencyProperty DisabledToolTipProperty;

    private static void DisabledToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var button = (LanguageButton)d;
        button.UpdateToolTip();
    }
    #endregion

    /// <summary>
    /// Same as assigning IsLoading directly, which triggers the callback that swaps the flag and
    /// the loading image.
    /// </summary>
    public void SetLoading(bool on)
    {
        if (on)
        {
            IsLoading = true;
        }
        else
        {
            IsLoading = false;
        }
    }
}
