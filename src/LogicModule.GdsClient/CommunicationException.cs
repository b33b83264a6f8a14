/*
 * Keeps an integer code next to the exception message and carries it through binary serialization.
 * GetObjectData writes the code under "Code" and the protected constructor reads it back, so both
 * must keep using the same key.
 */
namespace LogicModule.GdsClient
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The communication with the gds server did not give the expected answer.
    /// </summary>
    [Serializable]
    public class CommunicationException : Exception
    {
        public CommunicationException(int code, string message)
            : base(message)
        {
            this.Code = code;
        }

        protected CommunicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // GetInt32 throws a SerializationException if the data holds no "Code" entry, so only
            // data written by GetObjectData below can be read back.
            this.Code = info.GetInt32("Code");
        }

        public int Code { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Code", this.Code);
        }
    }
}
