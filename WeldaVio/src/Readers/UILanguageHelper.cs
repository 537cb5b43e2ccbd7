using System;
using System.Globalization;
using System.Threading;

namespace WeldaVio.Readers
{
  /// <summary>
  /// Switches the current thread's culture to en-US for the lifetime of a using block. Dispose
  /// restores the previous culture, so it must be called on the same thread.
  /// CurrentUICulture is left unchanged.
  /// </summary>
  internal class UILanguageHelper : IDisposable
  {
    private CultureInfo _currentCulture;

    public UILanguageHelper()
    {
      _currentCulture = Thread.CurrentThread.CurrentCulture;

      // Lets change the current culture to a culture with English UI labels
      Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
    }

    public void Dispose()
    {
      Thread.CurrentThread.CurrentCulture = _currentCulture;
    }
  }
}
