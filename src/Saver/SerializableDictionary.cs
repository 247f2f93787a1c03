/*
 * Stores a generic dictionary as XML and rebuilds it, both through XmlSerializer's
 * IXmlSerializable hooks and through the string and FileStream helpers. WriteXml emits an r
 * element holding one el element per entry, each with a k child and a v child whose contents come
 * from XmlSerializer instances built for TKey and TValue. ReadXml walks the same shape back and
 * fills the dictionary through its indexer. The helpers pair the shared fragment-level writer and
 * reader settings with these two methods, so text produced by Serialize can be read back by
 * Deserialize.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;

namespace Saver
{
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string KEY = "k";
        private const string VALUE = "v";
        private const string ELEMENT = "el";
        private const string ROOT = "r";
        /// <summary>
        /// Fragment conformance lets the writer emit the bare r element with no XML declaration,
        /// and tab indentation with the platform newline keeps the output readable.
        /// </summary>
        private static readonly XmlWriterSettings WRITER_SETTINGS
            = new XmlWriterSettings()
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                Indent = true,
                IndentChars = "\t",
                NewLineChars = Environment.NewLine
            };
        private static readonly XmlReaderSettings READER_SETTINGS
            = new XmlReaderSettings()
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                IgnoreComments = true,
                IgnoreWhitespace = true,
                ValidationType = ValidationType.None
            };

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }


        /// <summary>
        /// Expects to start either on an element wrapping the dictionary, as XmlSerializer
        /// supplies, or before any node, as a fresh reader from Deserialize is; in the second case
        /// the first Read only moves onto r. A self-closing wrapper means an empty dictionary, and
        /// nothing more is consumed.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
            {
                return;
            }

            // An empty dictionary is written as <r />, which has no end element.
            bool rootWasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement(ROOT);
            while (!rootWasEmpty && reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement(ELEMENT);

                reader.ReadStartElement(KEY);
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement(VALUE);
                // Entries are assigned through the indexer, so a key seen twice keeps the later
                // value instead of throwing.
                this[key] = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadEndElement();
                reader.MoveToContent();
            }
            if (!rootWasEmpty)
            {
                reader.ReadEndElement();
            }
            // Consumes the node after r, which is the wrapper's end element when called through
            // XmlSerializer.
            reader.Read();
        }


        public void WriteXml(System.Xml.XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            writer.WriteStartElement(ROOT);
            foreach (TKey key in Keys)
            {
                writer.WriteStartElement(ELEMENT);

                writer.WriteStartElement(KEY);
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement(VALUE);
                valueSerializer.Serialize(writer, this[key]);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public string Serialize()
        {
            using (var stringWriter = new StringWriter())
            {
                using (var writer = XmlWriter.Create(stringWriter, WRITER_SETTINGS))
                {
                    WriteXml(writer);
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// XmlWriterSettings.CloseOutput defaults to false, so disposing the writer flushes the XML
        /// but leaves the stream open for the caller.
        /// </summary>
        public void Serialize(System.IO.FileStream fs)
        {
            using (var writer = XmlWriter.Create(fs, WRITER_SETTINGS))
            {
                WriteXml(writer);
            }
        }

        public static SerializableDictionary<TKey, TValue> Deserialize(string xmlText)
        {
            using (var stringReader = new StringReader(xmlText))
            using (var reader = XmlReader.Create(stringReader,        READER_SETTINGS))
            {
                var sd = new SerializableDictionary<TKey, TValue>();
                sd.ReadXml(reader);
                return sd;
            }
        }

        public static SerializableDictionary<TKey, TValue> Deserialize(System.IO.FileStream fs)
        {
            using (var reader = XmlReader.Create(fs, READER_SETTINGS))
            {
                var sd = new SerializableDictionary<TKey, TValue>();
                sd.ReadXml(reader);
                return sd;
            }
        }
        #endregion
    }
}
