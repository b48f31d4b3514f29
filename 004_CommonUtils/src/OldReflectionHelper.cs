/*
 * Walks a dotted property path, such as "Orders[1].Total" or "Map.[key]", through an object graph
 * using reflection. Most failures along the way give null instead of an exception. It also creates
 * a public TypeBuilder inside a new dynamic assembly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Common.Utils;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Helpers;

namespace Common.Utils
{
    public static class OldReflectionHelper
    {
        /// <summary>
        /// Each dot-separated part is one step, and a part takes one of three forms. "[x]" indexes
        /// the current value, "Prop[x]" reads a property and then indexes it with an integer, and a
        /// plain name reads a property. Example: "Orders[1].Total" first reads Orders and takes
        /// element 1, then reads Total from that element.
        /// </summary>
        public static object GetSubPropertyValue(object value, string path)
        {
            if (path == null || value == null)
                return null;

            var type = value.GetType();

            foreach (var part in path.Split('.'))
            {
                PropertyInfo property;

                if (part.StartsWith("["))
                {
                    // When the current type has no indexer, GetIndexerProperty returns null and
                    // the step gives null.
                    var indexer = GetIndexerProperty(value.GetType());

                    if (indexer == null)
                        return null;

                    // The bracket text is converted to the type of the indexer's first parameter.
                    // For example, "[5]" becomes the integer 5 for an int-keyed indexer and stays
                    // the string "5" for a string key.
                    var index = indexer.GetIndexParameters()[0];
                    var type2 = index.ParameterType;

                    object indexValue = null;

                    try
                    {
                        indexValue = Convert.ChangeType(part.Trim('[', ']'), type2);
                    }
                    catch (FormatException ex)
                    {
                        Services.Get<ILogWriter>().Warning(ex);
                        return null;
                    }

                    // A dictionary is checked with Contains first, so a missing key gives null
                    // rather than an exception from the indexer.
                    if (value is System.Collections.IDictionary dictionary)
                    {
                        if (dictionary.Contains(indexValue))
                            value = dictionary[indexValue];
                        else
                            return null;
                    }
                    else
                    {
                        try
                        {
                            // An exception thrown by the indexer, such as an index out of range,
                            // arrives wrapped in TargetInvocationException. It is logged as a
                            // warning and the step gives null.
                            value = indexer.GetValue(value, new[] { indexValue });
                        }
                        catch (TargetInvocationException ex)
                        {
                            Services.Get<ILogWriter>().Warning(ex);
                            return null;
                        }
                    }
                }
                else if (part.Contains('['))
                {
                    // The part is split at its first '[' only. For example, "Items[3]" becomes
                    // "Items" and "3]".
                    var arkward = part.Split(new[] { '[' }, 2);

                    if (arkward.Length != 2)
                        return null;

                    property = type.GetProperty(arkward[0]);

                    if (property == null || value == null)
                        return null;

                    var subValue = property.GetValue(value, null);

                    if (subValue == null)
                        return null;

                    var indexer = GetIndexerProperty(subValue.GetType());

                    if (indexer == null)
                        return null;

                    // This form accepts integer indexes only, whatever the type of the indexer's
                    // parameter.
                    if (!int.TryParse(arkward[1].Trim('[', ']'), out int indexValue))
                        return null;

                    try
                    {
                        value = indexer.GetValue(subValue, new object[] { indexValue });
                    }
                    catch (TargetInvocationException ex)
                    {
                        Services.Get<ILogWriter>().Warning(ex);
                        return null;
                    }
                }
                else
                {
                    property = type.GetProperty(part);

                    if (property == null || value == null)
                        return null;

                    value = property.GetValue(value, null);
                }

                if (value == null)
                    return null;

                // The next step looks up properties on the runtime type of the value, not on its
                // declared type.
                type = value.GetType();
            }

            return value;
        }

        /// <summary>
        /// Returns the first property that has index parameters, in the order GetCachedProperties
        /// gives, or null if there is none.
        /// </summary>
        private static PropertyInfo GetIndexerProperty(Type type)
        {
            foreach (var property in ReflectionHelper.GetCachedProperties(type))
            {
                if (property.GetIndexParameters().Length > 0)
                    return property;
            }

            return null;
        }

        /// <summary>
        /// Each call defines a new dynamic assembly named after the type, with one module and one
        /// public type. Finishing and creating the type is left to the caller.
        /// </summary>
        public static TypeBuilder CreateTypeBuilder(string typeName)
        {
            var appDomain = AppDomain.CurrentDomain;
            var assemblyName = new AssemblyName(typeName);
            var assemblyBuilder = appDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndSave);
            var moduleBuilder = assemblyBuilder.DefineDynamicModule(assemblyName.Name);

            return moduleBuilder.DefineType(typeName, TypeAttributes.Public);
        }
    }
}
