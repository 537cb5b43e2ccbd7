using System;

using WeldaVio.GarveTec_API;

namespace WeldaVio
{
    /// <summary>
    /// Event data that carries user information.
    /// </summary>
    public class UserEventArgs : EventArgs
    {
        public UserInfo UserInfo { get; set; }
    }
}
