/*
 * A splash window whose text SetMessage replaces while it is shown.
 */
using System.Windows;

namespace WeldaVio.Windows
{
  public partial class SplashWindow
  {
    public SplashWindow()
    {
      InitializeComponent();
    }
    public void SetMessage(string message)
    {
      SplashText.Text = message;
    }
  }
}
