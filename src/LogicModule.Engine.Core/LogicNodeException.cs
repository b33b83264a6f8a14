/*
 * A base exception for errors tied to a logic node, holding an optional node name. The name is
 * serialized under the "Node" key and restored by the serialization constructor.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [Serializable]
    public class LogicNodeException : Exception
    {
        public LogicNodeException()
        {
        }

        public LogicNodeException(string message)
            : base(message)
        {
        }

        public LogicNodeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public LogicNodeException(string message, string node)
            : base(message)
        {
            this.Node = node;
        }

        protected LogicNodeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads back the entry written by GetObjectData, so a null Node round-trips as null.
            this.Node = info.GetString("Node");
        }

        public string Node { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Node", this.Node);
        }
    }
}
