using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;

namespace LogicModule.Engine.Device
{
    /// <summary>
    /// Handles stream parsing for a sample Json stream.
    /// </summary>
    internal class JsonStreamParser : IDisposable
    {
        /// <summary>
        /// Creates the reader.
        /// </summary>
        /// <param name="textReader">The input reader.</param>
        public JsonStreamParser(TextReader textReader)
        {
            this.Reader = new EndCheckingJsonTextReader(textReader);
        }

        /// <summary>
        /// Gets the reader.
        /// </summary>
        protected JsonTextReader Reader { get; private set; }

        /// <summary>
        /// Reads recursively from the stream and creates some structures to reference the data.
        /// </summary>
        /// <returns>The object read.</returns>
        public object ReadValue()
        {
            // Check if we are a "begin" token
            switch (this.Reader.TokenType)
            {
                // Scalars, null included, are returned as the reader parsed them; for example, an
                // integer comes back as a long.
                case JsonToken.String:
                case JsonToken.Boolean:
                case JsonToken.Date:
                case JsonToken.Float:
                case JsonToken.Integer:
                case JsonToken.Bytes:
                case JsonToken.Null:

                    return this.Reader.Value;

                case JsonToken.StartObject:
                    {
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        return this.ReadDictionary(dict);
                    }

                case JsonToken.StartArray:
                    {
                        List<object> values = new List<object>();

                        // Steps past StartArray. After each element the reader rests on that
                        // element's last token, so Read moves to the next one. For example,
                        // [1,[2]] yields object[] { 1L, object[] { 2L } }.
                        this.Reader.Read();
                        while (this.Reader.TokenType != JsonToken.EndArray)
                        {
                            values.Add(this.ReadValue());
                            this.Reader.Read();
                        }

                        return values.ToArray();
                    }
            }

            // Any other token, such as a comment or EndObject, yields null without moving the
            // reader.
            return null;
        }

        /// <summary>
        /// Reads the given array from the JSON stream using the callback defined to manipulate the object.
        /// </summary>
        /// <param name="add">The action to take whenever a value is found.</param>
        public void ReadArray(Action add)
        {
            // If the next token is not StartArray, it is consumed anyway and nothing is added. The
            // add callback must consume exactly one value and leave the reader on that value's
            // last token.
            this.Reader.Read();

            if (this.Reader.TokenType != JsonToken.StartArray)
            {
                return;
            }

            this.Reader.Read();
            while (this.Reader.TokenType != JsonToken.EndArray)
            {
                add();
                this.Reader.Read();
            }
        }

        /// <summary>
        /// Parses all "key":"value" pairs in the remainder of the stream.
        /// </summary>
        /// <param name="dict">The dictionary to add keys and values to.</param>
        /// <returns>The dictionary provided as input.</returns>
        public object ReadDictionary(IDictionary<string, object> dict)
        {
            // Expects the reader on StartObject. Tokens other than property names are skipped, and
            // for a duplicate key the last value wins.
            this.Reader.Read();

            while (this.Reader.TokenType != JsonToken.EndObject)
            {
                if (this.Reader.TokenType == JsonToken.PropertyName)
                {
                    string key = this.Reader.Value.ToString();

                    this.Reader.Read();
                    dict[key] = this.ReadValue();
                }

                this.Reader.Read();
            }

            return dict;
        }

        /// <summary>
        /// Skips over the next value in the stream.
        /// </summary>
        public void SkipValue()
        {
            // Moves onto the next value and reads all of it, so the reader ends on that value's
            // last token.
            this.Reader.Read();
            this.ReadValue();
        }

        /// <summary>
        /// Disposes the class.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of the managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">Specify true to dispose managed and unmanaged resources, false to dispose only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (this.Reader != null)
            {
                ((IDisposable)this.Reader).Dispose();
                // Set to null so that a second Dispose does nothing.
                this.Reader = null;
            }
        }

        /// <summary>
        /// A reader that throws when the input ends inside an array or object, as the read loops wait for its end.
        /// </summary>
        private sealed class EndCheckingJsonTextReader : JsonTextReader
        {
            public EndCheckingJsonTextReader(TextReader textReader)
                : base(textReader)
            {
            }

            public override bool Read()
            {
                bool read = base.Read();
                // Depth counts open containers. At end of input Read keeps returning false, so the
                // loops that wait for EndArray or EndObject would never end without this throw.
                if (!read && this.Depth > 0)
                {
                    throw new EndOfStreamException();
                }

                return read;
            }
        }
    }
}
