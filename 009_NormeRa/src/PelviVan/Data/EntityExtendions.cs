using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using ZALRIRO.Common.Utils.Helpers;

namespace NormeRa.PelviVan.Data
{
    /// <summary>
    /// Allows to find the normera context from an entity
    /// </summary>
    public static class EntityExtendions
    {
        /// <summary>
        /// A cache of weak references for entitys mapped to context
        /// </summary>
        private static readonly Dictionary<WeakReference, WeakReference> Cache =
            new Dictionary<WeakReference, WeakReference>();

        /// <summary>
        /// Gets the fuison sales context from a entity object
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static ISalesDataContext GetContext(this IEntityWithRelationships entity)
        {
            // Try from Cache
            var weakRef = Cache.Keys.SingleOrDefault(o => o.Target == entity);
            
            // On a cache miss the context is worked out from the entity's relationships and
            // stored.
            if (weakRef == null)
            {
                // Null not acceptable
                if (entity == null)
                    throw new ArgumentNullException("entity");
                // Find one relationship
                var firstRelation = entity.RelationshipManager.GetAllRelatedEnds().FirstOrDefault();
                // An entity with no relationship ends gives no route to its context.
                if (firstRelation == null)
                    throw new InvalidOperationException("No relationships found");
                // Create a query on the base of the relationship
                var sourceQuery = firstRelation.CreateSourceQuery() as ObjectQuery;
                // A detached entity yields no ObjectQuery and so has no context.
                if (sourceQuery == null)
                    throw new InvalidOperationException("The Entity is Detached");
                // The context is the context behind the source query
                var sourceContext = (NormeRaEntities)sourceQuery.Context;

                // Store in cache for later use
                weakRef = new WeakReference(entity);
                // Both sides are weak references so the cache keeps neither the entity nor its
                // context alive; entries whose targets are collected stay in the dictionary.
                Cache.Add(weakRef, new WeakReference(sourceContext));
            }
            // Target may be null if the context has since been collected.
            return (NormeRaEntities)Cache[weakRef].Target;
        }

        /// <summary>
        /// Include additional related entities (e. g. choose from a list of related entities)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="queryable"></param>
        /// <param name="include"></param>
        /// <returns></returns>
        public static IQueryable<T> Include<T>(this IQueryable<T> queryable, params string[] include)
        {
            // Only an Entity Framework ObjectQuery can take Include; any other queryable comes
            // back unchanged.
            var objectQuery = queryable as ObjectQuery<T>;
            if (objectQuery != null)
                foreach (var s in include)
                    objectQuery = objectQuery.Include(s);
            return objectQuery ?? queryable;
        }

        /// <summary>
        /// Trace underlying query string
        /// </summary>
        /// <param name="queryable"></param>
        /// <returns></returns>
        public static string ToTraceString(this IQueryable queryable)
        {
            var objectQuery = queryable as ObjectQuery;
            // Other queryables give a fixed text instead of SQL.
            return objectQuery != null ? objectQuery.ToTraceString() : "This is not an ObjectQuery";
        }

        /// <summary>
        /// Solved here: https://stackoverflow.com/questions/5151975/how-do-you-determine-propertys-attributes-in-code-first-entityframework-4
        /// </summary>
        /// <param name="salesEntity"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static int? GetMaxLength(this EntityObject salesEntity, string propertyName)
        {
            // Null means the property is not a string on this entity type or has no length limit.
            int? maxLength = null;

            // A new context is opened and disposed on every call just to read the model metadata.
            using (var context = NormeRaEntities.GetContext())
            {
                var maxLengths =
                    context.MetadataWorkspace
                        .GetItems(DataSpace.CSpace)
                        .Where(m => m.BuiltInTypeKind == BuiltInTypeKind.EntityType)
                        .SelectMany(meta => (meta as EntityType).Properties
                                .Where(p => p.DeclaringType.Name == salesEntity.GetType().Name && p.Name == propertyName
                                            && p.TypeUsage.EdmType.Name == "String"),
                            (meta, p) => p.TypeUsage.Facets["MaxLength"]);
                // null values will throw an error so we need to filter them out
                maxLengths = maxLengths.Where(o => o.Value != null && !o.IsUnbounded);

                // Only the first limit found is used.
                if (maxLengths.Any())
                    maxLength = Convert.ToInt32(maxLengths.First().Value);
            }
            return maxLength;
        }

        /// <summary>
        /// Returns one message per string property longer than its model limit; an empty list means
        /// all fit. For example, 60 characters with a limit of 50 gives one result.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidateStringFields(this EntityObject salesEntity)
        {
            var results = new List<ValidationResult>();

            foreach (var stringProperty in ReflectionHelper.GetStringProperties(salesEntity))
            {
                var maxLength = salesEntity.GetMaxLength(stringProperty.Key);
                // Null values and properties without a limit are skipped.
                if (maxLength != null && stringProperty.Value != null && stringProperty.Value.Length > maxLength)
                {
                    var errorMessage =
                        new ValidationResult(
                            string.Format(Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>(
                                    "Loc.Sales.FusionOrderImport.FieldLengthError", "Text",
                                    "The length of field '{0}' is {1}. Maximum allowed length for this field is {2}."),
                                stringProperty.Key, stringProperty.Value.Length, maxLength));
                    results.Add(errorMessage);
                }
            }
            return results;
        }
    }
}
