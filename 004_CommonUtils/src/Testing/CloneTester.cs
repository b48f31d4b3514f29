/*
 * Test helpers that compare two objects member by member through reflection and report the members
 * whose values don't match. TestClone compares an object and its clone of exactly type T and
 * returns messages, or null when nothing differs; TestCopy pairs members by name across possibly
 * different types and throws one exception listing every problem. Both read public properties and
 * fields plus internal and protected internal instance ones, skip indexed properties, and flag
 * collection-typed properties for manual checking. EnumerablesAreEqual compares two sequences as
 * multisets under a caller-given match function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALRIRO.Common.Utils.Extensions;

namespace Common.Utils.Testing
{
    public static class CloneTester
    {
        /// <summary>
        /// Gives the value a member holds before it is set, e.g. 0 for int, false for bool, null
        /// for any reference type.
        /// </summary>
        private static object GetDefault(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// Because TestCopy reports any false from here as a mismatch, test objects must give each
        /// compared member a non-default value other than 1; two nulls also count as unequal.
        /// </summary>
        private static bool AreEqual(object a, object b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            if (a.GetType() != b.GetType())
            {
                return false;
            }
            Type t = a.GetType();
            // Skip default values and numbers of value 1 - these are unreliable for test purposes
            var defaultValue = GetDefault(t);
            if (a.Equals(defaultValue))
            {
                return false;
            }
            if (t == typeof(byte) && (byte)a == 1)
            {
                return false;
            }
            if (t == typeof(short) && (short)a == 1)
            {
                return false;
            }
            if (t == typeof(int) && (int)a == 1)
            {
                return false;
            }
            if (t == typeof(long) && (long)a == 1)
            {
                return false;
            }
            // Floating values within 0.00001 of 1 count as 1, so 1.000001f is skipped too.
            if (t == typeof(float) && Math.Abs((float)a - 1.0f) < 0.00001)
            {
                return false;
            }
            if (t == typeof(double) && Math.Abs((double)a - 1.0d) < 0.00001)
            {
                return false;
            }
            // Check equality for operand's type
            Type equalComparer = typeof(EqualityComparer<>);
            Type[] genericTypeArgs = { t };
            // EqualityComparer<t>.Default uses the type's IEquatable<t>.Equals when it has one,
            // otherwise object.Equals.
            Type concreteType = equalComparer.MakeGenericType(genericTypeArgs);
            var defaultProperty = concreteType.GetProperty("Default");
            var defaultComparer = defaultProperty.GetValue(null, null);
            var equalsMethod = concreteType.GetMethod("Equals", new[]{ t, t });

            var result = (bool)equalsMethod.Invoke(defaultComparer, new[]{ a, b });

            return result;
        }

        public static IEnumerable<string> TestClone<T>(T original, T cloned, IList<string> ignoredProps = null, Func<MemberInfo, bool> includeMember = null) where T : class
        {
            // T must be the exact runtime type of both objects; a derived instance passed as its
            // base type throws here.
            if (original.GetType() != cloned.GetType() || original.GetType() != typeof(T) || cloned.GetType() != typeof(T))
            {
                throw new InvalidOperationException("Types differ from one another: original type: {0} / clone type: {1} / T type: {2}".FormatEx(original.GetType().Name, cloned.GetType().Name, typeof(T).Name));
            }

            if (ignoredProps == null)
            {
                ignoredProps = new List<string>();
            }

            var objType = typeof(T);
            var properties = GetProperties(objType);
            var fields = GetFields(objType);
            var problematicProperties = new List<string>();

            foreach (var property in properties)
            {
                if (ignoredProps.Contains(property.Name)) continue;
                if (includeMember != null && !includeMember(property)) continue;

                if (property.GetIndexParameters().Length == 0)
                {
                    var propertyValue1 = property.GetValue(original, null);
                    var propertyValue2 = property.GetValue(cloned, null);

                    // The empty-string warning doesn't stop the comparison below, so one property
                    // can produce two messages.
                    if (property.PropertyType == typeof(string) && (string)propertyValue1 == "")
                    {
                        problematicProperties.Add($"{property.Name} is an empty string, which is a common default value. Set it to something else.");
                    }

                    // Arrays, lists and dictionaries land here whatever their contents; only
                    // string is exempt.
                    if (property.PropertyType.GetInterface("IEnumerable") != null && property.PropertyType != typeof(string))
                    {
                        problematicProperties.Add($"{property.Name} is an enumerable - add it to the ignore list and verify it manually");
                    }
                    else if (propertyValue1 != null || propertyValue2 != null)
                    {
                        if (!Equals(propertyValue1, propertyValue2))
                        {
                            problematicProperties.Add(property.Name);
                        }
                    }
                }
            }

            foreach (var field in fields)
            {
                if (ignoredProps.Contains(field.Name)) continue;
                if (includeMember != null && !includeMember(field)) continue;

                var fieldValue1 = field.GetValue(original);
                var fieldValue2 = field.GetValue(cloned);

                // Fields get no default-value or collection check, so a collection field matches
                // only if it is the same instance or its type overrides Equals.
                if (!Equals(fieldValue1, fieldValue2))
                {
                    problematicProperties.Add(field.Name);
                }
            }

            if (problematicProperties.Count > 0)
            {
                // Null, not an empty list, signals success.
                return problematicProperties;
            }

            return null;
        }

        private static IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            // The public query also returns static properties; non-public ones are instance only
            // and kept just for internal or protected internal getters, so private and protected
            // members are never compared.
            var result = type.GetProperties().ToList();
            var privateProperties = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance);
            result.AddRange(privateProperties.Where(o =>
            {
                var getter = o.GetGetMethod(true);
                return getter != null && (getter.IsAssembly || getter.IsFamilyOrAssembly);
            }));

            return result;
        }

        private static IEnumerable<FieldInfo> GetFields(Type type)
        {
            // The second query returns public fields again, but the filter keeps only internal and
            // protected internal ones, so none are added twice; static fields are dropped at the
            // end.
            var result = type.GetFields().ToList();
            var privateFields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            result.AddRange(privateFields.Where(o => o.IsAssembly || o.IsFamilyOrAssembly));

            return result.Where(o => !o.IsStatic);
        }

        public static void TestCopy(object original, object copy, IList<string> ignoredProps = null)
        {
            if (ignoredProps == null)
            {
                ignoredProps = new List<string>();
            }

            var objType = original.GetType();
            var originalProperties = GetProperties(objType);
            var originalFields = GetFields(objType);

            var copyType = copy.GetType();
            var copyProperties = GetProperties(copyType);
            var copyFields = GetFields(copyType);

            var problematicProperties = new List<string>();

            foreach (var originalProperty in originalProperties)
            {
                if (ignoredProps.Contains(originalProperty.Name)) continue;

                if (originalProperty.GetIndexParameters().Length == 0)
                {
                    // Members are paired by name alone; one missing on the copy is reported and
                    // skipped.
                    var copyProperty = copyProperties.SingleOrDefault(o => o.Name == originalProperty.Name);
                    if (copyProperty == null)
                    {
                        problematicProperties.Add($"Property {originalProperty.Name} could not be found on copy's type");
                        continue;
                    }

                    var originalValue = originalProperty.GetValue(original, null);
                    var copyValue = copyProperty.GetValue(copy, null);

                    if (originalProperty.PropertyType.GetInterface("IEnumerable") != null && originalProperty.PropertyType != typeof(string))
                    {
                        problematicProperties.Add($"{originalProperty.Name} is an enumerable - add it to the ignore list and verify it manually");
                    }
                    else if (!AreEqual(originalValue, copyValue))
                    {
                        // Differing declared types get their own message, since equal-looking
                        // values of different types can't match in AreEqual.
                        if (originalProperty.PropertyType != copyProperty.PropertyType)
                        {
                            problematicProperties.Add($"{originalProperty.Name} property type differs in original and copy ({originalProperty.PropertyType.Name} and {copyProperty.PropertyType.Name}) - add it to the ignore list and verify it manually");
                        }
                        else
                        {
                            problematicProperties.Add($"{originalProperty.Name} - property values differ. Original: {originalValue}, copy: {copyValue}");
                        }
                    }
                }
            }

            foreach (var originalField in originalFields)
            {
                if (ignoredProps.Contains(originalField.Name)) continue;

                var originalValue = originalField.GetValue(original);
                var copyField = copyFields.SingleOrDefault(o => o.Name == originalField.Name);
                if (copyField == null)
                {
                    problematicProperties.Add($"Field {originalField.Name} could not be found on copy's type");
                    continue;
                }

                var copyValue = copyField.GetValue(copy);

                // Fields use object.Equals instead of AreEqual, so default values, 1 and two nulls
                // pass here.
                if (!Equals(originalValue, copyValue))
                {
                    problematicProperties.Add($"{originalField.Name} - field values differ. Original: {originalValue}, copy: {copyValue}");
                }
            }

            if (problematicProperties.Count > 0)
            {
                throw new Exception("Copy test failed. Errors:" + Environment.NewLine + string.Join(Environment.NewLine, problematicProperties));
            }
        }

        public static bool EnumerablesAreEqual<T1, T2>(IEnumerable<T1> enum1, IEnumerable<T2> enum2, Func<T1, T2, bool> equalsFunc)
        {
            // Copying to lists enumerates each input once and keeps the removals below off the
            // caller's data.
            var enumerable1 = enum1.ToList();
            var enumerable2 = enum2.ToList();

            foreach (var item1 in enumerable1)
            {
                var matchIndex = enumerable2.FindIndex(item2 => equalsFunc(item1, item2));
                // The index tells "no match" apart from a default(T2) match, such as null or 0
                // for value types.
                if (matchIndex < 0)
                {
                    return false;
                }
                // Removing the match lets each item of enum2 satisfy only one item of enum1: [1,1]
                // against [1,2] fails on the second 1.
                enumerable2.RemoveAt(matchIndex);
            }

            // Leftovers mean enum2 had unmatched items, e.g. [1] against [1,1].
            if (enumerable2.Count > 0)
            {
                return false;
            }

            return true;
        }

    }
}
