using System;

namespace WeldaVio
{
  /// <summary>
  /// Carries a State value to event handlers.
  /// </summary>
  public class StateEventArgs : EventArgs
  {
    /// <summary>
    /// The state is fixed at construction and cannot be replaced afterwards.
    /// </summary>
    private readonly State _state;

    public StateEventArgs(State state)
    {
      _state = state;
    }

    public State State
    {
      get { return _state; }
    }
  }
}
