/*
 * Holds a five-field postal address and converts it to and from XML text with XmlSerializer. The
 * public Serialize and Deserialize calls wrap private workers and turn any exception into a null
 * result, so callers test for null instead of catching. FromDbAddress copies the same five fields
 * from a data-layer Address.
 */
using NormeRa.PelviVan.Data;
using System;
using System.IO;
using System.Xml.Serialization;

namespace NormeRa.Reports.FactoryOrder.MixedReports
{
    public class FactoryOrderAddress
    {
        public string Name { get; set; }

        public string Street { get; set; }

        public string Index { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// Every field starts as an empty string rather than null.
        /// </summary>
        public FactoryOrderAddress()
        {
            this.Name = string.Empty;
            this.Street = string.Empty;
            this.Index = string.Empty;
            this.City = string.Empty;
            this.Country = string.Empty;
        }

        public static string Serialize(FactoryOrderAddress address)
        {
            // Any failure is swallowed and returned as null, including the ArgumentNullException
            // that SerializePrivate throws for a null address.
            try
            {
                return FactoryOrderAddress.SerializePrivate(address);
            }
            catch
            {
                return null;
            }
        }

        public static FactoryOrderAddress Deserialize(string addressSerialized)
        {
            // A null string, malformed XML or XML with a different root all come back as null; the
            // report then falls back to an empty address.
            try
            {
                return FactoryOrderAddress.DeserializePrivate(addressSerialized);
            }
            catch
            {
                return null;
            }
        }

        private static string SerializePrivate(FactoryOrderAddress address)
        {
            if (address == null)
                throw new ArgumentNullException("address");
            else
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(FactoryOrderAddress));
                using (StringWriter stringWriter = new StringWriter())
                {
                    xmlSerializer.Serialize((TextWriter)stringWriter, (object)address);
                    return stringWriter.ToString();
                }
            }
        }

        private static FactoryOrderAddress DeserializePrivate(
          string addressSerialized)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(FactoryOrderAddress));
            // There is no explicit null check here: the StringReader constructor throws on a null
            // string, and Deserialize catches that.
            using (StringReader stringReader = new StringReader(addressSerialized))
                return (FactoryOrderAddress)xmlSerializer.Deserialize((TextReader)stringReader);
        }

        /// <summary>
        /// This method has no try block, so a null address throws a NullReferenceException to the
        /// caller.
        /// </summary>
        public static FactoryOrderAddress FromDbAddress(Address address)
        {
            return new FactoryOrderAddress()
            {
                Name = address.Name,
                Street = address.Street,
                Index = address.Index,
                City = address.City,
                Country = address.Country
            };
        }
    }
}
