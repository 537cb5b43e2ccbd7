using System;
using WeldaVio.GarveTec_API;

namespace WeldaVio
{
  /// <summary>
  /// Event data that carries user information.
  /// UserInfo is settable and stays null until assigned.
  /// </summary>
  public class UserEventArgs : EventArgs
  {
    public UserInfo UserInfo { get; set; }
  }
}
