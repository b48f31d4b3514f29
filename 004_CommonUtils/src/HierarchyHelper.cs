/*
 * Flattens trees into sequences in depth-first pre-order: each node is produced before its
 * children, with depth counted from 0 at the root. Every public method drives the one recursive
 * iterator, supplying an identity transform, no grouping or a list of roots as needed. Evaluation
 * is lazy, so getChildren runs only as results are enumerated, and a cycle among children makes
 * enumeration endless.
 */
using System;
using System.Collections.Generic;

namespace Common.Utils
{
    public static class HierarchyHelper
    {
        public static IEnumerable<T> Flatten<T>(T obj, Func<T, IEnumerable<T>> getChildren)
        {
            return FlattenAndTransform<T, T>(obj, getChildren, (o, level) => o);
        }

        /// <summary>
        /// When groupTransformedChildren is set, it receives each child's whole transformed
        /// subtree, root first, and may reorder or filter it before its items are yielded. Example:
        /// root R with children A and B, where A has child C, yields R at 0, then A at 1, C at 2,
        /// then B at 1.
        /// </summary>
        private static IEnumerable<TOut> PrivateFlattenAndTransformAndGroup<TIn, TOut>(TIn obj, Func<TIn, IEnumerable<TIn>> getChildren, Func<TIn, int, TOut> transform, Func<IEnumerable<TOut>, IEnumerable<TOut>> groupTransformedChildren, int currentLevel)
        {
            yield return transform(obj, currentLevel);
            foreach (var child in getChildren(obj))
            {
                // Each recursion level adds a nested iterator, so the time per item grows with the
                // depth of the tree.
                var path = PrivateFlattenAndTransformAndGroup(child, getChildren, transform, groupTransformedChildren, currentLevel + 1);
                if (groupTransformedChildren == null)
                {
                    foreach (var p in path)
                        yield return p;
                }
                else
                {
                    foreach (var p in groupTransformedChildren(path))
                        yield return p;
                }
            }
        }

        public static IEnumerable<TOut> FlattenAndTransform<TIn, TOut>(TIn obj, Func<TIn, IEnumerable<TIn>> getChildren, Func<TIn, int, TOut> transform)
        {
            foreach (var ret in PrivateFlattenAndTransformAndGroup(obj, getChildren, transform, null, 0))
                yield return ret;
        }

        public static IEnumerable<TOut> FlattenAndTransformMany<TIn, TOut>(IEnumerable<TIn> objects, Func<TIn, IEnumerable<TIn>> getChildren, Func<TIn, int, TOut> transform)
        {
            // Roots are flattened one after another, and each starts again at level 0.
            foreach (var obj in objects)
                foreach (var ret in FlattenAndTransform(obj, getChildren, transform))
                    yield return ret;
        }

        public static IEnumerable<TOut> FlattenAndTransformAndGroup<TIn, TOut>(TIn obj, Func<TIn, IEnumerable<TIn>> getChildren, Func<TIn, int, TOut> transform, Func<IEnumerable<TOut>, IEnumerable<TOut>> groupTransformedChildren)
        {
            foreach (var ret in PrivateFlattenAndTransformAndGroup(obj, getChildren, transform, groupTransformedChildren, 0))
                yield return ret;
        }
        /// <summary>
        /// Grouping is applied twice: within each tree to every child subtree, and again to each
        /// root's whole flattened sequence.
        /// </summary>
        public static IEnumerable<TOut> FlattenAndTransformAndGroupMany<TIn, TOut>(this IEnumerable<TIn> objects, Func<TIn, IEnumerable<TIn>> getChildren, Func<TIn, int, TOut> transform, Func<IEnumerable<TOut>, IEnumerable<TOut>> groupTransformedChildren)
        {
            foreach (var obj in objects)
            {
                var q = FlattenAndTransformAndGroup(obj, getChildren, transform, groupTransformedChildren);
                if (groupTransformedChildren == null)
                {
                    foreach (var ret in q)
                        yield return ret;
                }
                else
                {
                    foreach (var ret in groupTransformedChildren(q))
                        yield return ret;
                }
            }
        }

        public static IEnumerable<T> FlattenMany<T>(IEnumerable<T> objects, Func<T, IEnumerable<T>> getChildren)
        {
            foreach (var obj in objects)
                foreach (var ret in Flatten(obj, getChildren))
                    yield return ret;
        }
    }
}
