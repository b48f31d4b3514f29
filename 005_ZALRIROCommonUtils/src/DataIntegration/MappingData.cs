/*
 * Holds the type mappings and finds one for a source type, searching them in order so the first
 * match wins, including a reversed mirror.
 */
using System;
using System.Linq;

namespace ZALRIRO.Common.Utils.DataIntegration
{
    public class MappingData
    {
        private readonly TypeMapping[] _typeMappings;

        public MappingData(params TypeMapping[] typeMappings)
        {
            _typeMappings = typeMappings;
        }

        internal bool HasIntegrationForType(Type sourceType)
        {
            return _typeMappings.Any(x => x.HasMappingForType(sourceType));
        }

        public TypeMapping this[Type sourceType]
        {
            get
            {
                return _typeMappings.First(x => x.HasMappingForType(sourceType)).GetMappingForType(sourceType);
            }
        }
    }
}
