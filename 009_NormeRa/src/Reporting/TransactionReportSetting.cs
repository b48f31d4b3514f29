/*
 * Pairs a display name with a storage key. The key is fixed at construction, while the name stays
 * writable.
 */
namespace NormeRa.Reporting
{
    public class TransactionReportSetting
    {
        public TransactionReportSetting(string name, string databaseKey)
        {
            Name = name;
            DatabaseKey = databaseKey;
        }

        public string Name { get; set; }
        public string DatabaseKey { get; private set; }
    }
}
