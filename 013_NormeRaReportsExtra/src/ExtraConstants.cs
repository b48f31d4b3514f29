/*
 * Names integer identifiers for general text entries: report version, guarantee and delivery
 * texts.
 */
namespace NormeRa.Reports.Extra
{
    public static class ExtraConstants
    {
        public const int GeneralTextReportVersion = 603;
        public const int GeneralTextGuaranteeText = 605;
        public const int GeneralTextDeliveryText = 606;
    }
}
