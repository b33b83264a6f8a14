/*
 * An exception for graph runtime failures that can carry an optional Location made of page, node
 * and port. Serialization writes a presence flag and then the three parts. The serialization
 * constructor reads the parts back only when the flag is set.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using LogicModule.Engine.Core.Interfaces;

    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification = "The location is required.")]
    public class GraphRuntimeException : Exception
    {
        public GraphRuntimeException()
        {
        }

        public GraphRuntimeException(Location location, string message)
            : base(message)
        {
            this.Location = location;
        }

        public GraphRuntimeException(Location location, string message, Exception innerException)
            : base(message, innerException)
        {
            this.Location = location;
        }

        protected GraphRuntimeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The flag written by GetObjectData tells whether the three string entries exist;
            // reading them without that check would fail when no location was stored.
            if (info.GetBoolean("location"))
            {
                this.Location = new Location(info.GetString("page"), info.GetString("node"), info.GetString("port"));
            }
        }

        public Location Location { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("location", this.Location != null);
            if (this.Location != null)
            {
                // Null parts are stored as empty strings, so after deserialization a missing part
                // comes back as "" rather than null.
                info.AddValue("page", this.Location.Page ?? string.Empty);
                info.AddValue("node", this.Location.Node ?? string.Empty);
                info.AddValue("port", this.Location.Port ?? string.Empty);
            }
        }
    }
}
