/*
 * Upgrades the application database from schema 1.8 to 2.0 as a MEF-exported IMigration. Execute
 * asks the user to confirm a backup, then runs UpgradeTask on a background task while a progress
 * display is shown. UpgradeTask commits three independent transaction scopes in order: dropping
 * price-row foreign keys, converting primary keys on SQL Server, and the main schema and data
 * changes. The main scope moves report texts and transaction delivery and payment texts into their
 * new tables before dropping the old columns and tables, and sets db_version last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Common.UI;
using Common.UI.Windows;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.Reporting;
using Common.UI.ServiceLocator;
using NormeRa.Pricing;
using NormeRa.PelviVan.Data.Helpers;
using System.Data.SqlClient;

namespace NormeRa.PelviVan.Data.Migrations
{
	/// <summary>
	/// Exported through MEF so the migration runner can find it as an IMigration alongside the
	/// other migrations.
	/// </summary>
	[Export(typeof(IMigration))]
	internal class Migration18To20 : IMigration
	{
		/// <summary>
		/// Holds one ReportTextsSet row joined to its owner; exactly one of TransactionId or UserId
		/// is expected to be set once MigrateReportTexts has filtered the rows.
		/// </summary>
		struct ReportTexts
		{
			public Guid? TransactionId { get; set; }
			public Guid? UserId { get; set; }
			public string AdditionalText1 { get; set; }
			public string AdditionalText2 { get; set; }
			public string AdditionalTextOwnPage { get; set; }
		}

		/// <summary>
		/// From and To return new Version instances on every call, so callers should compare them
		/// by value rather than by reference.
		/// </summary>
		public Version From
		{
			get { return new Version("1.8"); }
		}

		public Version To
		{
			get { return new Version("2.0"); }
		}

		/// <summary>
		/// Returns false without touching the database if the user does not confirm a backup;
		/// otherwise it returns UpgradeTask's result.
		/// </summary>
		public bool Execute(MigrationHelper migrationHelper)
		{
			var result = Services.Get<IMessage>().ShowDialog("This is a big update! Please, if you haven't backed up your database - please do so now, it is very important!", MessageType.Warning, CommonButtonTypes.YesNo, new ButtonTranslations() { Yes = "I have a backup, continue migration", No = "Stop upgrade and exit" });
			if (result != MessageWindowResult.Yes)
				return false;

			// here we just create a progress context but we do not start it, since the time of the operations
			// here is not predictable
			var progressContext = Services.Get<IProgress>().CreateNewProgress();
			progressContext.UpdateProgress(-1);
			// we start a new task instead of running UpgradeTask directly, since this way
			// 1) we let the UI redraw, since otherwise it freezes and shows white
			// 2) the log writer seems to work wierdly, it starts "Migration from ..." on a new case and does not continue on the previous lines. Im guessing this has to do with the thread id
			var upgrade = Task.Factory.StartNew(() => UpgradeTask(progressContext, migrationHelper));
			Services.Get<IProgress>().Show(progressContext);

			// Result blocks the calling thread until UpgradeTask returns; UpgradeTask handles its
			// own exceptions and reports them as false.
			return upgrade.Result;
		}
		/// <summary>
		/// Each of the three scopes uses RequiresNew and commits on its own, so a failure in a
		/// later scope leaves the earlier scopes' changes committed.
		/// </summary>
		static bool UpgradeTask(IProgressContext progressContext, MigrationHelper migrationHelper)
		{
			var logWriter = Services.Get<ILogWriter>();

			logWriter.Information("Starting database migration 1.8 -> 2.0");

			try
			{
				// ReadCommitted with the maximum allowed timeout, because the large table
				// alterations below can run far longer than the default timeout.
				var options = new TransactionOptions
				{
					Timeout = TransactionManager.MaximumTimeout,
					IsolationLevel = IsolationLevel.ReadCommitted
				};

				logWriter.Information("TransactionManager.MaximumTimeout reports: " + TransactionManager.MaximumTimeout);

				using (var scope = new TransactionScope(TransactionScopeOption.RequiresNew, options))
				{
					using (var connection = migrationHelper.GetConnection())
					{
						connection.Open();

						// Any failure in this block is only logged as a warning; Complete is then
						// skipped, so this scope's drops roll back when it is disposed, and the
						// migration continues with the next scope.
						try
						{
							connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [PriceRowBasicSet] DROP CONSTRAINT [FK_PriceRowStandardGroup];", logWriter);
							connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [PriceRowBasicSet] DROP CONSTRAINT [FK_PriceRowBasicGroup];", logWriter);
							connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [PriceRowBasicSet] DROP CONSTRAINT [FK_PriceRowStructureNumber];", logWriter);

							scope.Complete();

							connection.Close();
						}
						catch (Exception e)
						{
							logWriter.Warning(e);
						}
					}
				}

				using (var scope = new TransactionScope(TransactionScopeOption.RequiresNew, options))
				{
					using (var connection = migrationHelper.GetConnection())
					{
						connection.Open();

						logWriter.Information("Starting to convert PKs to non-clustered");

						// The primary-key conversion script only runs on SQL Server connections;
						// with other providers the scope completes without changes.
						if (connection is SqlConnection)
						{
							connection.ExecuteScriptAsSeparateCommands(Resources.Migration18To20_ConvertPKsToNonClustered, logWriter);
						}

						logWriter.Information("Ended converting PKs to non-clustered");

						scope.Complete();

						connection.Close();
					}
				}

				// Everything from here to the db_version update commits together, so an exception
				// anywhere leaves db_version unchanged for this scope.
				using (var scope = new TransactionScope(TransactionScopeOption.RequiresNew, options))
				{
					using (var connection = migrationHelper.GetConnection())
					{
						connection.Open();

						connection.ExecuteScriptAsSeparateCommands("UPDATE [AdditionalPricingRowSet] SET [IsLocked] = 0 WHERE [Name] = '{{cargo_price}}'", logWriter);


						// MigrateReportTexts inserts into ReportSpecificValueSet, so this script
						// must run first; DeleteReportTextsTable must follow MigrateReportTexts
						// because it drops the table that is being read.
						connection.ExecuteScriptAsSeparateCommands(Resources.Migration18To20_ReportSpecificValuesArchitecture);
						MigrateReportTexts(connection, logWriter);
						DeleteReportTextsTable(connection, logWriter);

						// Widens transaction numbers and user number ranges to bigint so values
						// beyond the int range fit.
						connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [TransactionSet] ALTER COLUMN [TransactionNumber] bigint;", logWriter);
						connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] ALTER COLUMN [NumberRangeStart] bigint;", logWriter);
						connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] ALTER COLUMN [NumberRangeEnd] bigint;", logWriter);
						connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] ALTER COLUMN [NextTransactionNumber] bigint;", logWriter);

						// Re: DB-316 Allow larger mobile phone numbers (64 characters)
						connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [CustomerSet] ALTER COLUMN [Mobile] NVARCHAR(64);", logWriter);

						// MigrateTransactionDeliveryAndPaymentInfo reads GeneralTextSet and
						// GeneralTextValueSet, so this script has to run before it.
						connection.ExecuteScriptAsSeparateCommands(Resources.Migration18To20_GeneralTextsArchitecture);

						connection.ExecuteScriptAsSeparateCommands("INSERT INTO [GlobalSettingSet] ([Key],[Value]) VALUES ('overwrite_fusion_general_text_values','False');", logWriter);
						MigrateTransactionDeliveryAndPaymentInfo(connection, logWriter);

						connection.SmartDropColumn("UserSet", "OverrideFusionResellerData", logWriter);
						connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [DealerSet] ADD [Fax] nvarchar(128) NOT NULL DEFAULT '';", logWriter);

						connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] ADD [ResellerNumber] nvarchar(30) NOT NULL DEFAULT '';", logWriter);
						connection.ExecuteScriptAsSeparateCommands(Resources.Migration18To20_OtherDbFixes, logWriter);
						connection.ExecuteScriptAsSeparateCommands(Resources.Migration18To20_TransactionStates, logWriter);

						// Setting db_version is the final statement of the last scope, so the new
						// version is recorded only together with the rest of this scope.
						connection.ExecuteScriptAsSeparateCommands("UPDATE [GlobalSettingSet] SET [Value]='2.0' WHERE [Key]='db_version';", logWriter);

						scope.Complete();

						connection.Close();
					}
				}
				return true;
			}
			catch (SqlException ex)
			{
				logWriter.Error(ex);

				// For server error number 1088 the dialog adds guidance about the database
				// permissions the migration needs; any other SQL error is shown as it is.
				if (ex.Number == 1088)
				{
					Services.Get<IMessage>().ShowDialog("Failed to migrate. Make sure that you have enough permissions to perform the migration (you should be able to select, insert, update, delete and alter tables (including column add/delete, dropping and creating constraints, rebuilding indexes). E.g. on SQL Server you can execute the migration with a user that is in both 'db_ddladmin' and 'db_owner' roles.\r\n\r\nYou can see the error details below.", ex);
				}
				else
				{
					Services.Get<IMessage>().ShowDialog(ex);
				}
				return false;
			}
			catch (Exception ex)
			{
				logWriter.Error(ex);

				Services.Get<IMessage>().ShowDialog(ex);
				return false;
			}
			finally
			{
				// Runs on success and on both failure paths, so the progress display always ends.
				progressContext.Finish();
			}
		}

		/// <summary>
		/// Copies each transaction's DeliveryMethod, DeliveryTerms and PaymentTerms strings into
		/// GeneralTextValueSet rows for general texts 23, 19 and 22, and then drops the old
		/// columns.
		/// </summary>
		private static void MigrateTransactionDeliveryAndPaymentInfo(DbConnection connection, ILogWriter logWriter)
		{
			Guid? deliveryMethodId = null;
			Guid? deliveryTermsId = null;
			Guid? paymentTermsId = null;

			logWriter.Information("MigrateTransactionDeliveryAndPaymentInfo");
			// The lambda returns null; only its side effect of capturing the three general text
			// ids matters. If a number occurs more than once, the last row read wins.
			connection.ExecuteReader<object>(@"
SELECT [Id],[Number] FROM [GeneralTextSet] WHERE [Number] IN (19,22,23)",
					reader => {
						switch ((int)reader["Number"])
						{
							case 23:
								deliveryMethodId = (Guid)reader["Id"];
								break;
							case 19:
								deliveryTermsId = (Guid)reader["Id"];
								break;
							case 22:
								paymentTermsId = (Guid)reader["Id"];
								break;
						};
						return null;
					}).ToList();

			// The casts to string fail with InvalidCastException if any of these columns holds
			// NULL.
			var transactionDeliveryAndPaymentInfos = connection
				.ExecuteReader(
					@"SELECT [Id],[DeliveryTerms],[DeliveryMethod],[PaymentTerms] FROM [TransactionSet]",
					reader => new { TransactionId = (Guid)reader["Id"], DeliveryMethod = (string)reader["DeliveryMethod"], DeliveryTerms = (string)reader["DeliveryTerms"], PaymentTerms = (string)reader["PaymentTerms"] })
				.ToList();

			// The WHERE join keeps only value rows that have a matching general text, and only for
			// the three migrated numbers.
			var sql = @"SELECT v.[Id], gt.[Number], gt.[Name], v.[Value], [Transaction_Id]
  FROM [GeneralTextValueSet] v, [GeneralTextSet] gt
  WHERE v.[GeneralText_Id] = gt.[Id] AND gt.[Number] IN ({0},{1},{2});".FormatEx(23, 19, 22);
			var generalTextValues = connection
				.ExecuteReader(sql,
					reader => new { Id = (Guid)reader["Id"], TransactionId = (Guid)reader["Transaction_Id"], GenTextNumber = (int)reader["Number"], Value = (string)reader["Value"] })
				.ToList();

			using (var insertCommand = connection.CreateCommand())
			using (var updateCommand = connection.CreateCommand())
			{
				insertCommand.CommandText = "INSERT INTO [GeneralTextValueSet] ([Id],[Value],[Index],[Transaction_Id],[GeneralText_Id]) VALUES (@Id, @Value, 0, @TransactionId, @GeneralTextId);";
				insertCommand.Prepare();

				updateCommand.CommandText = "UPDATE [GeneralTextValueSet] SET [Value] = @Value WHERE [Id] = @Id;";
				updateCommand.Prepare();

				// For every transaction, each of the three texts is either updated in place or
				// inserted with Index 0. For example, a transaction with an existing value row for
				// 23 but none for 19 gets an update for 23 and an insert for 19.
				foreach (var transactionDeliveryAndPaymentInfo in transactionDeliveryAndPaymentInfos)
				{
					// When a general text number is absent, its column is not copied for any
					// transaction, but the column is still dropped below.
					if (deliveryMethodId != null)
					{
						// SingleOrDefault throws if a transaction already has more than one value
						// row for the same general text number.
						var gtv = generalTextValues.SingleOrDefault(o => o.TransactionId == transactionDeliveryAndPaymentInfo.TransactionId && o.GenTextNumber == 23);
						if (gtv == null)
						{
							insertCommand.AddParameter("Id", Guid.NewGuid());
							insertCommand.AddParameter("Value", transactionDeliveryAndPaymentInfo.DeliveryMethod);
							insertCommand.AddParameter("TransactionId", transactionDeliveryAndPaymentInfo.TransactionId);
							insertCommand.AddParameter("GeneralTextId", deliveryMethodId);
							insertCommand.ExecuteNonQuery();
						}
						else
						{
							updateCommand.AddParameter("Id", gtv.Id);
							updateCommand.AddParameter("Value", transactionDeliveryAndPaymentInfo.DeliveryMethod);
							updateCommand.ExecuteNonQuery();
						}
					}

					if (deliveryTermsId != null)
					{
						var gtv = generalTextValues.SingleOrDefault(o => o.TransactionId == transactionDeliveryAndPaymentInfo.TransactionId && o.GenTextNumber == 19);
						if (gtv == null)
						{
							insertCommand.AddParameter("Id", Guid.NewGuid());
							insertCommand.AddParameter("Value", transactionDeliveryAndPaymentInfo.DeliveryTerms);
							insertCommand.AddParameter("TransactionId", transactionDeliveryAndPaymentInfo.TransactionId);
							insertCommand.AddParameter("GeneralTextId", deliveryTermsId);
							insertCommand.ExecuteNonQuery();
						}
						else
						{
							updateCommand.AddParameter("Id", gtv.Id);
							updateCommand.AddParameter("Value", transactionDeliveryAndPaymentInfo.DeliveryTerms);
							updateCommand.ExecuteNonQuery();
						}
					}


					if (paymentTermsId != null)
					{
						var gtv = generalTextValues.SingleOrDefault(o => o.TransactionId == transactionDeliveryAndPaymentInfo.TransactionId && o.GenTextNumber == 22);
						if (gtv == null)
						{
							insertCommand.AddParameter("Id", Guid.NewGuid());
							insertCommand.AddParameter("Value", transactionDeliveryAndPaymentInfo.PaymentTerms);
							insertCommand.AddParameter("TransactionId", transactionDeliveryAndPaymentInfo.TransactionId);
							insertCommand.AddParameter("GeneralTextId", paymentTermsId);
							insertCommand.ExecuteNonQuery();
						}
						else
						{
							updateCommand.AddParameter("Id", gtv.Id);
							updateCommand.AddParameter("Value", transactionDeliveryAndPaymentInfo.PaymentTerms);
							updateCommand.ExecuteNonQuery();
						}
					}
				}
			}
			// Makes the three migrated texts appear on the main tab, where they replace the
			// removed transaction fields.
			connection.ExecuteScriptAsSeparateCommands("UPDATE [GeneralTextSet] SET ShowOnMainTab='True' WHERE [Number]='{0}';".FormatEx(23));
			connection.ExecuteScriptAsSeparateCommands("UPDATE [GeneralTextSet] SET ShowOnMainTab='True' WHERE [Number]='{0}';".FormatEx(19));
			connection.ExecuteScriptAsSeparateCommands("UPDATE [GeneralTextSet] SET ShowOnMainTab='True' WHERE [Number]='{0}';".FormatEx(22));

			// The column drops must come after the copy loop, since the loop reads these columns
			// through the list built above. FinalPrice is dropped without being copied anywhere.
			connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [TransactionSet] DROP COLUMN [FinalPrice];");
			connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [TransactionSet] DROP COLUMN [DeliveryTerms];");
			connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [TransactionSet] DROP COLUMN [DeliveryMethod];");
			connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [TransactionSet] DROP COLUMN [PaymentTerms];");
			connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] DROP COLUMN [DefaultDeliveryTerms];");
			connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] DROP COLUMN [DefaultDeliveryMethod];");
			connection.ExecuteScriptAsSeparateCommands("ALTER TABLE [UserSet] DROP COLUMN [DefaultPaymentTerms];");
		}

		/// <summary>
		/// Turns each owned ReportTextsSet row into ReportSpecificValueSet rows, one for each
		/// report setting whose database key matches the text kind.
		/// </summary>
		private static void MigrateReportTexts(DbConnection connection, ILogWriter logWriter)
		{
			logWriter.Information("MigrateReportTexts");

			// The LEFT JOINs yield one row per owner link: a report text shared by two
			// transactions produces two rows, and an unreferenced one produces a row with both ids
			// null.
			var reportTextsList = connection
				.ExecuteReader(@"SELECT r.Id, r.AdditionalText1, r.AdditionalText2, r.AdditionalPageText, t.Id AS TransactionId, u.Id AS UserId FROM [ReportTextsSet] r LEFT JOIN [TransactionSet] t ON t.ReportTexts_Id = r.Id LEFT JOIN [UserSet] u ON u.ReportTexts_Id = r.Id;",
					reader => new ReportTexts()
				{
					TransactionId = reader["TransactionId"] == DBNull.Value ? null : (Guid?)reader["TransactionId"],
					UserId = reader["UserId"] == DBNull.Value ? null : (Guid?)reader["UserId"],
					AdditionalText1 = (string)reader["AdditionalText1"],
					AdditionalText2 = (string)reader["AdditionalText2"],
					AdditionalTextOwnPage = (string)reader["AdditionalPageText"],
				})
				.ToList();

			// Keep only the report texts that belong to exactly one of transaction or user
			reportTextsList = reportTextsList
				.Where(o => (o.TransactionId == null && o.UserId != null) || (o.TransactionId != null && o.UserId == null))
				.ToList();

			// Pairs every loaded report's guid with each of its transaction report settings; only
			// the DatabaseKey of each setting is used below.
			var reportGuidsWithSettings = ReportContainer.Create().Reports
				.SelectMany(o => o.TransactionReportSettings.Select(o2 => new KeyValuePair<Guid, TransactionReportSetting>(o.ReportGuid, o2)))
				.ToList();

			using (var command = connection.CreateCommand())
			{
				command.CommandText = "INSERT INTO [ReportSpecificValueSet] ([Id], [ReportGuid], [Key], [Value], [Transaction_Id], [User_Id]) VALUES (@id, @reportGuid, @dbKey, @value, @transactionGuid, @userGuid);";
				command.Prepare();

				// For example, if two reports each have an additionalText1 setting, every report
				// text produces two inserts for AdditionalText1, one per report guid.
				foreach (var reportText in reportTextsList)
				{
					foreach (var setting in reportGuidsWithSettings.Where(o => o.Value.DatabaseKey == "additionalText1"))
					{
						// The filter above guarantees exactly one owner id, so the guards in
						// GenerateReportSpecificValueSetInsert do not throw for these rows.
						GenerateReportSpecificValueSetInsert(command, setting.Key, setting.Value.DatabaseKey, reportText.AdditionalText1, reportText.TransactionId, reportText.UserId)
							.ExecuteNonQuery();
					}

					foreach (var setting in reportGuidsWithSettings.Where(o => o.Value.DatabaseKey == "additionalText2"))
					{
						GenerateReportSpecificValueSetInsert(command, setting.Key, setting.Value.DatabaseKey, reportText.AdditionalText2, reportText.TransactionId, reportText.UserId)
							.ExecuteNonQuery();
					}

					foreach (var setting in reportGuidsWithSettings.Where(o => o.Value.DatabaseKey == "additionalTextOwnPage"))
					{
						GenerateReportSpecificValueSetInsert(command, setting.Key, setting.Value.DatabaseKey, reportText.AdditionalTextOwnPage, reportText.TransactionId, reportText.UserId)
							.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// The foreign keys and indexes are removed first, then the ReportTexts_Id columns, and the
		/// table last, because the table cannot be dropped while those references exist.
		/// </summary>
		private static void DeleteReportTextsTable(DbConnection connection, ILogWriter logWriter)
		{
			logWriter.Information("DeleteReportTextsTable");

			new List<string>
			{
				"ALTER TABLE [TransactionSet] DROP CONSTRAINT [FK_TransactionReportTexts];",
				"ALTER TABLE [UserSet] DROP CONSTRAINT [FK_User_ReportTexts];",
				"DROP INDEX [TransactionSet].[IX_FK_TransactionReportTexts];",
				"DROP INDEX [UserSet].[IX_FK_User_ReportTexts];",
				"ALTER TABLE [TransactionSet] DROP COLUMN [ReportTexts_Id];",
				"ALTER TABLE [UserSet] DROP COLUMN [ReportTexts_Id];",
				"DROP TABLE [ReportTextsSet];"
			}
				.ForEach(o => connection.ExecuteScriptAsSeparateCommands(o, logWriter));
		}

		/// <summary>
		/// Fills the shared prepared command for one row and returns it for execution; it requires
		/// exactly one of transactionId or userId and writes DBNull for the other.
		/// </summary>
		private static DbCommand GenerateReportSpecificValueSetInsert(DbCommand command, Guid reportGuid, string dbKey, string value, Guid? transactionId, Guid? userId)
		{
			if (transactionId == null && userId == null)
			{
				throw new InvalidOperationException("Transaction and user IDs are null!");
			}

			if (transactionId != null && userId != null)
			{
				throw new InvalidOperationException("Both transaction and user IDs are not null!");
			}

			command.AddParameter("@id", Guid.NewGuid());
			command.AddParameter("@reportGuid", reportGuid);
			command.AddParameter("@dbKey", dbKey);
			command.AddParameter("@value", value);

			if (transactionId == null)
			{
				command.AddParameter("@transactionGuid", DBNull.Value);
			}
			else
			{
				command.AddParameter("@transactionGuid", transactionId);
			}

			if (userId == null)
			{
				command.AddParameter("@userGuid", DBNull.Value);
			}
			else
			{
				command.AddParameter("@userGuid", userId);
			}

			return command;
		}

		/// <summary>
		/// Uses MEF to load every available IReport, so MigrateReportTexts knows which report
		/// settings exist.
		/// </summary>
		class ReportContainer
		{
			[ImportMany]
			internal List<IReport> Reports { get; set; }

			/// <summary>
			/// The private constructor makes Create the only way to obtain a composed instance.
			/// </summary>
			private ReportContainer() { }

			internal static ReportContainer Create()
			{
				var container = new ReportContainer();
				var resultCatalog = new AggregateCatalog();
				// A catalog directory that cannot be opened is skipped silently, so Reports may
				// come out empty and no report values are then inserted.
				try
				{
					// Both paths are relative to the process's current directory, not to the
					// assembly location.
					resultCatalog.Catalogs.Add(new DirectoryCatalog(@".\lib"));
				}
				catch
				{ }
				try
				{
					resultCatalog.Catalogs.Add(new DirectoryCatalog("."));
				}
				catch
				{ }
				var importerContainer = new CompositionContainer(resultCatalog);
				var batch = new CompositionBatch();
				batch.AddPart(container);
				// Compose fills the ImportMany property of the container added to the batch.
				importerContainer.Compose(batch);
				return container;
			}
		}
	}
}
