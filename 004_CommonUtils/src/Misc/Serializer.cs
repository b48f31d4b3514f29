/*
 * Deep-copies objects by serializing them with DataContractSerializer into a MemoryStream and
 * reading them back. WriteObject leaves the stream positioned at its end, and ReadObject rewinds
 * it before reading and closes it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;

namespace Common.Utils.Misc
{
    public static class Serializer
    {
        public static MemoryStream WriteObject<T>(T obj, DataContractSerializerSettings settings)
        {
            MemoryStream ms = new MemoryStream();
            DataContractSerializer sz = new DataContractSerializer(typeof(T), settings);
            sz.WriteObject(ms, obj);
            return ms;
        }

        public static T ReadObject<T>(MemoryStream ms, DataContractSerializerSettings settings)
        {
            ms.Position = 0;
            DataContractSerializer sz = new DataContractSerializer(typeof(T), settings);
            // Maximum quotas lift the reader's size and depth limits, so large object graphs can
            // be read back.
            XmlDictionaryReader quotas = XmlDictionaryReader.CreateTextReader(ms, XmlDictionaryReaderQuotas.Max);
            T newObject = (T)sz.ReadObject(quotas, true);
            quotas.Close();
            // The stream is closed here, so it can't be read again after this call.
            ms.Close();
            return newObject;
        }

        public static T DeepCloneObject<T>(T obj, bool preserveObjectPreferences, Type[]? knownTypes = null)
        {
            DataContractSerializerSettings settings = new DataContractSerializerSettings();
            // With this on, shared references and cycles come back shared; with it off, a cycle
            // makes serialization throw.
            settings.PreserveObjectReferences = preserveObjectPreferences;
            settings.KnownTypes = knownTypes;
            MemoryStream ms = WriteObject<T>(obj, settings);
            return ReadObject<T>(ms, settings);
        }
    }
}
