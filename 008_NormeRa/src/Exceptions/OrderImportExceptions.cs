using System;

namespace NormeRa.Exceptions
{
	/// <summary>
	/// An order file cannot be imported. ShowErrorToUser tells whether the message is shown to the
	/// user or only logged.
	/// </summary>
	[Serializable]
	public class OrderImportException : Exception
	{
		public OrderImportException(string message, bool showErrorToUser)
			: base(message)
		{
			ShowErrorToUser = showErrorToUser;
		}

		public bool ShowErrorToUser { get; private set; }
	}

	/// <summary>
	/// A unit of the order uses a structure number that the database does not hold.
	/// </summary>
	[Serializable]
	public class StructureNumberMissingException : Exception
	{
		public StructureNumberMissingException(int structureNumber, string unitName)
			: base(string.Format("Structure number #{0} (used by '{1}') was not found", structureNumber, unitName))
		{
			StructureNumber = structureNumber;
			UnitName = unitName;
		}

		public int StructureNumber { get; private set; }

		public string UnitName { get; private set; }
	}

	/// <summary>
	/// Two units of one transaction share a Fusion id.
	/// </summary>
	[Serializable]
	public class DuplicateFusionIdFoundException : Exception
	{
		public DuplicateFusionIdFoundException(int unitFusionId, string unitName, Exception innerException)
			: base(string.Format("Unit '{0}' has a duplicate Fusion ID {1}", unitName, unitFusionId), innerException)
		{
			UnitFusionId = unitFusionId;
			UnitName = unitName;
		}

		public int UnitFusionId { get; private set; }

		public string UnitName { get; private set; }
	}

	/// <summary>
	/// The user has no transaction numbers left in the number range.
	/// </summary>
	[Serializable]
	public class TransactionNumberErrorException : Exception
	{
		public TransactionNumberErrorException()
			: base("The user does not have any available transaction numbers left")
		{
		}
	}

	/// <summary>
	/// A general text that the order names is not in the database.
	/// </summary>
	[Serializable]
	public class GeneralTextMissingException : Exception
	{
		public GeneralTextMissingException(int generalText)
			: base(string.Format("General text #{0} was not found", generalText))
		{
			GeneralText = generalText;
		}

		public int GeneralText { get; private set; }
	}
}
