/*
 * Adds factories for user-specific and global settings view controls, typed as object.
 */
namespace NormeRa.Reporting
{
    public interface IReportSettingsWithCustomView : IReportSettingsBase
    {
        object CreateUserSpecificViewControl();
        object CreateGlobalViewControl();
    }
}
