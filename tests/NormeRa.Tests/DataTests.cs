
/*
 * Checks data-layer rules on entities built in memory. The two builders make a stored DLT type and
 * its order-file form from the same arguments, so the hash of DLT type defaults and FindDltType
 * can be compared across both shapes. Further tests cover privileges granted through a user's
 * group, cloning a settings snapshot with its group tree and structure numbers, how structure
 * number settings resolve per catalogue, defaults for a unit without a structure number, reuse of
 * archived files by hash, week rendering in report templates, and the version lookup on an archive
 * database that cannot be reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeRa.PelviVan.Data.Helpers;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Interfaces;
using Xunit;

namespace NormeRa.Tests
{
    /// <summary>
    /// The data layer's own rules on entities held in memory, not attached to a context.
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// Colours get FusionIds from 100 and a 1-based Index in argument order, and every type
        /// shares entry 7 "Oak"; NewXmlDltType numbers its colours the same way, so equal arguments
        /// describe the same type.
        /// </summary>
        private static DLTType NewDltType(int id, string description, params string[] colours)
        {
            var type = new DLTType { Id = Guid.NewGuid(), DLTTypeId = id, Description = description, DLTEntry = new DLTEntry { Id = 7, Name = "Oak" } };
            for (int i = 0; i < colours.Length; i++)
                type.Colors.Add(new Color { Id = Guid.NewGuid(), FusionId = 100 + i, Name = colours[i], Type = "Front", Index = i + 1 });
            return type;
        }

        /// <summary>
        /// Builds the order-file form with the same ids, values, colour types and indexes that
        /// NewDltType gives, which the hash and match comparisons below depend on.
        /// </summary>
        private static DLTTypeType NewXmlDltType(int id, string description, params string[] colours)
        {
            return new DLTTypeType
            {
                Id = id,
                Description = description,
                DLTEntry = new DLTTypeTypeDLTEntry { Id = 7, Value = "Oak" },
                Colours = new DLTTypeTypeColours
                {
                    Colour = colours.Select((c, i) => new DLTTypeTypeColoursColour { Id = 100 + i, Value = c, Type = "Front", Index = i + 1 }).ToArray()
                }
            };
        }

        /// <summary>
        /// Adds the types to a new defaults record in the order given.
        /// </summary>
        private static DltTypeDefaults NewDefaults(params DLTType[] types)
        {
            var defaults = new DltTypeDefaults { Id = Guid.NewGuid() };
            foreach (var type in types)
                defaults.DLTTypes.Add(type);
            return defaults;
        }

        [Fact]
        public void DltDefaultsHashOfStoredTypesEqualsTheHashOfTheOrderFileInAnyOrder()
        {
            var stored = NewDefaults(NewDltType(1, "Door", "White", "Black"), NewDltType(2, "Handle", "Steel"));
            var file = new[] { NewXmlDltType(2, "Handle", "Steel"), NewXmlDltType(1, "Door", "White", "Black") };

            var hash = DltTypeDefaults.GetHash(stored);

            Assert.Equal(64, hash.Length);
            // The file lists the types in the opposite order, yet the hash must be equal, so type
            // order does not change the hash.
            Assert.Equal(hash, DltTypeDefaults.GetHash(file));
            // Changing one colour name from Black to Grey must change the hash.
            Assert.NotEqual(hash, DltTypeDefaults.GetHash(new[] { NewXmlDltType(2, "Handle", "Steel"), NewXmlDltType(1, "Door", "White", "Grey") }));
        }

        [Fact]
        public void FindDltTypeNeedsTheSameColoursInTheSameOrder()
        {
            var door = NewDltType(1, "Door", "White", "Black");
            var defaults = NewDefaults(NewDltType(2, "Handle", "Steel"), door);

            // The door is returned as the very stored instance; the handle stored before it
            // differs by id and description.
            Assert.Same(door, defaults.FindDltType(NewXmlDltType(1, "Door", "White", "Black")));
            // The same colours in reverse order do not match, so colour order counts.
            Assert.Null(defaults.FindDltType(NewXmlDltType(1, "Door", "Black", "White")));
            // A different description alone is enough to prevent a match.
            Assert.Null(defaults.FindDltType(NewXmlDltType(1, "Drawer", "White", "Black")));
            // A file type without colours counts as having none, so it doesn't match a coloured door.
            Assert.Null(defaults.FindDltType(new DLTTypeType { Id = 1, Description = "Door", DLTEntry = new DLTTypeTypeDLTEntry { Id = 7, Value = "Oak" } }));
        }

        [Fact]
        public void UserHasExactlyThePrivilegesOfItsGroup()
        {
            var user = User.CreateUser();
            // A new user without a group has no privileges.
            Assert.False(user.HasPrivilege("Settings_Users"));

            var group = UserGroup.CreateUserGroup(Guid.NewGuid(), "Sellers");
            // HasPrivilege is checked against the second value here, "Settings_Users".
            group.Privileges.Add(UserPrivilege.CreateUserPrivilege("Edit users", "Settings_Users"));
            user.UserGroup = group;

            Assert.True(user.HasPrivilege("Settings_Users"));
            // A privilege the group does not hold is refused.
            Assert.False(user.HasPrivilege("Settings_Archiving"));
        }

        [Fact]
        public void SnapshotCloneCopiesGroupsAndStructureNumbersUnderNewKeys()
        {
            var snapshot = TransactionSettingsSnapshot.CreateTransactionSettingsSnapshot(Guid.NewGuid(), DateTime.Now);
            var parent = Group.CreateGroup(Guid.NewGuid(), "Kitchen", new PriceModifiers(), 1, snapshot.Id);
            var child = Group.CreateGroup(Guid.NewGuid(), "Doors", new PriceModifiers(), 2, snapshot.Id);
            // The child sits both in the parent's Children and in the snapshot's Groups, so the
            // clone must keep that link while producing exactly two groups.
            parent.Children.Add(child);
            snapshot.Groups.Add(parent);
            snapshot.Groups.Add(child);
            var number = StructureNumber.CreateStructureNumber(Guid.NewGuid(), 120, "Doors", snapshot.Id);
            snapshot.StructureNumbers.Add(number);
            // These settings refer to the child group, which the clone has to redirect to its own
            // copy.
            number.StructureNumberSettings.Add(new StructureNumberSettings { Id = Guid.NewGuid(), Group = child, DefaultPrinted = false });

            var clone = (TransactionSettingsSnapshot)snapshot.Clone();

            Assert.NotEqual(snapshot.Id, clone.Id);
            Assert.Equal(new[] { "Doors", "Kitchen" }, clone.Groups.Select(o => o.Name).OrderBy(o => o));
            // No cloned group may keep an original id.
            Assert.DoesNotContain(clone.Groups, o => o.Id == parent.Id || o.Id == child.Id);
            var clonedNumber = clone.StructureNumbers.Single();
            Assert.Equal(120, clonedNumber.Number);
            Assert.NotEqual(number.Id, clonedNumber.Id);
            // The copied settings point at the copy of the group, not at the original.
            var clonedGroup = clonedNumber.CalculatedGroup(null).CalculatedValue;
            Assert.Equal("Doors", clonedGroup.Name);
            // The copied Doors group's parent is the copied Kitchen, so the parent link is
            // remapped as well.
            Assert.Same(clone.Groups.Single(o => o.Name == "Kitchen"), clonedGroup.Parent);
        }

        [Fact]
        public void StructureNumberTakesTheCatalogueSettingOverTheDefaultRow()
        {
            var number = StructureNumber.CreateStructureNumber(Guid.NewGuid(), 120, "Doors", Guid.NewGuid());
            var catalogue = new FusionCatalogue { Id = Guid.NewGuid(), FusionId = 5 };
            var otherCatalogue = new FusionCatalogue { Id = Guid.NewGuid(), FusionId = 6 };

            // Without any settings row the built-in defaults apply: printed, not removed.
            Assert.True(number.CalculatedPrinted(catalogue).CalculatedValue);
            Assert.False(number.CalculatedRemoved(catalogue).CalculatedValue);

            // The first row has no catalogue and serves as the default row; the second applies
            // only to catalogue 5.
            number.StructureNumberSettings.Add(new StructureNumberSettings { Id = Guid.NewGuid(), DefaultPrinted = false, DefaultRemoved = true });
            number.StructureNumberSettings.Add(new StructureNumberSettings { Id = Guid.NewGuid(), FusionCatalogue = catalogue, DefaultPrinted = true });

            // For catalogue 5 the catalogue row's printed value true wins over the default row's
            // false.
            Assert.True(number.CalculatedPrinted(catalogue).CalculatedValue);
            // Catalogue 6 has no row of its own, so it falls back to the default row's false.
            Assert.False(number.CalculatedPrinted(otherCatalogue).CalculatedValue);
            // The catalogue row leaves Removed unset, so the default row decides.
            Assert.True(number.CalculatedRemoved(catalogue).CalculatedValue);
        }
        [Fact]
        public void UnitWithoutAStructureNumberIsPrintedAndPricedByProduct()
        {
            // The transaction has no settings snapshot, so the unit's structure number is not found.
            var unit = new Unit { Id = Guid.NewGuid(), Name = "Base cabinet", Transaction = new Transaction { Id = Guid.NewGuid() } };

            Assert.True(unit.CalculatedPrinted);
            Assert.True(unit.CalculatedNeedsSeparatePricingRow);
            Assert.Equal(PricingType.PriceByProduct, unit.CalculatedPricingType);
        }

        [Fact]
        public void ArchivedFileReusesTheDestinationFileWithTheSameHash()
        {
            var file = new DbFile { Id = Guid.NewGuid(), Hash = "0A1B", Data = new byte[] { 1, 2 } };
            var stored = new DbFile { Id = Guid.NewGuid(), Hash = "0A1B", Data = new byte[] { 1, 2 } };

            // An existing file with the same hash is returned itself instead of being copied.
            Assert.Same(stored, file.ArchiveClone(new[] { stored }.AsQueryable()));

            // With no match, a new DbFile is made under a new Id that keeps the hash and data.
            var copy = file.ArchiveClone(Enumerable.Empty<DbFile>().AsQueryable());
            Assert.NotEqual(file.Id, copy.Id);
            Assert.Equal(file.Hash, copy.Hash);
            // Assert.Equal compares arrays by content, so this does not tell whether the byte
            // array is shared.
            Assert.Equal(file.Data, copy.Data);
        }

        // 32.5: a report text "week {gt[7].AlternativeValue}" for a Date general text.
        [Fact]
        public void EmptyOrUnparsableDateGivesNoWeekInReportTexts()
        {
            Services.OverrideSingleton(new ArchiveAndSendTests.InMemory(typeof(IPublicSettings)).As<IPublicSettings>());
            var deliveryWeek = new GeneralText { Id = Guid.NewGuid(), Number = 7, Name = "Delivery week", FieldType = FieldType.Date };
            var transaction = new Transaction { Id = Guid.NewGuid() };
            // The value is linked to both the general text and the transaction, so the
            // transaction's template can resolve gt[7] through Number 7.
            var value = new GeneralTextValue { Id = Guid.NewGuid(), GeneralText = deliveryWeek, Transaction = transaction };

            // 3 June 2024 is the Monday that starts week 23 of 2024; empty or unreadable text
            // leaves only the literal "week ".
            foreach (var (text, rendered) in new[] { ("2024-06-03", "week 23/2024"), ("", "week "), ("not a date", "week ") })
            {
                value.Value = text;
                // The template is built anew on each pass, after the value has been set.
                Assert.Equal(rendered, transaction.CreateReportStringTemplate(new List<GeneralText> { deliveryWeek }, Guid.Empty).Render("week {gt[7].AlternativeValue}"));
            }
        }

        [Fact]
        public void ArchiveDatabaseThatCannotBeOpenedHasNoVersion()
        {
            ArchiveDatabase.DatabaseError error;

            // An unknown provider name makes the connection fail: the version is null and the
            // error reports that no connection could be made.
            Assert.Null(ArchiveDatabase.GetDatabaseVersion("No.Such.Provider", "Data Source=archive.sdf", out error));
            Assert.Equal(ArchiveDatabase.DatabaseError.ErrorCouldNotConnectToDatabase, error);
        }
    }
}
