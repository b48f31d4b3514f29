/*
 * Byte-backed category codes with explicit numbers, so stored values keep their meaning if members
 * are reordered or added.
 */
namespace Common.Utils
{
    public enum ReportCategory : byte
    {
        /// <summary>
        /// None is zero, so it is the value of any unset or default ReportCategory.
        /// </summary>
        None = 0,

        KitchenUnit = 1,
        BedroomUnit = 2,
        BathroomUnit = 3,
        Decorative = 4,
        Worktop = 5,
        SanitaryWare = 6,
        Appliance = 7,
        Accessory = 8,
        TableChair = 9,
        Cupboard = 10,

        Service = 11,
        Fitting = 12,

        Delivery = 13,
        Miscellaneous = 14,
        Block = 15,
        Fixture = 16,
        Sundry = 17,
        SinkAndTap = 18,
        Terms = 19,
        Component = 20,
        ApplianceFreestanding = 21,

        StudyUnit = 22,
        SolidSurface = 23,

        Lighting = 24,
        BuildingWorks = 25,
        RecyclingCharge = 26,
    }
}
