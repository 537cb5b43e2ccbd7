using System;
using System.Globalization;
using System.Threading;

namespace WeldaVio.Readers
{
  /// <summary>
  /// Meant for a using block on one thread. It switches CurrentCulture to en-US and restores the
  /// previous culture on Dispose. CurrentUICulture is left unchanged.
  /// </summary>
  class UILanguageHelper : IDisposable
  {
    private CultureInfo _currentCulture;

    public UILanguageHelper()
    {
      _currentCulture = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
    }

    public void Dispose()
    {
      Thread.CurrentThread.CurrentCulture = _currentCulture;
    }
  }
}
