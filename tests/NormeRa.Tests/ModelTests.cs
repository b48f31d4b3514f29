/*
 * Checks the shipped EF model offline. The csdl, SqlClient ssdl and msl files are read from the
 * Data folder beside the test binaries, the mapping views are generated, and the mapped entity
 * sets are compared with the context's ObjectSet properties. The store model is then compared with
 * the creation script embedded in the program. A context is used to build an object graph and to
 * produce SQL text through ToTraceString, which is never executed. The last test checks the Name
 * length limit in Validate.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Repositories;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>
	/// The EF model shipped in Data\ (csdl, msl, SqlClient ssdl) against the entity classes, offline:
	/// no database is reached, the SqlClient connection is never opened.
	/// </summary>
	public class ModelTests
	{
		/// <summary>
		/// The model files have to be copied into the output folder, because they are resolved
		/// against the test binaries' base directory.
		/// </summary>
		private static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

		private static XmlReader Read(string file) => XmlReader.Create(Path.Combine(DataFolder, file));

		private static NormeRaEntities CreateContext()
		{
			// The server named in the connection string doesn't exist. That is enough here,
			// because the tests only read metadata and generate command text.
			NormeRaEntities.Setup("System.Data.SqlClient", "Data Source=nowhere;Initial Catalog=NormeRa");
			return NormeRaEntities.GetContext();
		}

		[Fact]
		public void ModelFilesLoadAndMapEveryEntitySetOfTheContext()
		{
			var conceptual = new EdmItemCollection(new[] { Read("NormeRaData.csdl") });
			var store = new StoreItemCollection(new[] { Read("NormeRaData_System_Data_SqlClient_2005.ssdl") });
			var mapping = new StorageMappingItemCollection(conceptual, store, new[] { Read("NormeRaData.msl") });
			var errors = new List<EdmSchemaError>();
			// Mapping errors are collected into the list rather than thrown, so Assert.Empty
			// reports every one of them at once.
			mapping.GenerateViews(errors);
			Assert.Empty(errors);

			// Keys are entity set names and values are element type names. Single requires exactly
			// one container, and ToDictionary throws if a set name appears twice.
			var mappedSets = mapping.GetItems<EntityContainerMapping>().Single().EntitySetMappings
				.ToDictionary(m => m.EntitySet.Name, m => m.EntitySet.ElementType.Name);
			var contextSets = typeof(NormeRaEntities).GetProperties()
				.Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(ObjectSet<>))
				.ToList();
			// The count is fixed, so adding or removing a set on the context makes the test fail
			// until the count is updated.
			Assert.Equal(43, contextSets.Count);
			// A property with no mapped set of the same name throws KeyNotFoundException from the
			// dictionary, which also fails the test.
			Assert.All(contextSets, p => Assert.Equal(p.PropertyType.GetGenericArguments()[0].Name, mappedSets[p.Name]));
		}

		[Fact]
		public void EmbeddedCreationScriptCreatesEveryTableAndColumnOfTheSqlServerModel()
		{
			string script;
			// If no resource has this exact manifest name, the stream is null and the StreamReader
			// constructor throws.
			using (var stream = Assembly.Load("NormeRa").GetManifestResourceStream("NormeRa.PelviVan.Data.NormeRa_database_Creation.sql"))
			using (var reader = new StreamReader(stream))
			{
				script = reader.ReadToEnd();
			}

			var store = new StoreItemCollection(new[] { Read("NormeRaData_System_Data_SqlClient_2005.ssdl") });
			foreach (var table in store.GetItems<EntityContainer>().Single().BaseEntitySets.OfType<EntitySet>())
			{
				// The search is ordinal and looks for the exact text "CREATE TABLE [name] (", so
				// any change in spacing or bracketing counts as a missing table.
				var start = script.IndexOf("CREATE TABLE [" + table.Table + "] (", StringComparison.Ordinal);
				Assert.True(start >= 0, table.Table);
				// The column text runs from the table header to the first ");" after it.
				var columns = script.Substring(start, script.IndexOf(");", start, StringComparison.Ordinal) - start);
				// Each store property must appear bracketed and followed by a space, for example
				// "[Id] ".
				Assert.All(table.ElementType.Properties, p => Assert.Contains("[" + p.Name + "] ", columns));
			}
			Assert.Contains("VALUES (N'db_version', N'4.9.2');", script);
		}

		[Fact]
		public void ContextAddsAnObjectGraphAndTranslatesARepositoryQuery()
		{
			using (var context = CreateContext())
			{
				var owner = new User { Id = Guid.NewGuid(), Username = "admin" };
				var transaction = new Transaction { Id = Guid.NewGuid(), Name = "Kitchen" };
				owner.AllOwnedTransactions.Add(transaction);
				var unit = new Unit { Id = Guid.NewGuid(), Name = "Base cabinet", Transaction = transaction };
				var row = new PriceRowStandard { Id = Guid.NewGuid(), Header = "Base cabinet", Unit = unit, Transaction = transaction };
				// Only the transaction is added, yet the owner, unit and price row join it because
				// they are reached through its navigation properties.
				context.TransactionSet.AddObject(transaction);

				Assert.Equal(EntityState.Added, row.EntityState);
				Assert.Same(transaction, owner.AllOwnedTransactions.Single());
				Assert.Same(row, unit.PriceRowStandard.Single());
				// Relationship entries are excluded, which leaves four added entities: the user,
				// the transaction, the unit and the row.
				Assert.Equal(4, context.ObjectStateManager.GetObjectStateEntries(EntityState.Added).Count(e => !e.IsRelationship));

				// The cast exposes the repository's Query, so the filter and projections below are
				// translated the way repository code translates them.
				var transactions = ((RepositoryBase<Transaction>)((ISalesDataContext)context).TransactionRepository).Query
					.Where(t => !t.IsDeleted && t.Owner.Username == "admin");
				var sql = transactions.SelectMany(t => t.GeneralTexts).Select(v => v.GeneralText.Name).ToTraceString();
				foreach (var part in new[] { "[dbo].[TransactionSet]", "[dbo].[UserSet]", "[dbo].[GeneralTextValueSet]", "[dbo].[GeneralTextSet]", "[Owner_Id]", "[Transaction_Id]", "[GeneralText_Id]" })
				{
					Assert.Contains(part, sql);
				}
				// PriceRowStandard shares the PriceRowBasicSet table with the other row types, so
				// OfType becomes a filter on the Discriminator column.
				sql = transactions.SelectMany(t => t.PriceRows.OfType<PriceRowStandard>()).ToTraceString();
				Assert.Contains("[dbo].[PriceRowBasicSet]", sql);
				Assert.Contains("[Discriminator]", sql);
				Assert.Contains("N'PriceRowStandard'", sql);
			}
		}

		[Fact]
		public void ValidateRefusesATransactionNameLongerThanItsColumn()
		{
			// Only the effects of creating a context are wanted here. The context is disposed at
			// once, and Validate runs on an entity that is not attached.
			CreateContext().Dispose();
			var transaction = new Transaction { Name = new string('x', 256), FusionId = "42" };

			var error = Assert.Single(transaction.Validate(null));
			Assert.Contains("'Name'", error.ErrorMessage);
			Assert.Contains("255", error.ErrorMessage);

			transaction.Name = new string('x', 255);
			Assert.Empty(transaction.Validate(null));
		}
	}
}
