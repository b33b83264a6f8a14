using System;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace LogicModule.ObjectModel.TypeSystem
{
    /// <summary>
    /// Thrown when a value cannot be converted to the type of a value object.
    /// </summary>
    [Serializable]
    public class ValueObjectConversionException : Exception
    {
        /// <summary>
        /// Kept outside Exception.Data, so it survives serialization only through the explicit
        /// GetObjectData and serialization constructor pair below.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueObjectConversionException"/> class.
        /// </summary>
        public ValueObjectConversionException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueObjectConversionException"/> class
        /// with a specific message that describes the current exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ValueObjectConversionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueObjectConversionException"/> class with a
        /// specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="name">The name of the value object that was trying to be set.</param>
        public ValueObjectConversionException(string message, string name)
            :this(message)
        {
            // Chains through the message-only constructor and then records the name; the other
            // non-serialization constructors leave name null.
            this.name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueObjectConversionException"/> class
        /// with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference
        /// (Nothing in Visual Basic) if no inner exception is specified.</param>
        public ValueObjectConversionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueObjectConversionException"/> class with the specified
        /// serialization and context information.
        /// </summary>
        /// <param name="info">The data for serializing or deserializing the object.</param>
        /// <param name="context">The source and destination of the serialized stream associated with the object.</param>
        protected ValueObjectConversionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Must read the same "name" key GetObjectData writes; GetString throws
            // SerializationException if the key is absent from the stream.
            name = info.GetString("name");
        }

        /// <summary>
        /// Gets the name of the object the value could not be converted for.
        /// </summary>
        /// <value>The name of the object the value could not be converted for.</value>
        public string Name
        {
            get
            {
                // Null unless set by the message-and-name constructor or restored from serialized
                // data.
                return name;
            }
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="SerializationInfo"/>
        /// with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is a null reference (Nothing in Visual Basic).</exception>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call keeps message, inner exception and stack trace in the serialized data;
            // skipping it would lose them on a round trip.
            base.GetObjectData(info, context);

            // A null name is written as is and read back as null by the deserialization
            // constructor.
            info.AddValue("name", name);
        }
    }
}
