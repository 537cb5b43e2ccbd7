using System;

namespace WeldaVio.Windows.LoginWindows
{
    /// <summary>Why a sign-in window gave up: the service's error code or message.</summary>
    public class LoginFaildedEventArgs : EventArgs
    {
        public string ErrorMessage { get; private set; }

        public LoginFaildedEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }
    }
}
