/*
 * Parses a JSON array of graph objects from a text reader and passes each graph's contents to
 * callbacks instead of building a graph itself. For every graph object the factory is called once
 * to get four callbacks, then each node, each connection, the page name and the page id are handed
 * to them as they are read. Node and connection objects are read token by token until their
 * closing brace, and properties not listed are skipped.
 */
using System;
using System.Globalization;
using System.IO;
using LogicModule.Engine.Core.LogicPageModel;
using Newtonsoft.Json;

namespace LogicModule.Engine.Device
{
	internal class GraphFileParser : JsonStreamParser
	{
		/// <summary>
		/// Item1 takes a node key and node, Item2 a source and target port, Item3 the page name and
		/// Item4 the page id.
		/// </summary>
		private readonly Func<Tuple<Action<string, NodeDescription>, Action<NodePort, NodePort>, Action<string>, Action<string>>> createGraph;

		public GraphFileParser(TextReader textReader, Func<Tuple<Action<string, NodeDescription>, Action<NodePort, NodePort>, Action<string>, Action<string>>> createGraph)
			: base(textReader)
		{
			this.createGraph = createGraph;
		}

		/// <summary>
		/// Parses the array of graphs. For each graph a new set of adders is created through the graph factory,
		/// and its Nodes, Connections, page name and page id are passed to them as they are read.
		/// </summary>
		public void ParseGraphs()
		{
			ReadArray(() =>
			{
				if (Reader.TokenType == JsonToken.StartObject)
				{
					Reader.Read();
					// The factory runs once per graph object, even one with no properties, so each
					// graph gets its own callbacks.
					var adders = createGraph();
					while (Reader.TokenType != JsonToken.EndObject)
					{
						if (Reader.TokenType == JsonToken.PropertyName)
						{
							switch (Reader.Value.ToString())
							{
								case "Nodes":
									// Nodes are keyed by their position in the array, not by their
									// Id property: the third node gets the key "2".
									int index = 0;
									ReadArray(() =>
									{
										if (Reader.TokenType == JsonToken.StartObject)
										{
											var node = ReadNode();
											adders.Item1(index.ToString(CultureInfo.InvariantCulture), node);
											index++;
										}
									});
									break;
								case "Connections":
									ReadArray(() =>
									{
										if (Reader.TokenType == JsonToken.StartObject)
										{
											var from = new NodePort();
											var to = new NodePort();
											ReadConnection(from, to);
											adders.Item2(from, to);
										}
									});
									break;
								case "PageName":
									adders.Item3( Reader.ReadAsString());
									break;
								case "PageId":
									adders.Item4( Reader.ReadAsString());
									break;
								default:
									SkipValue();
									break;
							}
						}
						// Each case leaves the reader on the value it consumed, so this read moves
						// on to the next property name or to the closing EndObject.
						Reader.Read();
					}
				}
			});
		}

		internal NodeDescription ReadNode()
		{
			var node = new NodeDescription(null, null);
			Reader.Read();
			while (Reader.TokenType != JsonToken.EndObject)
			{
				if (Reader.TokenType == JsonToken.PropertyName)
				{
					switch (Reader.Value.ToString())
					{
						case "Type":
							node.Type = Reader.ReadAsString();
							break;
						case "Version":
							node.Version = Reader.ReadAsString();
							break;
						case "FileId":
							node.FileId = Reader.ReadAsString();
							break;
						case "Id":
							node.Id = Reader.ReadAsString();
							break;
						case "Config":
							ReadDictionary(node.Config);
							break;
						default:
							SkipValue();
							break;
					}
				}
				Reader.Read();
			}
			return node;
		}

		/// <summary>
		/// Fills the caller's ports in place; a property missing from the JSON leaves that port
		/// field unset.
		/// </summary>
		internal void ReadConnection(NodePort from, NodePort to)
		{
			Reader.Read();
			while (Reader.TokenType != JsonToken.EndObject)
			{
				if (Reader.TokenType == JsonToken.PropertyName)
				{
					switch (Reader.Value.ToString())
					{
						case "SrcNode":
							from.NodeId = Reader.ReadAsString();
							break;
						case "SrcPort":
							from.UniqueId = Reader.ReadAsString();
							break;
						case "TgtNode":
							to.NodeId = Reader.ReadAsString();
							break;
						case "TgtPort":
							to.UniqueId = Reader.ReadAsString();
							break;
						default:
							SkipValue();
							break;
					}
				}
				Reader.Read();
			}
		}
	}
}
