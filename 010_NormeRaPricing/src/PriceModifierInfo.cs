/*
 * Captures the user-editable pricing values of one price row (user modifier, discounts, seller
 * multiplier and the data of rows the user added) and writes them back to a row later. Get builds
 * the snapshot, keyed by the path identifier from GetFullIdentifier. Apply copies the values onto
 * a row, and refuses unless that row has the same path identifier or force is set.
 * GetFullIdentifier joins the room with one GetPartialIdentifier per level, so a snapshot matches
 * a row by its place in the room and row tree.
 */
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.Pricing.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeRa.Pricing {
    public class PriceModifierInfo {
        public string FullPriceModifierIdentifier { get; set; }
        public double UserModifier { get; set; }
        public string GroupPricingIdentifier { get; set; }
        public PriceModifierInfo() {
        }

        /// <summary>
        /// Returns null for rows that are neither additional nor unit rows, such as group rows.
        /// GroupPricingIdentifier stays empty when no group with a Group is found.
        /// </summary>
        internal static PriceModifierInfo Get(IPriceRowBase priceRow) {
            var pi = new PriceModifierInfo();
            pi.FullPriceModifierIdentifier = GetFullIdentifier(priceRow);
            pi.RoomIdentifier = (priceRow.Room == null) ? null : priceRow.Room.PricingIdentifier;
            pi.GroupPricingIdentifier = "";
            // The group comes from the direct parent, which is cast to IPriceRowGroup, so a parent
            // of another type throws InvalidCastException; a parentless row is used only if it is
            // itself a group.
            var priceRowGroup = priceRow.Parent != null ? (IPriceRowGroup)priceRow.Parent : (priceRow is IPriceRowGroup) ? (IPriceRowGroup)priceRow : null;
            if (priceRowGroup != null && priceRowGroup.Group != null) {
                pi.GroupPricingIdentifier = priceRowGroup.Group.PricingIdentifier;
            }

            var priceRowAdditional = priceRow as IPriceRowAdditional;
            var priceRowUnit = priceRow as IPriceRowUnit;
            if (priceRowAdditional != null) {
                pi.UserModifier = priceRowAdditional.UserModifier;
                // An additional row without AdditionalRow was added by the user, so its header and
                // fixed price are stored to recreate it.
                if (priceRowAdditional.AdditionalRow == null) {
                    pi.UserAddedRowType = NormeRa.Pricing.UserAddedRowType.AdditionalRowLevel;
                    pi.UserAddedRowHeader = priceRowAdditional.Header;
                    pi.UserAddedRowFusionPrice = priceRowAdditional.FixedPrice;
                }
            } else if (priceRowUnit != null) {
                // A unit row without Unit was added by the user; the parent's full identifier is
                // kept so the row can be put back under the same parent.
                if (priceRowUnit.Unit == null) {
                    pi.UserAddedRowType = NormeRa.Pricing.UserAddedRowType.TransactionLevel;
                    pi.UserAddedRowFusionPrice = priceRowUnit.OnePiecePrice;
                    pi.UserAddedRowHeader = priceRowUnit.Header;
                    pi.UserAddedRowParentIdentifier = priceRowUnit.Parent == null ? null : GetFullIdentifier(priceRowUnit.Parent);
                }
                pi.CustomerDiscount = priceRowUnit.CustomerDiscount;
                pi.FactoryDiscount1 = priceRowUnit.FactoryDiscount1;
                pi.FactoryDiscount2 = priceRowUnit.FactoryDiscount2;
                pi.FactoryDiscount3 = priceRowUnit.FactoryDiscount3;
                pi.SellerMultiplier = priceRowUnit.SellerMultiplier;
            } else {
                return null;
            }
            return pi;
        }

        /// <summary>
        /// Additional rows receive only UserModifier; any other row type throws.
        /// </summary>
        internal void Apply(IPriceRowBase priceRow, bool force, bool adjustSellerTotalToMatchFusionPrice) {
            if (!force) {
                if (this.FullPriceModifierIdentifier != GetFullIdentifier(priceRow)) {
                    throw new InvalidOperationException("Price modifier identifiers do not match!");
                }
            }
            var priceRowAdditional = priceRow as IPriceRowAdditional;
            var priceRowUnit = priceRow as IPriceRowUnit;
            if (priceRowAdditional != null) {
                priceRowAdditional.UserModifier = this.UserModifier;
            } else if (priceRowUnit != null) {
                if (priceRowUnit.Unit == null) {
                    if (UserAddedRowFusionPrice != null) {
                        priceRowUnit.OnePiecePrice = UserAddedRowFusionPrice.Value;
                        priceRowUnit.Header = UserAddedRowHeader;
                    }
                }
                priceRowUnit.CustomerDiscount = this.CustomerDiscount;
                priceRowUnit.FactoryDiscount1 = this.FactoryDiscount1;
                priceRowUnit.FactoryDiscount2 = this.FactoryDiscount2;
                priceRowUnit.FactoryDiscount3 = this.FactoryDiscount3;
                if (adjustSellerTotalToMatchFusionPrice) {
                    // With adjustment on, the stored SellerMultiplier is ignored and replaced by
                    // the inverse of the combined factory factor; CustomerDiscount takes no part.
                    // Example: discounts 20, 10 and 0 give 0.8 × 0.9 × 1 = 0.72 and a multiplier
                    // of about 1.389.
                    var totalNetFim = (1.0 - FactoryDiscount1 / 100.0) * (1.0 - FactoryDiscount2 / 100.0) * (1.0 - FactoryDiscount3 / 100.0);
                    // A 100 percent discount makes the factor 0 and 1/0 infinity; whenever
                    // GetActualNumberOrNull yields null the multiplier becomes 1.0.
                    priceRowUnit.SellerMultiplier = (1 / totalNetFim).GetActualNumberOrNull() ?? 1.0;
                } else {
                    priceRowUnit.SellerMultiplier = this.SellerMultiplier;
                }
            } else {
                throw new InvalidOperationException("Cannot apply price modifiers");
            }
        }

        /// <summary>
        /// Additional rows are wrapped in *** to keep them apart from unit and group identifiers;
        /// rows without a backing object use their header. Other row types give an empty string.
        /// </summary>
        internal static string GetPartialIdentifier(IPriceRowBase priceRow) {
            if (priceRow is IPriceRowAdditional an) {
                var header = an.AdditionalRow == null ? an.Header : an.AdditionalRow.PricingIdentifier;
                return "***" + header + "***";
            } else if (priceRow is IPriceRowUnit u) {
                if (u.Unit == null) {
                    return u.Header;
                } else {
                    return u.Unit.PricingIdentifier;
                }
            } else if (priceRow is IPriceRowGroup g) {
                if (g.Group != null) {
                    return g.Group.PricingIdentifier;
                } else {
                    return g.Header + "<group_row_without_a_group>";
                }
            } else if (priceRow == null) {
                throw new InvalidOperationException("Cannot get partial identifier");
            }
            return string.Empty;
        }

        /// <summary>
        /// Walks up to the root, appends the room identifier or the text null, then reverses so the
        /// path starts at the room. Example: room R, group G, unit U give R---G---U. priceRow must
        /// not be null, because Room is read after the loop.
        /// </summary>
        internal static string GetFullIdentifier(IPriceRowBase priceRow) {
            var curPr = priceRow;
            var result = new List<string>();
            while (curPr != null) {
                result.Add(GetPartialIdentifier(curPr));
                curPr = curPr.Parent;
            }
            result.Add(priceRow.Room == null ? "null" : priceRow.Room.PricingIdentifier);
            result.Reverse();
            return string.Join("---", result);
        }

        public string UserAddedRowHeader { get; set; }
        public string UserAddedRowParentIdentifier { get; set; }
        public double? UserAddedRowFusionPrice { get; set; }
        public UserAddedRowType? UserAddedRowType { get; set; }

        public double CustomerDiscount { get; set; }
        public double FactoryDiscount1 { get; set; }
        public double FactoryDiscount2 { get; set; }
        public double FactoryDiscount3 { get; set; }
        public double SellerMultiplier { get; set; }
        public string RoomIdentifier { get; set; }
    }
}
