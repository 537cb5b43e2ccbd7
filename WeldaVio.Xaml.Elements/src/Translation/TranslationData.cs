/*
 * Gives a binding the translated text for one key. Value asks TranslationManager.Current to
 * translate the key on every read. A weak culture-changed listener raises PropertyChanged for
 * Value, so bindings read it again. The listener is added in the constructor and removed in the
 * finalizer, and the weak registration lets an instance be collected while it is still subscribed.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace WeldaVio.Xaml.Elements.Translation;

public class TranslationData : IWeakEventListener, INotifyPropertyChanged
{
    private readonly string _key;

    public TranslationData(string key)
    {
        _key = key;
        CultureChangedEventManager.AddListener(TranslationManager.Current, this);
    }

    ~TranslationData()
    {
        CultureChangedEventManager.RemoveListener(TranslationManager.Current, this);
    }

    public object Value
    {
        get { return TranslationManager.Current.Translate(_key); }
    }

    #region IWeakEventListener Implementation

    public bool ReceiveWeakEvent(Type managerType, object? sender, EventArgs e)
    {
        if (managerType == typeof(CultureChangedEventManager))
        {
            OnLanguageChanged(sender, e);
            return true;
        }

        // Returning false tells the weak event manager that this listener did not handle the
        // event.
        return false;
    }

    #endregion

    #region Private Functions

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
    }
    #endregion

    #region INotifyPropertyChanged implementation
    public event PropertyChangedEventHandler? PropertyChanged;
    #endregion
}
