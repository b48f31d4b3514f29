using System;
using System.Data.SqlClient;
using ZALRIRO.Common.Utils;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using ZALRIRO.Common.Utils.Extensions;
using Common.Utils.Python;

namespace NormeRa.PelviVan.Data.Helpers
{
	/// <summary>
	/// Implements pricing database interface.
	/// </summary>
	public class PricingDatabase : IPricingDatabase
	{
		/// <summary>
		/// All created and deleted rows go through this context; nothing is saved until SaveChanges
		/// or SaveChangesSilent is called.
		/// </summary>
		private readonly ISalesDataContext _context;

		/// <summary>
		/// Initializes a new instance of the <see cref="PricingDatabase"/> class.
		/// </summary>
		/// <param name="context">The context.</param>
		public PricingDatabase(ISalesDataContext context)
		{
			_context = context;
		}

		/// <summary>
		/// Creates the price line group.
		/// </summary>
		/// <returns></returns>
		public IPriceRowGroup CreatePriceRowGroup()
		{
			var db = _context.CreateObject<PriceRowWithGroup>();
			// Each new row gets a fresh Guid here, so callers must not set Id again before saving.
			db.Id = Guid.NewGuid();
			return db;
		}

		/// <summary>
		/// Creates the price row unit.
		/// </summary>
		/// <returns></returns>
		public IPriceRowUnit CreatePriceRowUnit()
		{
			var db = _context.CreateObject<PriceRowStandard>();
			db.Id = Guid.NewGuid();
			return db;
		}

		/// <summary>
		/// Creates the price row additional.
		/// </summary>
		/// <returns></returns>
		public IPriceRowAdditional CreatePriceRowAdditional()
		{
			var db = _context.CreateObject<PriceRowAdditional>();
			db.Id = Guid.NewGuid();
			return db;
		}

		/// <summary>
		/// Creates a new instance of pricing Python database factory.
		/// </summary>
		/// <returns></returns>
		public IPythonDatabaseFactory CreatePythonDatabaseFactory()
		{
			// A new factory on every call; it keeps no state, so instances are interchangeable.
			return new PythonDatabaseFactory();
		}

		/// <summary>
		/// Deletes the price row.
		/// </summary>
		/// <param name="priceRow">The price row.</param>
		public void DeletePriceRow(IPriceRowBase priceRow)
		{
			_context.DeleteObject(priceRow);
		}

		/// <summary>
		/// Saves the changes.
		/// </summary>
		public void SaveChanges()
		{
			_context.SaveChanges();
		}

		/// <summary>
		/// Saves the changes.
		/// </summary>
		public void SaveChangesSilent()
		{
			_context.SaveChangesSilent();
		}
	}

	/// <summary>
	/// Implements pricing Python databaes factory interface.
	/// </summary>
	public class PythonDatabaseFactory : IPythonDatabaseFactory
	{
		/// <summary>
		/// Gets the default database.
		/// </summary>
		/// <returns></returns>
		public PythonDatabaseHelper GetDefaultDatabase()
		{
			// Each call opens a helper on a new default connection, so callers are responsible for
			// disposing it.
			return new PythonDatabaseHelper(NormeRaEntities.GetDefaultDbConnection());
		}

		/// <summary>
		/// Gets the database connection.
		/// </summary>
		/// <returns></returns>
		public PythonDatabaseHelper GetDatabase(String provider, String connectionString)
		{
			var connection = NormeRaEntities.GetDbConnection(provider, connectionString);
			return new PythonDatabaseHelper(connection);
		}

		public override String ToString()
		{
			return "(database factory)";
		}
	}
}
