/*
 * Wraps a TextBox taken from the control template under the name "Content" and exposes hint,
 * floating-label, error and brush settings as dependency properties for the template to bind to.
 * OnApplyTemplate fetches the inner TextBox and hooks its text changes. Each change updates
 * IsContentNullOrEmpty and is re-raised through ContentChanged. Focus given to the control is
 * handed on to the inner TextBox. Content and ClearContent act on the inner TextBox directly, so
 * before the template is applied Content reads as "" and writes to it are dropped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WeldaVio.Xaml.Elements;

public class FloatingHintTextBox : Control
{
    /// <summary>
    /// Assigned only in OnApplyTemplate, so it is null until then despite the initializer; that is
    /// why Content and ClearContent test it for null.
    /// </summary>
    private TextBox _content = null!;

    public static readonly DependencyProperty HintProperty =
        DependencyProperty.Register("Hint", typeof(string), typeof(FloatingHintTextBox), new PropertyMetadata(""));

    public static readonly DependencyProperty UseFloatingProperty =
        DependencyProperty.Register("UseFloating", typeof(bool), typeof(FloatingHintTextBox), new PropertyMetadata(false));

    /// <summary>
    /// The CLR setters of FloatingScale and FloatingOffset are private, so code outside the class
    /// only gets these registered defaults unless it sets the value through the public property
    /// identifiers.
    /// </summary>
    public static readonly DependencyProperty FloatingScaleProperty =
        DependencyProperty.Register("FloatingScale", typeof(double), typeof(FloatingHintTextBox), new PropertyMetadata(0.7));

    public static readonly DependencyProperty FloatingOffsetProperty =
        DependencyProperty.Register("FloatingOffset", typeof(Point), typeof(FloatingHintTextBox), new PropertyMetadata(new Point(1, -15)));

    public static readonly DependencyProperty HasErrorProperty =
        DependencyProperty.Register("HasError", typeof(bool), typeof(FloatingHintTextBox), new PropertyMetadata(false));

    public static readonly DependencyProperty ErrorMessageProperty =
        DependencyProperty.Register("ErrorMessage", typeof(string), typeof(FloatingHintTextBox), new PropertyMetadata(""));

    /// <summary>
    /// Defaults to true, which matches an empty box before any TextChanged has fired.
    /// </summary>
    public static readonly DependencyProperty IsContentNullOrEmptyProperty =
        DependencyProperty.Register("IsContentNullOrEmpty", typeof(bool), typeof(FloatingHintTextBox), new PropertyMetadata(true));

    public static readonly DependencyProperty FieldActiveBrushProperty =
        DependencyProperty.Register("FieldActiveBrush", typeof(Brush), typeof(FloatingHintTextBox), new PropertyMetadata(null));

    public static readonly DependencyProperty FieldNotActiveBrushProperty =
        DependencyProperty.Register("FieldNotActiveBrush", typeof(Brush), typeof(FloatingHintTextBox), new PropertyMetadata(null));

    public static readonly DependencyProperty ErrorBrushProperty =
        DependencyProperty.Register("ErrorBrush", typeof(Brush), typeof(FloatingHintTextBox), new PropertyMetadata(null));

    public static readonly DependencyProperty UnderlineBrushProperty =
        DependencyProperty.Register("UnderlineBrush", typeof(Brush), typeof(FloatingHintTextBox), new PropertyMetadata(null));

    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.Register("IsActive", typeof(bool), typeof(FloatingHintTextBox), new PropertyMetadata(false));

    static FloatingHintTextBox()
    {
        // Makes WPF look up the default style keyed by this type; that style must supply the
        // template with the "Content" part.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FloatingHintTextBox), new FrameworkPropertyMetadata(typeof(FloatingHintTextBox)));
    }

    public event EventHandler<TextChangedEventArgs>? ContentChanged;

    public override void OnApplyTemplate()
    {
        // Throws with the name "Content" when the template has no TextBox part of that name.
        _content = GetTemplateChild<TextBox>("Content");

        _content.TextChanged += TextChanged;
        // Re-raises the change with this control as sender, so subscribers see the
        // FloatingHintTextBox rather than the inner TextBox.
        _content.TextChanged += delegate (object sender, TextChangedEventArgs e)
        {
            ContentChanged?.Invoke(this, e);
        };
        // When the control itself receives focus, keyboard focus is moved into the inner TextBox
        // so that typing reaches it.
        GotFocus += FloatingHintTextBox_GotFocus;
    }

    private void FloatingHintTextBox_GotFocus(object sender, RoutedEventArgs e)
    {
        System.Windows.Input.Keyboard.Focus(_content);
    }

    /// <summary>
    /// Returns the named template part cast to T; a missing part and a part of another type both
    /// end in the same exception, carrying the part name.
    /// </summary>
    private T GetTemplateChild<T>(string name) where T : DependencyObject
    {
        if (GetTemplateChild(name) is not T child)
        {
            throw new NullReferenceException(name);
        }

        return child;
    }

    private void TextChanged(object sender, TextChangedEventArgs e)
    {
        // A sender that is not a TextBox yields null, which counts as empty. Typing "a" into an
        // empty box sets false, and deleting it again sets true.
        IsContentNullOrEmpty = string.IsNullOrEmpty((sender as TextBox)?.Text); ;
    }

    /// <summary>
    /// This is a plain CLR property, not a dependency property, so it cannot be a binding target
    /// and raises no change notification; ContentChanged reports edits instead.
    /// </summary>
    public string Content
    {
        get
        {
            return _content?.Text ?? "";
        }
        set
        {
            if (_content is not null)
            {
                _content.Text = value;
            }
        }
    }

    public string Hint
    {
        get { return (string)GetValue(HintProperty); }
        set { SetValue(HintProperty, value); }
    }

    public bool UseFloating
    {
        get { return (bool)GetValue(UseFloatingProperty); }
        set { SetValue(UseFloatingProperty, value); }
    }

    public double FloatingScale
    {
        get { return (double)GetValue(FloatingScaleProperty); }
        private set { SetValue(FloatingScaleProperty, value); }
    }

    public Point FloatingOffset
    {
        get { return (Point)GetValue(FloatingOffsetProperty); }
        private set { SetValue(FloatingOffsetProperty, value); }
    }

    public bool HasError
    {
        get { return (bool)GetValue(HasErrorProperty); }
        set { SetValue(HasErrorProperty, value); }
    }

    public string ErrorMessage
    {
        get { return (string)GetValue(ErrorMessageProperty); }
        set { SetValue(ErrorMessageProperty, value); }
    }

    public bool IsContentNullOrEmpty
    {
        get { return (bool)GetValue(IsContentNullOrEmptyProperty); }
        set { SetValue(IsContentNullOrEmptyProperty, value); }
    }

    public Brush FieldActiveBrush
    {
        get { return (Brush)GetValue(FieldActiveBrushProperty); }
        set { SetValue(FieldActiveBrushProperty, value); }
    }

    public Brush FieldNotActiveBrush
    {
        get { return (Brush)GetValue(FieldNotActiveBrushProperty); }
        set { SetValue(FieldNotActiveBrushProperty, value); }
    }

    public Brush ErrorBrush
    {
        get { return (Brush)GetValue(ErrorBrushProperty); }
        set { SetValue(ErrorBrushProperty, value); }
    }
    
    public Brush UnderlineBrush
    {
        get { return (Brush)GetValue(UnderlineBrushProperty); }
        set { SetValue(UnderlineBrushProperty, value); }
    }

    public bool IsActive
    {
        get { return (bool)GetValue(IsActiveProperty); }
        set { SetValue(IsActiveProperty, value); }
    }

    /// <summary>
    /// Clearing a box that holds text raises TextChanged, which sets IsContentNullOrEmpty to true
    /// and fires ContentChanged; before the template is applied the call does nothing.
    /// </summary>
    public void ClearContent()
    {
        if (_content is not null)
        {
            _content.Text = "";
        }
    }
}
