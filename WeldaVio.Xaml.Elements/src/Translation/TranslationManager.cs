using System;
using System.Globalization;
using System.Resources;
using System.Windows;

namespace WeldaVio.Xaml.Elements.Translation;

/// <summary>
/// The culture that the controls show text in, and the translations of the program's keys.
/// Setting CurrentCulture raises CultureChanged, which TranslationData listens to weakly.
/// </summary>
public class TranslationManager
{
    public static TranslationManager Current { get; } = new TranslationManager();

    private CultureInfo _currentCulture = CultureInfo.CurrentUICulture;

    /// <summary>The program's translations; keys are shown as they are when it is not set.</summary>
    public ResourceManager? ResourceManager { get; set; }

    public event EventHandler? CultureChanged;

    public CultureInfo CurrentCulture
    {
        get { return _currentCulture; }
        set
        {
            if (Equals(_currentCulture, value))
                return;
            _currentCulture = value;
            CultureChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public object Translate(string key)
    {
        return ResourceManager?.GetString(key, _currentCulture) ?? key;
    }
}

/// <summary>
/// Delivers TranslationManager.CultureChanged to listeners without keeping them alive.
/// </summary>
public class CultureChangedEventManager : WeakEventManager
{
    public static void AddListener(TranslationManager source, IWeakEventListener listener)
    {
        CurrentManager.ProtectedAddListener(source, listener);
    }

    public static void RemoveListener(TranslationManager source, IWeakEventListener listener)
    {
        CurrentManager.ProtectedRemoveListener(source, listener);
    }

    private static CultureChangedEventManager CurrentManager
    {
        get
        {
            var manager = (CultureChangedEventManager)GetCurrentManager(typeof(CultureChangedEventManager));
            if (manager == null)
            {
                manager = new CultureChangedEventManager();
                SetCurrentManager(typeof(CultureChangedEventManager), manager);
            }
            return manager;
        }
    }

    protected override void StartListening(object source)
    {
        ((TranslationManager)source).CultureChanged += DeliverEvent;
    }

    protected override void StopListening(object source)
    {
        ((TranslationManager)source).CultureChanged -= DeliverEvent;
    }
}
