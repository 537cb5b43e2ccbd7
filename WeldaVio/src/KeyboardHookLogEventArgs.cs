using System;

namespace WeldaVio
{
  /// <summary>
  /// Carries one log message, fixed at construction.
  /// </summary>
  public class KeyboardHookLogEventArgs : EventArgs
  {
    public string Message;

    public KeyboardHookLogEventArgs(string  message)
    {
      Message = message;
    }
  }
}
