/*
 * LINQ-style helpers over generic and non-generic sequences and dictionaries. The main one is
 * SynchronizeToCollection: its four public overloads cast a List or Collection to IList and pass
 * into one private method. That method matches target items to source items by key, then deletes,
 * updates or replaces them and appends items for unmatched sources. CustomValueSort ranks
 * arbitrary objects by how well a property, reached through FollowPropertyPath, matches a search
 * string, using string search and distance extensions from the Extensions namespace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ZALRIRO.Common.Utils.Extensions;

namespace ZALRIRO.Common.Utils
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// An empty sequence makes First() throw; the sequence is enumerated twice, once for First
        /// and once for All.
        /// </summary>
        public static bool AllSame<TSource, TProperty>(this IEnumerable<TSource> collection, Func<TSource, TProperty> getPropertyValue)
        {
            var firstValue = getPropertyValue(collection.First());
            if (collection.All(x => getPropertyValue(x).Equals(firstValue)))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Add throws ArgumentException on a key already in the target; keys copied before that key
        /// stay added.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            IDictionary<TKey, TValue> addedDictionary)
        {
            foreach (var key in addedDictionary.Keys)
            {
                dictionary.Add(key, addedDictionary[key]);
            }
        }
        
        public static void AddRange<TSource>(this ICollection<TSource> collection, params TSource[] items)
        {
            collection.AddRangeCustom(items);
        }

        public static void AddRangeCustom<TSource>(this ICollection<TSource> collection, IEnumerable<TSource> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// With no areEqual or actions, the target only loses items whose key matches no source
        /// item; nothing is added or changed.
        /// </summary>
        public static void SynchronizeToCollection<TItem, TOtherItem>(this IEnumerable<TItem> items,
            Collection<TOtherItem> targetList, Func<TItem, TOtherItem, bool> sameKey)
        {
            SynchronizeToCollection(items, (IList<TOtherItem>)targetList,
                sameKey, null, null, null, true);
        }

        /// <summary>
        /// Going through IList still calls Collection&lt;T&gt;.Add and Remove, so subclasses such
        /// as ObservableCollection raise their change events.
        /// </summary>
        public static void SynchronizeToCollection<TItem, TOtherItem>(this IEnumerable<TItem> items,
            Collection<TOtherItem> targetList, Func<TItem, TOtherItem, bool> sameKey,
            Func<TItem, TOtherItem, bool> areEqual, Func<TItem, TOtherItem> createItem = null,
            Action<TOtherItem, TItem> updateItem = null, bool deleteItems = true)
        {
            SynchronizeToCollection(items, (IList<TOtherItem>)targetList,
                sameKey, areEqual, createItem, updateItem, deleteItems);
        }
        
        public static void SynchronizeToCollection<TItem, TOtherItem>(this IEnumerable<TItem> items,
            List<TOtherItem> targetList, Func<TItem, TOtherItem, bool> sameKey)
        {
            SynchronizeToCollection(items, (IList<TOtherItem>)targetList,
                sameKey, null, null, null, true);
        }
        
        public static void SynchronizeToCollection<TItem, TOtherItem>(this IEnumerable<TItem> items,
            List<TOtherItem> targetList, Func<TItem, TOtherItem, bool> sameKey,
            Func<TItem, TOtherItem, bool> areEqual = null, Func<TItem, TOtherItem> createItem = null,
            Action<TOtherItem, TItem> updateItem = null, bool deleteItems = true)
        {
            SynchronizeToCollection(items, (IList<TOtherItem>)targetList,
                sameKey, areEqual, createItem, updateItem, deleteItems);
        }

        private static void SynchronizeToCollection<TItem, TOtherItem>(this IEnumerable<TItem> items,
            IList<TOtherItem> targetList, Func<TItem, TOtherItem, bool> sameKey,
            Func<TItem, TOtherItem, bool> areEqual = null, Func<TItem, TOtherItem> createItem = null,
            Action<TOtherItem, TItem> updateItem = null, bool deleteItems = true)
        {
            // areEqual and the actions must come together: a difference check with nothing to do
            // on difference, or actions with no way to detect a difference, is rejected.
            if (areEqual != null && createItem == null && updateItem == null) {
                throw new ArgumentException("Equality check without actions");
            }
            if ((createItem != null || updateItem != null) && areEqual == null) {
                throw new ArgumentException("Actions without equality check");
            }
            // Changes are queued and applied after the loop, because changing targetList while
            // foreach enumerates it would throw.
            var itemsToCreate = new List<TOtherItem>();
            var itemsToDelete = new List<TOtherItem>();
            // This copy shrinks as source items are matched, so each source item matches at most
            // one target item and only unmatched ones are left for creation.
            var remainingItems = new List<TItem>(items);

            foreach (var item in targetList)
            {
                var matchingItem = remainingItems.FirstOrDefault(x => sameKey(x, item));
                // For a value-type TItem, FirstOrDefault returns default when nothing matches, so
                // a source item equal to default, such as 0 for int, counts as no match.
                if (matchingItem != null && !matchingItem.Equals(default(TItem)))
                {
                    remainingItems.Remove(matchingItem);

                    if (areEqual == null || areEqual(matchingItem, item))
                    {
                        // nothing has changed
                        continue;
                    }
                    if (updateItem != null)
                    {
                        // update item
                        updateItem(item, matchingItem);
                        continue;
                    }
                    // Replacement: the old item is queued for removal and a new one built from the
                    // source item is appended later. If deleteItems is false, a changed item falls
                    // through and stays as it is.
                    if (createItem != null && deleteItems)
                    {
                        // due to no updateItem-member - execute delete and than create
                        itemsToDelete.Add(item);
                        itemsToCreate.Add(createItem(matchingItem));
                        continue;
                    }
                }

                // Reached for target items with no matching key and for changed items that could
                // be neither updated nor replaced.
                if (deleteItems)
                {
                    itemsToDelete.Add(item);
                }
            }

            // Deletions run before additions; Remove takes out the first element equal to each
            // queued item.
            itemsToDelete.ForEach(x => targetList.Remove(x));

            // Replacements are appended before new items, so replaced items move to the end.
            // Without createItem, unmatched source items are ignored.
            if (createItem != null)
            {
                itemsToCreate.ForEach(x => targetList.Add(x));
                remainingItems.ForEach(x => targetList.Add(createItem(x)));
            }
        }

        /// <summary>
        /// Lists use List&lt;T&gt;.ForEach; any other sequence is enumerated here, so a deferred
        /// query runs now.
        /// </summary>
        public static void ForEach<TObject>(this IEnumerable<TObject> objects, Action<TObject> action)
        {
            if (objects is List<TObject> objectList)
            {
                objectList.ForEach(action);
                return;
            }

            foreach (var o in objects)
            {
                action(o);
            }
        }

        /// <summary>
        /// Executes IEnumerable-Collection by enumerating the whole source sequence.
        /// </summary>
        /// <typeparam name="T">the type of the items in collection</typeparam>
        /// <param name="collection">IEnumerable</param>
        public static void Execute<T>(this IEnumerable<T> collection)
        {
            // ToList forces full enumeration so side effects inside a deferred query run; the list
            // is discarded.
            _ = collection.ToList();
        }

        /// <summary>
        /// AsQueryable over an in-memory sequence runs the expression with LINQ to Objects, so the
        /// predicate is compiled each time the query is enumerated.
        /// </summary>
        public static IQueryable<TSource> WhereAsQ<TSource>(this IEnumerable<TSource> source, Expression<Func<TSource, bool>> predicate) => source.AsQueryable().Where(predicate);
        
        /// <summary>
        /// Returns after the first element without reading the rest.
        /// </summary>
        public static bool Any(this System.Collections.IEnumerable source)
        {
            foreach (object x in source) {
                return true;
            }
            return false;
        }
        
        public static System.Collections.IEnumerable CustomValueSort(this System.Collections.IEnumerable source, string searchString, string searchField)
        {
            var sourceList = new List<object>(source.Cast<object>());
            
            if(string.IsNullOrEmpty(searchString))
            {
                // With no search string, items are ordered by the ToString of the whole item, and
                // searchField is ignored.
                sourceList = sourceList.OrderBy(x => x.ToString()).ToList();
                return sourceList;
            }
            
            // Both sides are upper-cased with the current culture so the match ignores case.
            searchString = searchString.ToUpper();
            
            var sortableList = new List<(object, int, double)>();
            foreach (var listItem in sourceList)
            {
                // searchField is a dot path such as "Customer.Name"; a null path compares the item
                // itself.
                var searchListItem = FollowPropertyPath(listItem, searchField).ToString().ToUpper();
                // Item3 subtracts in integers and then divides as double: distance 3 with length
                // 10 gives (3 - 10) / 10 = -0.7. A lower score means a closer match relative to
                // the item's length.
                sortableList.Add((listItem, searchString.BoyerMooreHorspoolSimpleSearch(searchListItem), (double)(searchString.DamerauLevenshteinDistanceTo(searchListItem) - searchListItem.Length) / searchListItem.Length));
            }

            // Items sort first by the position from the search and then by the Item3 score, lowest
            // first.
            return sortableList
                .OrderBy(x => x.Item2 < 0 ? int.MaxValue : x.Item2) // not found (-1) sorts last
                .ThenBy(x => x.Item3)
                .Select(x => x.Item1)
                .ToList();
        }
        
        /// <summary>
        /// Counts by enumerating the whole sequence.
        /// </summary>
        public static int Count(this System.Collections.IEnumerable source) {
            int num = 0;
            foreach (object x in source) {
                num++;
            }
            return num;
        }

        /// <summary>
        /// Each hop looks up a public property on the runtime type of the current value, so
        /// properties declared on derived types are found. The method returns null as soon as a
        /// name doesn't exist or a value on the way is null.
        /// </summary>
        private static object FollowPropertyPath(object value, string path)
        {
            if (path == null) return value;

            var currentType = value.GetType();

            foreach (var propertyName in path.Split('.'))
            {
                var property = currentType.GetProperty(propertyName);
                if (property == null || value == null) return null;

                value = property.GetValue(value, null);
                if (value == null) return null;

                currentType = value.GetType();
            }

            return value;
        }

        /// <summary>
        /// Wraps any single value in a one-element list, including null.
        /// </summary>
        public static List<T> AsList<T>(this T item)
        {
            return new List<T> { item };
        }
    }
}
