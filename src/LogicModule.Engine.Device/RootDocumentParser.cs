/*
 * Reads a JSON root document as a token stream and reports what it finds through two callbacks
 * instead of building an object model. Parse wraps ParseInternal, which walks the top-level object
 * and sends the "AssemblyZips" array to ReadNodePackage and the "Graphs" array to
 * ReadGraphFileLink, using the base class's ReadArray. Each of those methods reads one object's
 * properties, applies defaults for anything missing and then invokes its callback once. The
 * callbacks are fixed at construction and are invoked while the stream is still being read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace LogicModule.Engine.Device
{
    /// <summary>
    /// Parses a json file (<see cref="JsonStreamParser"/>) looking for Zip file names that represent Node Packages.
    /// It is assumed that the json document contains properties named "AssemblyZips" and "Graphs".
    /// This implementation does not parse the json file with certainty, and is not intended to be used to manipulate
    /// the json document.
    /// </summary>
    internal class RootDocumentParser : JsonStreamParser
    {
        /// <summary>
        /// Receives each node package as Uri, Id and the app domain numbers; the array is never
        /// empty.
        /// </summary>
        private readonly Action<string, string, int[]> addNodePackage;
        /// <summary>
        /// Receives each active graph link as Uri, Hash and app domain id.
        /// </summary>
        private readonly Action<string, string, int> addGraphLink;

        public RootDocumentParser(TextReader textReader, Action<string, string, int[]> addNodePackage, Action<string, string, int> addGraphLink)
            : base(textReader)
        {
            this.addGraphLink = addGraphLink;
            this.addNodePackage = addNodePackage;
        }

        /// <summary>
        /// Only a FormatException can leave this method: one raised by the parsing code passes
        /// through unchanged, and any other exception, such as an invalid cast on a non-boolean
        /// "IsActive", is wrapped in one with the original as its inner exception.
        /// </summary>
        public void Parse()
        {
            try
            {
                ParseInternal();
            }
            catch (FormatException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new FormatException(Resources.RootDocumentInvalid, exception);
            }
        }

        private void ParseInternal()
        {
            // The first token must open an object; an empty stream or a top-level array is
            // rejected here.
            Reader.Read();
            if (Reader.TokenType != JsonToken.StartObject)
            {
                throw new FormatException(Resources.RootDocumentUnknownToken);
            }

            // Stops at the first EndObject token, so properties after the top-level object closes
            // are never read.
            while (Reader.TokenType != JsonToken.EndObject)
            {
                if (Reader.TokenType == JsonToken.PropertyName)
                {
                    switch (Reader.Value.ToString())
                    {
                        case "Version":
                            // Only the exact string "1.0.0" passes; "1.0" or a missing value both
                            // throw.
                            if (Reader.ReadAsString() != "1.0.0")
                            {
                                throw new FormatException(Resources.RootDocumentIncompatible);
                            }
                            break;
                        case "AssemblyZips":
                            ReadArray(ReadNodePackage);
                            break;
                        case "Graphs":
                            ReadArray(ReadGraphFileLink);
                            break;
                        default:
                            // Unknown properties are skipped through the base class so their
                            // nested content does not confuse the loop.
                            SkipValue();
                            break;
                    }
                }
                
                // Moves past the value just handled so the next iteration sees the next property
                // name or the closing brace.
                Reader.Read();
            }
        }

        private void ReadNodePackage()
        {
            // Missing "Uri" or "Id" properties leave these as empty strings rather than null.
            String uri = string.Empty;
            string id = string.Empty;
            var appDomains = new List<int>();

            Reader.Read();
            while (Reader.TokenType != JsonToken.EndObject)
            {
                if (Reader.TokenType == JsonToken.PropertyName)
                {
                    switch (Reader.Value.ToString())
                    {
                        case "Uri":
                            uri = Reader.ReadAsString();
                            break;
                        case "Id":
                            id = Reader.ReadAsString();
                            break;
                        case "AppDomains":
                            {
                                ReadArray(() =>
                                            {
                                                // Only integer tokens are kept; strings or floats
                                                // inside "AppDomains" are silently ignored. Json.NET
                                                // boxes integers as long, hence the two-step cast.
                                                if (Reader.TokenType == JsonToken.Integer)
                                                {
                                                    long value = (long)Reader.Value;
                                                    appDomains.Add((int)value);
                                                }
                                            });
                                break;
                            }
                        default:
                            SkipValue();
                            break;
                    }
                }

                Reader.Read();
            }

            // A package with no usable app domains, for example "AppDomains": [] or no such
            // property, is reported with the single domain 0.
            if (appDomains.Count == 0)
            {
                appDomains.Add(0);
            }

            addNodePackage(uri, id, appDomains.ToArray());
        }

        private void ReadGraphFileLink()
        {
            string uri = string.Empty;
            string hash = string.Empty;
            // A link is active unless "IsActive" says otherwise.
            var activeState = true;
            var appDomainId = 0;

            Reader.Read();
            while (Reader.TokenType != JsonToken.EndObject)
            {
                if (Reader.TokenType == JsonToken.PropertyName)
                {
                    switch (Reader.Value.ToString())
                    {
                        case "Uri":
                            uri = Reader.ReadAsString();
                            break;
                        case "Hash":
                            hash = Reader.ReadAsString();
                            break;
                        case "IsActive":
                            Reader.Read();
                            activeState = (bool) Reader.Value;
                            break;
                        case "AppDomainId":
                            // A JSON null leaves the default domain 0 in place.
                            int? appDomainIdRead = Reader.ReadAsInt32();
                            if (appDomainIdRead != null)
                            {
                                appDomainId = appDomainIdRead.Value;
                            }
                            break;
                        default:
                            SkipValue();
                            break;
                    }
                }

                Reader.Read();
            }

            // Inactive links are dropped here, so the callback never sees them.
            if (activeState)
            {
                addGraphLink(uri, hash, appDomainId);
            }
        }
    }
}
