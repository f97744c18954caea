// Stand-in for YamlSerializer for .NET (namespace System.Yaml.Serialization), which no registry
// serves: the members the client calls, handing on to the served YamlDotNet package. Serialize
// tags a document's root with its type's name (!Namespace.Type; a nested type's '+' is written
// as '.', since a tag reads '+' as a space), so Deserialize gives back an object of that type; a
// document without a tag comes back as plain dictionaries, lists and strings, one tagged with a
// type that is not loaded is an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace System.Yaml.Serialization
{
    public class YamlSerializer
    {
        /// <summary>
        /// obj's public fields and properties as one YAML document.
        /// </summary>
        public string Serialize(object obj)
        {
            var builder = new SerializerBuilder();
            if (obj != null)
            {
                builder = builder.WithTagMapping(TagOf(obj.GetType()), obj.GetType());
            }
            return builder.Build().Serialize(obj);
        }

        /// <summary>
        /// The objects of the documents in yaml, one per document.
        /// </summary>
        public object[] Deserialize(string yaml)
        {
            var builder = new DeserializerBuilder();
            foreach (string tag in RootTags(yaml).Distinct())
            {
                Type type = FindType(tag.Substring(1));
                if (type != null)
                {
                    builder = builder.WithTagMapping(tag, type);
                }
            }
            IDeserializer deserializer = builder.Build();

            var documents = new List<object>();
            var parser = new Parser(new StringReader(yaml));
            parser.Consume<StreamStart>();
            while (!parser.Accept<StreamEnd>(out _))
            {
                documents.Add(deserializer.Deserialize(parser));
            }
            return documents.ToArray();
        }

        private static string TagOf(Type type)
        {
            return "!" + type.FullName.Replace('+', '.');
        }

        /// <summary>
        /// The local tags (!name) of the documents' root nodes.
        /// </summary>
        private static IEnumerable<string> RootTags(string yaml)
        {
            var parser = new Parser(new StringReader(yaml));
            bool atRoot = false;
            while (parser.MoveNext())
            {
                if (parser.Current is DocumentStart)
                {
                    atRoot = true;
                    continue;
                }
                var node = parser.Current as NodeEvent;
                if (atRoot && node != null && !node.Tag.IsEmpty && node.Tag.IsLocal)
                {
                    yield return node.Tag.Value;
                }
                atRoot = false;
            }
        }

        /// <summary>
        /// The loaded type of that name, trying the dots from the right as nesting ('+').
        /// </summary>
        private static Type FindType(string name)
        {
            string candidate = name;
            while (true)
            {
                string typeName = candidate;
                Type type = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(assembly => assembly.GetType(typeName, false))
                    .FirstOrDefault(it => it != null);
                int dot = candidate.LastIndexOf('.');
                if (type != null || dot < 0)
                {
                    return type;
                }
                candidate = candidate.Substring(0, dot) + "+" + candidate.Substring(dot + 1);
            }
        }
    }
}
