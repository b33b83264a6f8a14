namespace LogicModule.GdsClient
{
    using System;

    /// <summary>
    /// Provides the exception of an error during the communication.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The exception is stored as given, and null is not rejected.
        /// </summary>
        public ErrorEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
