/*
 * A LogicNodeException for configuration errors that can also carry the names of the invalid
 * items. The names are kept as an array and round-trip through serialization under the
 * "InvalidItems" key.
 */
namespace LogicModule.Engine.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.Serialization;

    [Serializable]
    public class InvalidConfigurationException : LogicNodeException
    {
        public InvalidConfigurationException()
            : base()
        {
        }

        public InvalidConfigurationException(string message)
            : base(message)
        {
        }

        public InvalidConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public InvalidConfigurationException(string message, string node)
            : base(message, node)
        {
        }

        public InvalidConfigurationException(string message, IEnumerable<string> invalidItems)
            : base(message)
        {
            // ToArray takes a snapshot, so later changes to the source sequence do not show up
            // here; a null sequence makes ToArray throw ArgumentNullException.
            this.InvalidItems = invalidItems.ToArray();
        }

        protected InvalidConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // A null entry is read back as null, so InvalidItems stays null after a round trip
            // when none of the item-list constructors were used.
            InvalidItems = (string[])info.GetValue("InvalidItems", typeof(string[]));
        }

        public IEnumerable<string> InvalidItems { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // InvalidItems already holds an array, so ToArray writes a copy of it; null is written
            // as null.
            info.AddValue("InvalidItems", InvalidItems == null ? null : InvalidItems.ToArray());
        }
    }
}
