/*
 * Holds the choice of sending attachments with a transaction always or never, with a localized
 * label and implicit conversion to and from int. The int is matched against the Actions list.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Tomers.WPF.Localization;

namespace NormeRa.PelviVan.Data.Models
{
	public struct SendAttachmentsWithTransactionOption
	{
		public static readonly SendAttachmentsWithTransactionOption SendAlways = new SendAttachmentsWithTransactionOption(CodeSendAlways);

		public static readonly SendAttachmentsWithTransactionOption SendNever = new SendAttachmentsWithTransactionOption(CodeSendNever);

		public static readonly ReadOnlyCollection<SendAttachmentsWithTransactionOption> Actions = new ReadOnlyCollection<SendAttachmentsWithTransactionOption>(
			new[] {
				SendAlways,
				SendNever
			});

		/// <summary>
		/// Never is 0, which is also the value of default(SendAttachmentsWithTransactionOption), so
		/// an unset field reads as SendNever.
		/// </summary>
		public const int CodeSendNever = 0;
		public const int CodeSendAlways = 1;

		private int _valueInt;

		private SendAttachmentsWithTransactionOption(int valueInt)
		{
			_valueInt = 0;
			ValueInt = valueInt;
		}

		public int ValueInt
		{
			get
			{
				return _valueInt;
			}
			// Values outside 0..1 are dropped, so the field keeps 0 and the instance means
			// SendNever.
			private set
			{
				if (value < 0 || value > CodeSendAlways)
					return;

				_valueInt = value;
			}
		}

		public string Display
		{
			get
			{
				switch (ValueInt)
				{
					case CodeSendNever:
						return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.SendAttachmentsWithTransactionOption.SendNever", "Text", "Never");
					case CodeSendAlways:
						return LanguageDictionary.Current.Translate<string>("Loc.NormeRa.PelviVan.Data.Models.SendAttachmentsWithTransactionOption.SendAlways", "Text", "Always");
					default:
						return "--unknown action--";
				}
			}
		}

		public static implicit operator int(SendAttachmentsWithTransactionOption action)
		{
			return action.ValueInt;
		}

		/// <summary>
		/// An int with no match, such as 3, returns the default struct, which is SendNever.
		/// </summary>
		public static implicit operator SendAttachmentsWithTransactionOption(int valueInt)
		{
			return Actions.SingleOrDefault(o => o.ValueInt == valueInt);
		}
	}
}
