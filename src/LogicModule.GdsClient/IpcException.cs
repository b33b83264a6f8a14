/*
 * Exception raised for IPC protocol errors, with a constructor that formats its message from a
 * template and arguments.
 */
namespace LogicModule.GdsClient
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;

    [Serializable]
    public class IpcException : Exception
    {
        public IpcException()
        {
        }

        public IpcException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Parse uses this overload with a resource template and the received text as the single
        /// argument, formatted with invariant culture.
        /// </summary>
        public IpcException(string message, params object[] parameters)
            : base(string.Format(CultureInfo.InvariantCulture, message, parameters))
        {
        }

        public IpcException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected IpcException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
