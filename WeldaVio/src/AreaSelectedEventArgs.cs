using System;
using System.Drawing;

namespace WeldaVio
{
  /// <summary>
  /// Carries the cropped screenshot. The snipping tool keeps no reference to it after raising the
  /// event.
  /// </summary>
  public class AreaSelectedEventArgs : EventArgs {
    public Image Image;

    public AreaSelectedEventArgs(Image image) { Image = image; }
  }
}
