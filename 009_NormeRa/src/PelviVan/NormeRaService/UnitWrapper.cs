using System;
using System.Collections.Generic;
using System.Linq;

using NormeRa.PelviVan.Data;

using ZALRIRO.Common.Utils;

namespace NormeRa.PelviVan.NormeRaService
{
    /// <summary>
    /// This class is used when doing calculations to hold units which are used by the NormeRaService,
    /// but the rules specific to NormeRa's transaction and unit. For example the distinction between
    /// annotated and graphical units can be done here.
    ///
    /// The root wrapper will wrap the root unit of all units in a transaction but is otherwise empty.
    /// </summary>
    public class UnitWrapper
    {
        /// <summary>
        /// Normal constructor
        /// </summary>
        public UnitWrapper()
        {
            _children = new List<UnitWrapper>();
        }

        /// <summary>
        /// The unit object from the transaction
        /// </summary>
        public Unit Unit { get; set; }

        //<shared>
        /// <summary>
        /// Accessor to parent and maintainer of both references in the relationship
        /// </summary>
        public UnitWrapper Parent
        {
            get
            {
                return _parent;
            }
            private set
            {
                //Remove from current parent
                if (_parent != null &&
                    _parent.Children.Contains(this))
                {
                    _parent._children.Remove(this);
                }
                _parent = value;

                // ReSharper disable RedundantCheckBeforeAssignment - Code is part of the common code base and may or may not change later on
                //Add to new parent
                if (_parent != null &&
                    !_parent.Children.Contains(this))
                {
                    // AddChild is used so the new parent's list and this reference stay paired.
                    _parent.AddChild(this);
                }
                // ReSharper restore RedundantCheckBeforeAssignment
            }
        }

        /// <summary>
        /// all my children
        /// </summary>
        public IEnumerable<UnitWrapper> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Adds a unit to the wrapper
        /// </summary>
        /// <param name="unit">the unit to add</param>
        public void AddChild(UnitWrapper unit)
        {
            // The child is listed before Parent is set, so the setter finds it already present and
            // does not add it twice. A null child is still added to the list.
            _children.Add(unit);
            if (unit != null && unit.Parent != this)
            {
                unit.Parent = this;
            }
        }

        //</shared>

        public void RemoveChild(UnitWrapper unitWrapper)
        {
            _children.Remove(unitWrapper);
            // The child is removed first, so the setter finds nothing left to remove.
            unitWrapper.Parent = null;
        }

        /// <summary>
        /// Builds the service form of this unit and, recursively, of all its children.
        /// </summary>
        public UnitCom ToUnitCom(double vat, List<DLTType> allDltTypes, ISalesDataContext context)
        {
            UnitCom result = new UnitCom();

            result.IsRemoved = Unit.IsRemoved;
            result.Amount = Unit.Qty;
            result.CatalogueId = Unit.Catalogue.Id;
            result.CatalogueVersion = Unit.Catalogue.Version;
            result.CatalogueName = Unit.Catalogue.Name;
            result.Code = Unit.Name; // For backwards compatibility (name was the old code field)
            result.Description = Unit.Description;
            // A unit without a calculated group is sent with Guid.Empty.
            result.GroupId = Unit.CalculatedGroup == null ? Guid.Empty : Unit.CalculatedGroup.Id;
            result.CargoUnits = Unit.CargoUnits;
            result.Dimensions = new DimensionsCom
            {
                X = Unit.Dimensions.X,
                Y = Unit.Dimensions.Y,
                Z = Unit.Dimensions.Z,
                IsFixed = Unit.Dimensions.IsFixed
            };

            result.Coordinates = new CoordinatesCom
            {
                X = Unit.Coordinates.X,
                Y = Unit.Coordinates.Y,
                Z = Unit.Coordinates.Z,
            };

            result.AnnotationNumber = Unit.AnnotationNumber;

            if (allDltTypes == null)
            {
                result.DltType = Unit.DLTType == null ? new DltTypeCom() : Unit.DLTType.ToDltTypeCom();
            }
            else
            {
                // SingleOrDefault throws if allDltTypes holds two entries with this id. A missing
                // id gives an empty DltTypeCom.
                DLTType selectedDltType = allDltTypes.SingleOrDefault(o => o.Id == Unit.DltTypeId);
                result.DltType = selectedDltType == null ? new DltTypeCom() : selectedDltType.ToDltTypeCom();
            }

            result.HandednessStr = Unit.Handedness;
            result.InstallationUnits = Unit.InstallUnits;
            result.Name = Unit.OrderCode;
            result.NodeUsageValue = Unit.StructureNumber;

            // Turns a VAT percentage into a factor: 25 gives 1.25.
            double vatFactor = 1 + vat / 100;

            // Replicate the given vatbehavior enum-approach from desktop NormeRa
            if (Unit.Transaction.PriceRows != null)
            {
                // The price row is matched by reference to this exact Unit instance, not by id.
                PriceRowStandard dstPriceRow = Unit.Transaction.PriceRows.OfType<PriceRowStandard>().SingleOrDefault(o => ReferenceEquals(o.Unit, Unit));

                if (dstPriceRow != null)
                {
                    double amount = dstPriceRow.Amount ?? 0;
                    // Amounts at or near zero skip pricing, so the prices and comment keep their
                    // defaults.
                    if (!amount.AlmostEquals(0, 0.00001))
                    {
                        // Net price per unit: a row price of 250 with VAT 25 and amount 2 gives
                        // 250 / 1.25 / 2 = 100.
                        result.FusionPrice = (dstPriceRow.FusionPrice / vatFactor / amount).GetActualNumberOrZero();
                        result.CustomerPrice = (dstPriceRow.CustomerPrice / vatFactor / amount).GetActualNumberOrZero();
                        result.FactoryPrice = (dstPriceRow.FactoryPrice3 / vatFactor / amount).GetActualNumberOrZero();
                        result.Comment = dstPriceRow.Comment;
                    }
                }
            }

            result.FusionIndexPath = Unit.Index;

            result.DltTypeDefaults = null;

            if (Unit.DltTypeDefaults != null && Unit.DltTypeDefaults.DLTTypes != null)
            {
                // With a null context this stays null. First throws if no stored defaults row has
                // this id.
                result.DltTypeDefaults = context?.GetQuery<DltTypeDefaults>()
                                                .Include("DLTTypes.Colors")
                                                .Where(x => x.Id == Unit.DltTypeDefaults.Id).First()
                                                .DLTTypes.Select(x => x.ToDltTypeCom()).ToArray();
            }

            result.ParameterReplacements = Unit.UnitParameterReplacements.Select(o => new ParameterValueCom
            {
                ParameterId = o.ParameterId,
                Value = o.Value
            }).ToArray();

            // Children are converted with the same VAT, type list and context.
            result.SubUnits = Children.Select(o => o.ToUnitCom(vat, allDltTypes, context)).ToArray();
            return result;
        }

        /// <summary>
        /// backing
        /// </summary>
        private readonly List<UnitWrapper> _children;

        private UnitWrapper _parent;
    }
}
