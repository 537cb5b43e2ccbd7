using System;

namespace WeldaVio
{
    /// <summary>
    /// Carries a State value to event handlers.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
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
