/*
 * Deep-copies an object graph into instances of other types, following the type and property
 * mappings held in a MappingData. CloneObject looks up the mapping for a source's type, creates
 * the target, and hands both to SetTargetProperties. SetTargetProperties copies explicitly mapped
 * properties first, then every remaining target property with the same name. SetValue recurses
 * back into CloneObject for reference values. A per-call cache from source to target makes objects
 * that appear more than once, or in cycles, map to one shared target.
 */
using ZALRIRO.Common.Utils.Helpers;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIRO.Common.Utils.DataIntegration
{
    public class DataIntegration
    {
        private readonly MappingData _mappingData;
        /// <summary>
        /// Source-to-target map for the current Clone or CopyProperties call; each of those calls
        /// replaces it, so no state carries over between them.
        /// </summary>
        private Dictionary<object, object> _cachedObjects = new Dictionary<object, object>();
        /// <summary>
        /// Optional hook that returns an existing target for a source; a non-null result is cached
        /// and used as is, with none of its properties copied.
        /// </summary>
        private readonly Func<object, object> _getExisting;
        /// <summary>
        /// Optional translation of a runtime type before mapping lookup; when null, the runtime
        /// type is used directly.
        /// </summary>
        private readonly Func<Type, Type> _getRealType;
        /// <summary>
        /// Optional hook run on each newly created target before any of its properties are set.
        /// </summary>
        private readonly Action<object> _afterCreate;

        public DataIntegration(MappingData mappingData, Func<object, object> getExisting = null, Func<Type, Type> getRealType = null, Action<object> afterCreate = null)
        {
            _mappingData = mappingData;
            _getExisting = getExisting;
            _getRealType = getRealType;
            _afterCreate = afterCreate;
        }

        public TTarget Clone<TTarget>(object source)
        {
            _cachedObjects = new Dictionary<object, object>();
            return (TTarget)CloneObject(source);
        }

        /// <summary>
        /// Fills an existing target instead of creating one; the target still comes from the caller
        /// even when getExisting is set.
        /// </summary>
        public void CopyProperties(object source, object target)
        {
            _cachedObjects = new Dictionary<object, object>();
            var sourceType = _getRealType == null ? source.GetType() : _getRealType(source.GetType());
            var mappingsForType = GetMappingsForType(sourceType);
            var targetType = mappingsForType.TargetType;
            // Registering the pair first means a reference back to source inside the graph
            // resolves to this target.
            _cachedObjects.Add(source, target);
            SetTargetProperties(source, target, sourceType, targetType, mappingsForType);
        }

        private object CloneObject(object source)
        {
            // A source already seen returns its earlier target, which stops endless recursion on
            // cycles.
            if (_cachedObjects.ContainsKey(source))
                return _cachedObjects[source];

            if (_getExisting != null)
            {
                var o = _getExisting(source);
                if (o != null)
                {
                    _cachedObjects.Add(source, o);
                    return o;
                }
            }


            var sourceType = _getRealType == null ? source.GetType() : _getRealType(source.GetType());
            var mappingsForType = GetMappingsForType(sourceType);
            var targetType = mappingsForType.TargetType;
            var target = targetType.CreateInstance();
            // Cached before properties are set so that nested references to this source reuse the
            // unfinished target.
            _cachedObjects.Add(source, target);
            _afterCreate?.Invoke(target);
            SetTargetProperties(source, target, sourceType, targetType, mappingsForType);

            return target;
        }

        private void SetTargetProperties(object source, object target, Type sourceType, Type targetType, TypeMapping mappingsForType)
        {
            var cachedGetValueFunctions = sourceType.GetCachedGetValueFunctions();
            var cachedSetValueFunctions = targetType.GetCachedSetValueFunctions();

            // Every target property starts here, and explicitly mapped ones are removed so that a
            // same-name copy cannot overwrite them. With mapping Id to Key, Key is removed and
            // Name is still copied from source Name.
            var unmappedTargetProperties = targetType.GetCachedProperties().ToList();

            if (mappingsForType.HasPropertyMappings)
            {
                foreach (var propertyMapping in mappingsForType.PropertyMappings)
                {
                    var targetProperty = mappingsForType.TargetType.GetCachedProperty(propertyMapping.TargetPropertyName);
                    unmappedTargetProperties.Remove(targetProperty);

                    // Each mapped source name must have a getter, since the dictionary indexer
                    // throws otherwise.
                    var sourceValue = cachedGetValueFunctions[propertyMapping.SourcePropertyName](source);
                    SetValue(target, cachedSetValueFunctions, targetProperty, sourceValue);
                }
            }

            foreach (var propertyInfo in unmappedTargetProperties)
            {
                // Target properties with no same-named getter on the source keep their values.
                if (!cachedGetValueFunctions.ContainsKey(propertyInfo.Name))
                    continue;

                var props = cachedGetValueFunctions[propertyInfo.Name](source);
                SetValue(target, cachedSetValueFunctions, propertyInfo, props);
            }
        }

        private void SetValue(object targetObject, Dictionary<string, Action<object, object>> setValueActions, System.Reflection.PropertyInfo targetProperty, object value)
        {
            // Target properties with no setter entry are skipped silently.
            if (!setValueActions.ContainsKey(targetProperty.Name))
                return;

            var setValueAction = setValueActions[targetProperty.Name];

            // Null, value-type and string values are assigned directly without cloning.
            if (value == null || targetProperty.PropertyType.IsValueType || targetProperty.PropertyType == typeof(string))
            {
                setValueAction(targetObject, value);
                return;
            }

            // Only properties typed exactly as ICollection<T> take this path; a new List<T> is
            // assigned first and then filled with clones of the items, skipping null items.
            if (targetProperty.PropertyType.IsGenericType && targetProperty.PropertyType.GetGenericTypeDefinition() == typeof(ICollection<>))
            {
                var newListInstance = (IList)typeof(List<>).MakeGenericType(targetProperty.PropertyType.GenericTypeArguments[0]).CreateInstance();
                setValueAction(targetObject, newListInstance);

                foreach (var v in (IEnumerable)value)
                {
                    if (v == null)
                        continue;

                    var cloneObject = CloneObject(v);
                    newListInstance.Add(cloneObject);
                }

                return;
            }

            {
                // Any other reference value is cloned recursively, so its type needs a mapping or
                // GetMappingsForType throws.
                var cloneObject = CloneObject(value);
                setValueAction(targetObject, cloneObject);
            }
        }

        private TypeMapping GetMappingsForType(Type sourceType)
        {
            // An unmapped type stops the whole copy with an ArgumentException naming the type.
            if (!_mappingData.HasIntegrationForType(sourceType))
                throw new ArgumentException("Mapping is missing for type " + sourceType.FullName + "!");

            return _mappingData[sourceType];
        }
    }
}
