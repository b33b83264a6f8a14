namespace LogicModule.GdsClient
{
    using System;

    /// <summary>
    /// Provides the state the gds server announced.
    /// </summary>
    public class StateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Carries one StateChange to StateChanged handlers.
        /// </summary>
        public StateChangeEventArgs(StateChange state)
        {
            this.State = state;
        }

        public StateChange State { get; private set; }
    }
}
