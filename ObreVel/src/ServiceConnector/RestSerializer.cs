/*
 * Reads a service answer (XML) into an object of the given type with XmlSerializer, so element
 * names are the type's and its members' names unless the type says otherwise.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SelleVan.ServiceConnector.Rest
{
    public class RestSerializer
    {
        public static RestSerializer Create()
        {
            return new RestSerializer();
        }

        public object Deserialize(Type type, Stream stream)
        {
            return new XmlSerializer(type).Deserialize(stream);
        }
    }
}
