/*
 * A plain exception for logic runtime failures that adds no data beyond the message and inner
 * exception.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [Serializable]
    public class LogicRuntimeException : Exception
    {
        public LogicRuntimeException()
        {
        }

        public LogicRuntimeException(string message)
            : base(message)
        {
        }

        public LogicRuntimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// No extra fields exist, so the base class restores everything.
        /// </summary>
        protected LogicRuntimeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
