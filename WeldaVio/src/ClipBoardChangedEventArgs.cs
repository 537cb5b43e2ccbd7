using System;

namespace WeldaVio {
  /// <summary>
  /// Text is set after construction rather than passed in.
  /// </summary>
  public class ClipBoardChangedEventArgs : EventArgs {
    public string Text { get; set; }
  }
}
