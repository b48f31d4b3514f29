using System.Windows;

namespace Common.UI
{
    public partial class DefaultResources : ResourceDictionary
    {
    }
}
