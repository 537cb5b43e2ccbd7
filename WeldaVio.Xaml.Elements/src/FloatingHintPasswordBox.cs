/*
 * A templated WPF control that wraps a PasswordBox taken from its template part named "Content",
 * and exposes a hint, an error state and brushes as dependency properties. OnApplyTemplate finds
 * the inner box and wires its events. Focus given to the outer control is passed on to the inner
 * box, and keyboard focus on the inner box clears the password while HasError is set. Each
 * password edit resets HasError, recomputes IsPasswordNullOrEmpty and re-raises PasswordChanged
 * from this control. Password and the focus forwarding rely on OnApplyTemplate having run first,
 * because the inner box is only assigned there.
 */
namespace WeldaVio.Xaml.Elements;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

public class FloatingHintPasswordBox : Control {
    /// <summary>
    /// Null until OnApplyTemplate assigns it from the template.
    /// </summary>
    private PasswordBox _passwordBox;

    /// <summary>
    /// Reads straight from the inner box, so reading it before OnApplyTemplate has assigned
    /// _passwordBox throws a NullReferenceException.
    /// </summary>
    public string Password => _passwordBox.Password;
    public event EventHandler<RoutedEventArgs> PasswordChanged;

    /// <summary>
    /// Throws if the template has no PasswordBox named "Content", so a broken template fails when
    /// the template is applied.
    /// </summary>
    public override void OnApplyTemplate() {
        _passwordBox = GetTemplateChild<PasswordBox>("Content");
        _passwordBox.GotKeyboardFocus += PasswordBox_GotKeyboardFocus;
        _passwordBox.PasswordChanged += OnPasswordChanged;
        GotFocus += FloatingHintPasswordBox_GotFocus;
    }

    /// <summary>
    /// Typed wrapper over the base lookup. It throws NullReferenceException with the part name as
    /// the message both when the part is absent and when it is not of type T.
    /// </summary>
    private T GetTemplateChild<T>(string name) where T : DependencyObject {
        if (GetTemplateChild(name) is not T d) throw new NullReferenceException(name);
        return d;
    }

    /// <summary>
    /// The null check makes this a no-op before the template is applied. When the text changes, the
    /// assignment fires OnPasswordChanged, which also clears HasError and sets
    /// IsPasswordNullOrEmpty to true.
    /// </summary>
    public void ClearContent() {
        if (_passwordBox != null) _passwordBox.Password = "";
    }

    /// <summary>
    /// Moves keyboard focus into the inner box when the outer control is tabbed to or clicked, so
    /// typing goes to the password field.
    /// </summary>
    private void FloatingHintPasswordBox_GotFocus(object sender, RoutedEventArgs e) {
        Keyboard.Focus(_passwordBox);
    }

    private void PasswordBox_GotKeyboardFocus(
        object    sender,
        KeyboardFocusChangedEventArgs e
    ) {
        // Focusing a field that shows an error wipes the rejected entry. That change runs
        // OnPasswordChanged, which turns HasError back off.
        if (HasError) _passwordBox.Password = "";
    }

    /// <summary>
    /// Points the default style key at this type, so the theme style supplying the "Content" part
    /// is applied.
    /// </summary>
    static FloatingHintPasswordBox() {
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(FloatingHintPasswordBox),
            new FrameworkPropertyMetadata(typeof(FloatingHintPasswordBox))
        );
    }

    #region public string Hint

    public static readonly DependencyProperty HintProperty =
        DependencyProperty.Register(
            nameof(Hint),
            typeof(string),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata("")
        );

    public string Hint {
        get => (string)GetValue(HintProperty);
        set => SetValue(HintProperty, value);
    }

    #endregion

    #region public bool IsPasswordNullOrEmpty

    /// <summary>
    /// Defaults to true to match an empty box. After an edit it is recomputed only in
    /// OnPasswordChanged, though the public setter lets callers overwrite it.
    /// </summary>
    public static readonly DependencyProperty IsPasswordNullOrEmptyProperty =
        DependencyProperty.Register(
            nameof(IsPasswordNullOrEmpty),
            typeof(bool),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata(true)
        );

    public bool IsPasswordNullOrEmpty {
        get => (bool)GetValue(IsPasswordNullOrEmptyProperty);
        set => SetValue(IsPasswordNullOrEmptyProperty, value);
    }

    #endregion

    #region public bool UseFloating

    public static readonly DependencyProperty UseFloatingProperty =
        DependencyProperty.Register(
            nameof(UseFloating),
            typeof(bool),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata(false)
        );

    public bool UseFloating {
        get => (bool)GetValue(UseFloatingProperty);
        set => SetValue(UseFloatingProperty, value);
    }

    #endregion

    #region public double FloatingScale

    /// <summary>
    /// Defaults to 0.7. The CLR setter is private, so outside code can change it only through the
    /// dependency property, for example from a style.
    /// </summary>
    public static readonly DependencyProperty FloatingScaleProperty =
        DependencyProperty.Register(
            nameof(FloatingScale),
            typeof(double),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata(.7)
        );

    public double FloatingScale {
        get => (double)GetValue(FloatingScaleProperty);
        private set => SetValue(FloatingScaleProperty, value);
    }

    #endregion

    #region public Point FloatingOffset

    /// <summary>
    /// Defaults to the point (1, -15). Like FloatingScale, it is settable from outside only through
    /// the dependency property.
    /// </summary>
    public static readonly DependencyProperty FloatingOffsetProperty =
        DependencyProperty.Register(
            nameof(FloatingOffset),
            typeof(Point),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata(new Point(1, -15))
        );

    public Point FloatingOffset {
        get => (Point)GetValue(FloatingOffsetProperty);
        private set => SetValue(FloatingOffsetProperty, value);
    }

    #endregion

    #region public bool HasError

    /// <summary>
    /// Set by callers. While it is true, the next keyboard focus on the inner box clears the
    /// password, and any password edit sets it back to false.
    /// </summary>
    public static readonly DependencyProperty HasErrorProperty =
        DependencyProperty.Register(
            nameof(HasError),
            typeof(bool),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata(false)
        );

    public bool HasError {
        get => (bool)GetValue(HasErrorProperty);
        set => SetValue(HasErrorProperty, value);
    }

    #endregion

    #region public string ErrorMessage

    public static readonly DependencyProperty ErrorMessageProperty =
        DependencyProperty.Register(
            nameof(ErrorMessage),
            typeof(string),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata("")
        );

    public string ErrorMessage {
        get => (string)GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }

    #endregion

    #region public Brush FieldActiveBrush

    public static readonly DependencyProperty FieldActiveBrushProperty =
        DependencyProperty.Register(
            nameof(FieldActiveBrush),
            typeof(Brush),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata(null)
        );

    public Brush FieldActiveBrush {
        get => (Brush)GetValue(FieldActiveBrushProperty);
        set => SetValue(FieldActiveBrushProperty, value);
    }

    #endregion

    #region public Brush FieldNotActiveBrush

    public static readonly DependencyProperty FieldNotActiveBrushProperty =
        DependencyProperty.Register(
            nameof(FieldNotActiveBrush),
            typeof(Brush),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata(null)
        );

    public Brush FieldNotActiveBrush {
        get => (Brush)GetValue(FieldNotActiveBrushProperty);
        set => SetValue(FieldNotActiveBrushProperty, value);
    }

    #endregion

    #region public Brush ErrorBrush

    public static readonly DependencyProperty ErrorBrushProperty =
        DependencyProperty.Register(
            nameof(ErrorBrush),
            typeof(Brush),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata(null)
        );

    public Brush ErrorBrush {
        get => (Brush)GetValue(ErrorBrushProperty);
        set => SetValue(ErrorBrushProperty, value);
    }

    #endregion

    #region public Brush UnderlineBrush

    public static readonly DependencyProperty UnderlineBrushProperty =
        DependencyProperty.Register(
            nameof(UnderlineBrush),
            typeof(Brush),
            typeof(FloatingHintPasswordBox),
            new PropertyMetadata(null)
        );

    public Brush UnderlineBrush {
        get => (Brush)GetValue(UnderlineBrushProperty);
        set => SetValue(UnderlineBrushProperty, value);
    }

    #endregion

    /// <summary>
    /// Clears the error and updates the empty flag before raising PasswordChanged, so subscribers
    /// already see the new state. The inner box's event args are passed on unchanged, with this
    /// control as the sender.
    /// </summary>
    private void OnPasswordChanged(object sender, RoutedEventArgs e) {
        HasError = false;
        IsPasswordNullOrEmpty = string.IsNullOrEmpty(_passwordBox.Password);
        PasswordChanged?.Invoke(this, e);
    }
}
