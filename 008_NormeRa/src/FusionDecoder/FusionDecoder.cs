using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace NormeRa.FusionDecoder
{
	/// <summary>
	/// Reads the order files that the Fusion export script writes. The script passes every
	/// character of the XML text, markup included, through a fixed swap table and writes the result
	/// in code page 1252; reading undoes the swap.
	/// </summary>
	public static class FusionDecoder
	{
		// The export script's table: the character at a position in PlainChars is written as the
		// character at the same position in EncodedChars. Characters outside it are written as they are.
		private const string PlainChars = "\"ABCDEFGHIJKLMNOPQRSTUVWXYZÖÄÅabcdefghijklmnopqrstuvwxyzöäå0123456789<>/\\=@#.,";
		private const string EncodedChars = "väWz>q3ub,=O\\yÖCrwe@hiYcF0DXot6mV7.BRIöKÅ84ZGnQNs2#jMTLdHÄ5påJlfA1Pa<ES/9kUgx\"";

		private static readonly Dictionary<char, char> DecodeTable = CreateDecodeTable();

		private static Dictionary<char, char> CreateDecodeTable()
		{
			Dictionary<char, char> table = new Dictionary<char, char>();
			for (int i = 0; i < EncodedChars.Length; i++)
				table.Add(EncodedChars[i], PlainChars[i]);
			return table;
		}

		/// <summary>
		/// Returns the decoded XML text of an order file. A file whose decoded text does not run
		/// from the XML declaration to the closing FusionOrder tag, as the script writes it, is
		/// refused with an InvalidDataException.
		/// </summary>
		public static string ReadFusionFile(string path)
		{
			string encoded = File.ReadAllText(path, Encoding.GetEncoding(1252));
			StringBuilder decoded = new StringBuilder(encoded.Length);
			foreach (char c in encoded)
				decoded.Append(DecodeTable.TryGetValue(c, out char plain) ? plain : c);

			string xml = decoded.ToString();
			if (!xml.StartsWith("<?xml", StringComparison.Ordinal) || !xml.TrimEnd().EndsWith("</FusionOrder>", StringComparison.Ordinal))
				throw new InvalidDataException($"'{path}' is not a complete Fusion order file.");
			return xml;
		}

		/// <summary>
		/// The room title followed by the customer's first name in brackets, for example
		/// "Kitchen (John Smith)", or only the room title when the order names no customer.
		/// </summary>
		public static string GetRoomAndCustomerName(string path)
		{
			XElement order = XDocument.Parse(ReadFusionFile(path)).Root;
			string room = (string) order.Attribute("Room") ?? string.Empty;
			string customer = (string) order.Element("Customer")?.Element("Names")?.Element("Name");
			return string.IsNullOrEmpty(customer) ? room : $"{room} ({customer})";
		}
	}
}
