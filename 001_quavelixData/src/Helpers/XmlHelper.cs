/*
 * Turns an object into XML text and back with XmlSerializer, for the payment request and response.
 * Serialize writes a bare fragment, with no XML declaration and no xmlns attributes. Both methods
 * turn any error into InvalidOperationException carrying only the original message.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace quavelix.Data.Helpers
{
    public static class XmlHelper
    {
        public static string Serialize<T>(T dataToSerialize)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                // Leaving out the declaration makes the text start at the root element.
                settings.OmitXmlDeclaration = true;
                StringWriter stringwriter = new StringWriter();
                XmlWriter writer = XmlWriter.Create(stringwriter, settings);

                var namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // the xsi and xsd namespace attributes.
                namespaces.Add("", "");

                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(writer, dataToSerialize, namespaces);

                return stringwriter.ToString();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(e.Message);
            }
        }

        public static T Deserialize<T>(string xmlText)
        {
            try
            {
                // A null xmlText makes StringReader throw, which also ends as
                // InvalidOperationException.
                StringReader stringReader = new StringReader(xmlText);
                var serializer = new XmlSerializer(typeof(T));
                return (T)(serializer.Deserialize(stringReader));
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(e.Message);
            }

        }
    }
}
