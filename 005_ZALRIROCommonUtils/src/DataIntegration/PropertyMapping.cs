/*
 * Pairs a source property name with a target property name. Reverse swaps the two, which gives the
 * opposite direction of a two-way mapping.
 */
namespace ZALRIRO.Common.Utils.DataIntegration
{
    public class PropertyMapping
    {
        public PropertyMapping(string sourcePropertyName, string targetPropertyName)
        {
            SourcePropertyName = sourcePropertyName;
            TargetPropertyName = targetPropertyName;
        }

        public string SourcePropertyName { get; }

        public string TargetPropertyName { get; }

        internal PropertyMapping Reverse()
        {
            return new PropertyMapping(TargetPropertyName, SourcePropertyName);
        }
    }
}
