/*
 * Tests the Units tab grouping and the union editor view models against entities built in memory.
 * EntityPricingTests creates the transactions and units, and an in-memory context stands in for
 * ISalesDataContext. Each test gets fresh fields, because xUnit creates a new class instance for
 * every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.OrderSettings;
using NormeRa.ViewModels.OrderSettings.TransactionUnionEditor;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>
	/// The order editor's Units tab and union editor view models, on entities held in memory.
	/// </summary>
	public class OrderEditorTests
	{
		private readonly EntityPricingTests _entities = new EntityPricingTests();
		private readonly ISalesDataContext _context = ArchiveAndSendTests.InMemory.Context().As<ISalesDataContext>();

		/// <summary>
		/// The cabinets differ only in their colour lists, since every one gets the same DLT entry,
		/// name, order code and quantity.
		/// </summary>
		private static Unit WallCabinet(params string[] colours)
		{
			var type = new DLTType { Id = Guid.NewGuid(), DLTTypeId = 1, DLTEntry = new DLTEntry { Id = 7, Name = "Oak" } };
			foreach (var colour in colours)
				type.Colors.Add(new Color { Id = Guid.NewGuid(), Name = colour });
			return new Unit { Id = Guid.NewGuid(), Name = "Wall cabinet", OrderCode = "WC60", Qty = 1, DLTType = type };
		}

		[Fact]
		public void UnitsOfDifferentColoursAreNotGroupedInEitherOrder()
		{
			// The White set is a subset of the White and Oak set. The comparison must hold in both
			// directions, so both orders still give two rows.
			var units = new[] { WallCabinet("White"), WallCabinet("White", "Oak") };
			var generator = new UnitGroupGenerator(true);

			Assert.Equal(2, generator.GenerateChildrenForUnitTab(units, false, _context).Count());
			Assert.Equal(2, generator.GenerateChildrenForUnitTab(Enumerable.Reverse(units), false, _context).Count());
		}

		[Fact]
		public void GroupRowAnnouncesTheNewSumWhenAChildsQtyChanges()
		{
			// The group holds two identical cabinets of quantity 2. When the first child's
			// quantity becomes 5, the sum is 5 + 2 = 7.
			var order = _entities.CreateTransaction(1001, ("Wall cabinet", 2, 25000, true), ("Wall cabinet", 2, 25000, true));
			var group = new UnitGroupTreeItem(order.Unit.ToArray(), true, false, _context);
			var raised = new List<string>();
			group.Qty.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

			((UnitTreeItem)group.Children.First()).Qty = 5; // as the child's text box does

			Assert.Equal(7, group.Qty.Value);
			Assert.Contains("Value", raised);
		}

		[Fact]
		public void UnionEditorRefreshListsAMemberAddedSince()
		{
			var union = new TransactionUnion { Id = Guid.NewGuid(), Name = "House", DateCreated = DateTime.Now };
			_entities.CreateTransaction(2001).TransactionUnion = union;
			_entities.CreateTransaction(2002).TransactionUnion = union;
			// The view model lists the members it finds at construction, so the third order added
			// below only shows up after Refresh.
			var general = new TransactionUnionEditorGeneralViewModel(union, _context, false);
			Assert.Equal(2, general.TransactionVms.Count);
			var raised = new List<string>();
			general.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

			_entities.CreateTransaction(2003).TransactionUnion = union;
			general.Refresh(); // as "Add to union" does

			Assert.Equal(3, general.TransactionVms.Count);
			Assert.Contains(nameof(general.TransactionVms), raised);
		}
	}
}
