using System;
using WeldaVio.GarveTec_API;

namespace WeldaVio
{
  /// <summary>
  /// UserInfo is settable and stays null until assigned.
  /// </summary>
  public class UserEventArgs : EventArgs
  {
    public UserInfo UserInfo { get; set; }
  }
}
