/*
 * Links a source type to a target type, with optional property name pairs. When bothWays is set,
 * it builds a mirror from target to source with each pair reversed. The mirror passes false, so it
 * makes no mirror of its own. An empty array of pairs becomes null, so HasPropertyMappings is true
 * only when at least one pair exists. The target type counts as a match only when a mirror exists.
 */
using System;
using System.Linq;

namespace ZALRIRO.Common.Utils.DataIntegration
{
    public class TypeMapping
    {
        private readonly TypeMapping _mirror;

        public TypeMapping(Type sourceType, Type targetType, bool bothWays = true, params PropertyMapping[] propertyMappings)
        {
            SourceType = sourceType;
            TargetType = targetType;

            if (propertyMappings != null && propertyMappings.Length == 0)
                propertyMappings = null;

            PropertyMappings = propertyMappings;

            if (bothWays)
            {
                _mirror = new TypeMapping(TargetType, SourceType, false, propertyMappings?.Select(x => x.Reverse()).ToArray());
            }
        }

        public Type SourceType { get; }
        public Type TargetType { get; }
        public PropertyMapping[] PropertyMappings { get; }

        public bool HasPropertyMappings => PropertyMappings != null;

        public bool HasMappingForType(Type sourceType)
        {
            return SourceType == sourceType || (_mirror != null && TargetType == sourceType);
        }

        public TypeMapping GetMappingForType(Type sourceType)
        {
            if (SourceType == sourceType)
                return this;

            if (TargetType == sourceType)
                return _mirror;

            return null;
        }
    }
}
