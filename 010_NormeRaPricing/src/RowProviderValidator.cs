/*
 * Checks pricing rows against the order's units and returns a localized warning text for each
 * mismatch. ValidateRows gathers the warnings of every row. Single-unit view models are checked
 * for amount and removal, and multi-unit rows also for group name. Each warning names its row by a
 * readable path from GetPriceRowPath.
 */
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using System.Collections.Generic;
using Tomers.WPF.Localization;

namespace NormeRa.Pricing {

    public static class RowProviderValidator {
        /// <summary>
        /// Adding to a list runs the lazy iterators below to the end before returning.
        /// </summary>
        public static IEnumerable<string> ValidateRows(IEnumerable<PriceRowViewModel> priceRows) {
            var result = new List<string>();
            foreach (var priceRow in priceRows) {
                result.AddRange(ValidateRow(priceRow));
            }
            return result;
        }

        private static IEnumerable<string> ValidateRow(PriceRowViewModel priceRow) {
            if (priceRow is PriceRowUnitViewModel unitVM) {
                return ValidateUnitRow(unitVM.UnitPriceRow);
            } else if (priceRow is PriceRowMultipleUnits multipleUnits) {
                return ValidatePriceRowWithMultipleUnits(multipleUnits);
            }
            // Any other view model type produces no warnings.
            return new string[] { };
        }

        private static IEnumerable<string> ValidatePriceRowWithMultipleUnits(PriceRowMultipleUnits priceRowMultipleUnits) {
            // Both messages are translated once per call, with the English text passed as default;
            // {0} is the row path, {1} the pricing amount and {2} the order amount.
            var msgAmountDiffers = LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Pricing.RowProviderValidator.WarningAmountDiffers", "Text", "Price row {0} amount differs from unit's amount in order (pricing amount: {1}; order amount: {2})");
            var msgGroupDiffers = LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Pricing.RowProviderValidator.WarningGroupDiffers", "Text", "Price row {0} group differs from unit's group in order (pricing group: {1}; order group: {2})");

            foreach (IPriceRowUnit unitRow in priceRowMultipleUnits.GroupedUnitRows) {
                // Rows without a Unit have no order unit to compare with, so they skip the amount,
                // group and removal checks.
                if (unitRow.Unit != null) {
                    if (!unitRow.Unit.Amount.AlmostEquals(unitRow.Amount)) {
                        yield return msgAmountDiffers.FormatEx(GetPriceRowPath(unitRow), unitRow.Amount, unitRow.Unit.Amount);
                    }
                }
                // Finds the nearest ancestor that is a group row; without one the group check is
                // skipped.
                IPriceRowBase rootParent = unitRow.Parent;
                while (rootParent != null && !(rootParent is IPriceRowGroup)) {
                    rootParent = rootParent.Parent;
                }
                if (rootParent != null) {
                    if (unitRow.Unit != null && unitRow.Unit.Group != null) {
                        // The group row's Header is compared as text with the unit group's Name,
                        // so any difference in the header counts as a mismatch.
                        if (rootParent.Header != unitRow.Unit.Group.Name) {
                            yield return msgGroupDiffers.FormatEx(GetPriceRowPath(unitRow), rootParent.Header, unitRow.Unit.Group.Name);
                        }
                    }
                }
                if (unitRow.Unit != null) {
                    if (unitRow.Unit.IsRemoved) {
                        // This message is translated anew for each removed unit, not once per
                        // call.
                        var msg = LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Pricing.RowProviderValidator.WarningUnitIsRemoved", "Text", "Price row {0} unit is removed from product list");
                        yield return msg.FormatEx(GetPriceRowPath(unitRow));
                    }
                }
            }
        }

        /// <summary>
        /// Prepends each ancestor's header and then the room name, joined by " / ". Example: room
        /// Kitchen, group Cabinets and row Door give Kitchen / Cabinets / Door.
        /// </summary>
        private static string GetPriceRowPath(IPriceRowBase priceRow) {
            string path = priceRow.Header;
            IPriceRowBase parent = priceRow.Parent;
            while (parent != null) {
                path = parent.Header + " / " + path;
                parent = parent.Parent;
            }
            if (priceRow.Room != null) {
                path = priceRow.Room.Name + " / " + path;
            }
            return path;
        }

        /// <summary>
        /// Single unit rows get only the amount and removal checks, with no group comparison.
        /// </summary>
        private static IEnumerable<string> ValidateUnitRow(IPriceRowUnit unitRow) {
            if (unitRow.Unit != null) {
                if (!unitRow.Unit.Amount.AlmostEquals(unitRow.Amount)) {
                    var warningAmountDiffers = LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Pricing.RowProviderValidator.WarningAmountDiffers", "Text", "Price row {0} amount differs from unit's amount in order (pricing amount: {1}; order amount: {2})");
                    yield return warningAmountDiffers.FormatEx(GetPriceRowPath(unitRow), unitRow.Amount, unitRow.Unit.Amount);
                }
            }
            if (unitRow.Unit != null) {
                if (unitRow.Unit.IsRemoved) {
                    var warning = LanguageDictionary.Current.Translate<string>("Loc.NormeRa.Pricing.RowProviderValidator.WarningUnitIsRemoved", "Text", "Price row {0} unit is removed from product list");
                    yield return warning.FormatEx(GetPriceRowPath(unitRow));
                }
            }
        }
    }
}
