/*
 * A plain exception for node package failures that adds no data beyond the message and inner
 * exception.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [Serializable]
    public class NodePackageException : Exception
    {
        public NodePackageException()
        {
        }

        public NodePackageException(string message)
            : base(message)
        {
        }

        public NodePackageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// No extra fields exist, so the base class restores everything.
        /// </summary>
        protected NodePackageException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
