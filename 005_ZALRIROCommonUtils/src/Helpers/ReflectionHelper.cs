/*
 * Reads, writes, copies and creates objects through reflection, caching per type so that the
 * costly work happens once. Property lists, compiled getter and setter delegates and compiled
 * constructor factories sit in static dictionaries keyed by type; each dictionary is locked on
 * itself while it is checked and filled. GetCachedValue, SetValue and the Clone and
 * CloneProperties methods all go through these caches. CreateProperty and Define build members on
 * a TypeBuilder whose IL calls compiled lambdas kept in the shared DefinedDelegates list, so
 * Define must have run before any built method is called. The other methods resolve dotted
 * property paths, format type names and call methods or build delegates from MethodInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq.Expressions;
using System.Reflection.Emit;

namespace ZALRIRO.Common.Utils.Helpers
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Public instance properties per type, filled on first request and never removed.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo[]> _properties = new Dictionary<Type, PropertyInfo[]>();
        /// <summary>
        /// Per type, property name to a compiled getter that takes the instance as object and
        /// returns the value boxed as object.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, Func<object, object>>> _getValueFunctions = new Dictionary<Type, Dictionary<string, Func<object, object>>>();
        /// <summary>
        /// Per type, property name to a compiled setter taking instance and value as object; the
        /// value is converted to the property type inside the delegate.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, Action<object, object>>> _setValueFunctions = new Dictionary<Type, Dictionary<string, Action<object, object>>>();
        /// <summary>
        /// Holds one factory per type, for the latest parameter list requested; asking for another
        /// list replaces the entry.
        /// </summary>
        private static readonly Dictionary<Type, Delegate> _createObjFunctions = new Dictionary<Type, Delegate>();

        /// <summary>
        /// The lambdas that methods built by Define call, at the index each one was given there.
        /// Public, so that the built types may read it.
        /// </summary>
        public static readonly List<Delegate> DefinedDelegates = new List<Delegate>();

        public static PropertyInfo GetCachedProperty(this Type type, string propertyName)
        {
            // Name match is exact and case-sensitive; null when no public instance property has
            // that name, and the first in array order when several do.
            return GetCachedProperties(type).FirstOrDefault(x => x.Name == propertyName);
        }

        public static PropertyInfo[] GetCachedProperties(this Type type)
        {
            // The check and the Add happen under one lock, because Dictionary.Add throws when two
            // threads both add the same type. The cached array itself is handed out to every
            // caller.
            lock (_properties)
            {
                if (!_properties.ContainsKey(type))
                {
                    var propertyInfos = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    _properties.Add(type, propertyInfos);
                }
                return _properties[type];
            }
        }

        public static Dictionary<string, Func<object, object>> GetCachedGetValueFunctions(this Type type)
        {
            lock (_getValueFunctions)
            {
                if (!_getValueFunctions.ContainsKey(type))
                {
                    var propertyInfos = GetCachedProperties(type);
                    var getValueFunctions = new Dictionary<string, Func<object, object>>();
                    // The empty dictionary is cached before it is filled, but no other thread can
                    // see it meanwhile, since filling runs inside this lock.
                    _getValueFunctions.Add(type, getValueFunctions);
                    foreach (var propertyInfo in propertyInfos)
                    {
                        // Write-only properties have no getter, a later property with an already
                        // seen name is dropped, and indexers are skipped because the compiled
                        // getter passes no index argument.
                        if (propertyInfo.GetMethod == null || getValueFunctions.ContainsKey(propertyInfo.Name) || (propertyInfo.GetIndexParameters().Count() > 0)) continue;
                        
                        getValueFunctions.Add(propertyInfo.Name, type.GetPropertyValueFunc(propertyInfo));
                    }
                }
                return _getValueFunctions[type];
            }
        }

        public static Dictionary<string, Action<object, object>> GetCachedSetValueFunctions(this Type type)
        {
            lock (_setValueFunctions)
            {
                if (!_setValueFunctions.ContainsKey(type))
                {
                    var propertyInfos = GetCachedProperties(type);
                    var setValueFunctions = new Dictionary<string, Action<object, object>>();
                    _setValueFunctions.Add(type, setValueFunctions);
                    foreach (var propertyInfo in propertyInfos)
                    {
                        // Read-only properties are skipped, and when names repeat only the first
                        // property keeps its setter.
                        if (propertyInfo.SetMethod == null || setValueFunctions.ContainsKey(propertyInfo.Name)) continue;

                        var targetType = typeof(object);
                        var instanceParameter = Expression.Parameter(targetType);
                        Expression parameterValue;
                        ParameterExpression valueParameter;
                        // An object-typed property takes the value as it is; any other type gets a
                        // Convert, which for an int property unboxes, so a boxed 5 sets 5, while
                        // null or a boxed long throws when the setter runs.
                        if (propertyInfo.PropertyType == typeof(object))
                        {
                            valueParameter = Expression.Parameter(propertyInfo.PropertyType);
                            parameterValue = valueParameter;
                        }
                        else
                        {
                            valueParameter = Expression.Parameter(targetType);
                            parameterValue = Expression.Convert(valueParameter, propertyInfo.PropertyType);
                        }
                        // Builds (object instance, object value) =>
                        // ((type)instance).Setter(converted value); the delegate type is given
                        // explicitly so that Compile yields an Action<object, object>.
                        var expr = Expression.Lambda(
                            delegateType: typeof(Action<,>).MakeGenericType(targetType, targetType),
                            body: Expression.Call(Expression.Convert(instanceParameter, type), propertyInfo.SetMethod, parameterValue),
                            parameters: new[] { instanceParameter, valueParameter });
                        var foo = (Action<object, object>)expr.Compile();

                        setValueFunctions.Add(propertyInfo.Name, foo);
                    }
                }
                return _setValueFunctions[type];
            }
        }

        public static TProperty GetCachedValue<TProperty>(this object obj, string propertyName)
        {
            // With a value-type TProperty, a missing property yields null and this cast throws.
            return (TProperty)obj.GetCachedValue(propertyName);
        }

        public static object GetCachedValue(this object obj, string propertyName)
        {
            // The runtime type is used, so properties of a derived class are found even when obj
            // is held as a base type.
            var type = obj.GetType();
            var getFunctions = type.GetCachedGetValueFunctions();
            if (getFunctions.ContainsKey(propertyName))
            {
                return getFunctions[propertyName].Invoke(obj);
            }
            // Unknown and write-only names give null, the same result as a property that holds
            // null.
            return null;
        }

        public static void SetValue(this object obj, string propertyName, object value)
        {
            var type = obj.GetType();
            var setFunctions = type.GetCachedSetValueFunctions();
            // Unknown or read-only names are ignored without error.
            if (setFunctions.ContainsKey(propertyName))
            {
                setFunctions[propertyName].Invoke(obj, value);
            }
        }

        /// <summary>
        /// The new object has the runtime type of source, built by its public parameterless
        /// constructor, but CloneProperties copies only the properties of the static type TObject;
        /// for a Derived held as Base, properties declared only on Derived stay at their defaults.
        /// </summary>
        public static TObject Clone<TObject>(this TObject source, params string[] ignoredProperties)
        {
            var target = (TObject)CreateInstance(source.GetType());
            source.CloneProperties(target, ignoredProperties);
            return target;
        }

        /// <summary>
        /// Lazy: each item is cloned only as it is enumerated, and each enumeration creates new
        /// objects.
        /// </summary>
        public static IEnumerable<TTargetObject> Clone<TBaseClass, TTargetObject>(this IEnumerable<TBaseClass> sourceCollection, IEnumerable<string> ignoredProperties = null) where TTargetObject : TBaseClass
        {
            foreach (var source in sourceCollection)
            {
                yield return source.Clone<TBaseClass, TTargetObject>(ignoredProperties);
            }
        }

        /// <summary>
        /// Creates a TTargetObject through its public parameterless constructor and copies into it
        /// the properties that TBaseClass declares, so a base object's values end up in an instance
        /// of a derived type.
        /// </summary>
        public static TTargetObject Clone<TBaseClass, TTargetObject>(this TBaseClass source, IEnumerable<string> ignoredProperties = null) where TTargetObject : TBaseClass
        {
            var target = CreateInstance<TTargetObject>();
            source.CloneProperties<TBaseClass>(target, ignoredProperties);
            return target;
        }


        /// <summary>
        /// Copies a property only when the type has both a cached getter and a cached setter for
        /// its name; for example, with A read-write, B read-only and C ignored, only A is copied.
        /// Reference values are shared, not deep-copied, and ignored names match case-sensitively.
        /// </summary>
        public static void CloneProperties<TObject>(this TObject source, TObject target, IEnumerable<string> ignoredProperties = null)
        {
            var classType = typeof(TObject);
            var getValueFunctions = classType.GetCachedGetValueFunctions();
            var setValueFunctions = classType.GetCachedSetValueFunctions();
            var propertyNames = classType.GetCachedProperties().Select(x => x.Name).ToList();
            if (ignoredProperties != null)
            {
                propertyNames = propertyNames.Where(x => !ignoredProperties.Contains(x)).ToList();
            }
            foreach (var propertyName in propertyNames)
            {
                if (getValueFunctions.ContainsKey(propertyName) && setValueFunctions.ContainsKey(propertyName))
                {
                    var getValue = getValueFunctions[propertyName];
                    var setValue = setValueFunctions[propertyName];
                    var sourceValue = getValue.Invoke(source);
                    setValue.Invoke(target, sourceValue);
                }
            }
        }


        public static TObject CreateInstance<TObject>()
        {
            return (TObject)CreateInstance(typeof(TObject));
        }

        public static TObject CreateInstance<TObject, TParameter1> (TParameter1 parameter1)
        {
            // The constructor is chosen by the declared type TParameter1, not by the runtime type
            // of the argument.
            return (TObject)CreateInstance(typeof(TObject), (typeof(TParameter1), parameter1));
        }

       public static object CreateInstance(this Type type, params (Type, object)[] parameters)
        {
            var types = parameters.Select(x => x.Item1).ToArray();
            Delegate delegatee;
            lock (_createObjFunctions)
            {
                // A cached factory is reused only when its Invoke parameter types equal the
                // requested ones in order; alternating calls with () and (string) rebuild the
                // factory each time.
                if (!_createObjFunctions.TryGetValue(type, out delegatee)
                    || !delegatee.GetType().GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).SequenceEqual(types))
                {
                    delegatee = type.CreateConstructorFactory(types);
                    _createObjFunctions[type] = delegatee;
                }
            }
            // The factory is invoked outside the lock, through DynamicInvoke, which goes through
            // reflection on every call.
            return delegatee.DynamicInvoke(parameters.Select(x => x.Item2).ToArray());
        }

        private static Delegate CreateConstructorFactory(this Type type,  params Type[] parameterTypes)
        {
            // Only a public instance constructor whose parameter types match exactly is found.
            var constructorInfo = type.GetConstructor(parameterTypes);

            var objectParameterTypes = new Type[parameterTypes.Length];
            for (int i = 0; i < objectParameterTypes.Length; i++)
            {
                objectParameterTypes[i] = parameterTypes[i];
            }
            // owner ties the method to the type, and skipVisibility lets its IL reach members that
            // are not public.
            var dynamicMethod = new DynamicMethod(
                name: "CreateInstance",
                returnType: type,
                parameterTypes: objectParameterTypes,
                owner: type,
                skipVisibility: true);
            var ilGenerator = dynamicMethod.GetILGenerator();
            ilGenerator.Emit(OpCodes.Nop);
            for (int i = 0; i < parameterTypes.Length; i++)
            {
                // Each argument is pushed in order, so the constructor receives them as given.
                ilGenerator.Emit(OpCodes.Ldarg, i);
            }
            ilGenerator.Emit(OpCodes.Newobj, constructorInfo);
            ilGenerator.Emit(OpCodes.Ret);
            var typesForDelegate = parameterTypes.ToList();
            typesForDelegate.Add(type);
            // The last type listed is the return type, so a Foo(string) constructor gives a
            // Func<string, Foo>.
            var constructorFactory = dynamicMethod.CreateDelegate(Expression.GetDelegateType(typesForDelegate.ToArray()));
            return constructorFactory;
        }

        /// <summary>
        /// Follows declared property types for all but the last segment and returns the type that
        /// holds the last property together with its name; typeof(Order) with "Customer.City" gives
        /// the Customer property's type and "City".
        /// </summary>
        public static (Type Type, string value) CollapseSimplePropertyPath(this Type type, string path)
        {
            var (_, t, n) = CollapseSimplePropertyPath<object>(null, type, path);
            return (t, n);
        }

        /// <summary>
        /// The object returned is the one that holds the last property, so it may be of another
        /// type than obj.
        /// </summary>
        public static (object Object, string value) CollapseSimplePropertyPath<TObject>(this TObject obj, string path)
        {
            // Walks property values instead; if a value in the middle is null, the returned object
            // is null.
            var (o, _, n) = CollapseSimplePropertyPath<object>(obj, null, path);
            return (o, n);
        }

        private static (TObject Object, Type Type, string value) CollapseSimplePropertyPath<TObject>(TObject currentObject, Type currentType, string path)
        {
            // Only the starting type comes from the runtime object; each later step uses the
            // declared type of the property just read.
            if (currentObject != null)
            {
                currentType = currentObject.GetType();
            }
            var names = path.Split('.');
            // The last segment is not resolved; a path with one segment returns the input and the
            // path unchanged.
            for (int i = 0; i < names.Length - 1; i++)
            {
                string name = names[i];
                // A segment that names no public instance property makes GetCachedProperty return
                // null, and reading PropertyType then throws.
                currentType = currentType.GetCachedProperty(name).PropertyType;
                if (currentObject != null)
                {
                    currentObject = (TObject)currentObject.GetCachedValue(name);
                }
            }

            return (currentObject, currentType, names.Last());
        }

        public static bool MemberExists(Type t, string memberName, MemberTypes memberType)
        {
            // SingleOrDefault throws when several public members share the name, as overloaded
            // methods do.
            MemberInfo member = t.GetMembers().SingleOrDefault(mi => mi.Name == memberName);
            if (member == null)
            {
                return false;
            }

            // MemberTypes.All accepts any kind of member found.
            if (memberType == MemberTypes.All)
            {
                return true;
            }
            else
            {
                return member.MemberType == memberType;
            }
        }

        public static Guid? GetAssemblyGuid(Assembly asm)
        {
            // Inherited attributes are included, and only the first one found is read.
            object[] attributes = asm.GetCustomAttributes(typeof(GuidAttribute), true);
            if (attributes.Length == 0)
            {
                return null;
            }
            return new Guid(((GuidAttribute)attributes[0]).Value);
        }

        public static IDictionary<string, string> GetStringProperties(object myObject)
        {
            // GetProperties() returns public instance and static properties; ToDictionary throws
            // if two of them share a name.
            return myObject.GetType().GetProperties()
                .Where(p => p.CanRead && p.PropertyType == typeof(string))
               .ToDictionary(p => p.Name, p => (string)p.GetValue(myObject, null));
        }

        public static IDictionary<string, object> GetComplexProperties(object myObject)
        {
            return myObject.GetType().GetProperties()
                .Where(p => p.CanRead && !p.PropertyType.IsPrimitive && p.PropertyType != typeof(string))
               .ToDictionary(p => p.Name, p => (object)p.GetValue(myObject, null));
        }

        public static Func<object, object> GetPropertyValueFunc(this Type containerType, PropertyInfo propertyInfo)
        {
            var instanceParameter = Expression.Parameter(typeof(object), "arg");

            // Builds ((containerType)arg).Getter().
            Expression expr = Expression.Call(Expression.Convert(instanceParameter, containerType), propertyInfo.GetMethod);

            // Results whose type is not a class, such as value types and interfaces, get an
            // explicit Convert to object, which boxes value types; class results already convert
            // to object.
            if (!propertyInfo.PropertyType.IsClass)
            {
                expr = Expression.Convert(expr, typeof(object));
            }

            var func = Expression.Lambda<Func<object, object>>(expr, instanceParameter).Compile();

            return func;
        }

        public static TReturn CallMethod<TReturn>(this object instance, MethodInfo method, params object[] parameters)
        {
            return PrivateCallMethod<TReturn>(method, instance, null, parameters);
        }

        public static TReturn CallGenericMethod<TReturn>(this object instance, MethodInfo method, Type[] genericParams, params object[] parameters)
        {
            return PrivateCallMethod<TReturn>(method, instance, genericParams, parameters);
        }

        public static TReturn CallStaticMethod<TReturn>(this MethodInfo method, params object[] parameters)
        {
            return PrivateCallMethod<TReturn>(method, null, null, parameters);
        }

        public static TReturn CallStaticGenericMethod<TReturn>(this MethodInfo method, Type[] genericParams, params object[] parameters)
        {
            return PrivateCallMethod<TReturn>(method, null, genericParams, parameters);
        }

        private static TReturn PrivateCallMethod<TReturn>(this MethodInfo method, object instance, Type[] genericParams, object[] parameters)
        {
            if (genericParams != null)
            {
                // Closes a generic method definition with the given type arguments before calling
                // it.
                method = method.MakeGenericMethod(genericParams);
            }
            // A void method returns null from Invoke.
            return (TReturn)method?.Invoke(instance, parameters);
        }

        public static string GetCodeFullName(this Type type)
        {
            // A non-public type is named after its base type, or after the first interface
            // GetInterfaces lists when the base is object; this replaces it once only, and
            // "dynamic" is returned when neither exists.
            if (type.IsPublic == false)
            {
                if (type.BaseType != typeof(object))
                {
                    type = type.BaseType;
                }
                else if (type.GetInterfaces().Count() > 0)
                {
                    type = type.GetInterfaces()[0];
                }
                else
                {
                    return "dynamic";
                }
            }

            var typename = new StringBuilder(type.Namespace);
            typename.Append('.');

            var name = type.Name;
            // Generic type names carry an arity suffix, as in "List`1", which is cut off here.
            var backtickIndex = name.IndexOf('`');

            if (backtickIndex > 0)
            {
                name = name.Substring(0, backtickIndex);
            }
            typename.Append(name);

            if (type.IsGenericType)
            {
                typename.Append('<');
                // Generic arguments are named recursively, so List<int> gives
                // "System.Collections.Generic.List<System.Int32>".
                typename.Append(string.Join(", ", type.GetGenericArguments().Select(x => GetCodeFullName(x))));
                typename.Append('>');
            }
            return typename.ToString();
        }

        public static string GetCodeName(this Type type)
        {
            // Applies the same substitution for non-public types as GetCodeFullName, but leaves
            // out the namespace and generic arguments, so List<int> gives "List".
            if (type.IsPublic == false)
            {
                if (type.BaseType != typeof(object))
                {
                    type = type.BaseType;
                }
                else if (type.GetInterfaces().Count() > 0)
                {
                    type = type.GetInterfaces()[0];
                }
                else
                {
                    return "dynamic";
                }
            }

            var name = type.Name;
            var backtickIndex = name.IndexOf('`');

            if (backtickIndex > 0)
            {
                name = name.Substring(0, backtickIndex);
            }
            return name;
        }

        /// <summary>
        /// Reads the method from a lambda whose body is one call, such as () =&gt;
        /// Console.WriteLine(""); the arguments only pick the overload and are never evaluated.
        /// </summary>
        public static MethodInfo GetMethodInfo(Expression<Action> expression)
        {
            var methodCallExpression = expression.Body as MethodCallExpression;
            if (methodCallExpression != null)
            {
                return methodCallExpression.Method;
            }
            throw new ArgumentException("Expression is not a method", nameof(expression));
        }
        public static void CreateProperty(this TypeBuilder typeBuilder, string propertyName, LambdaExpression getExpression, LambdaExpression setExpression)
        {
            // The getter lambda is compiled here only to read its return type, which becomes the
            // property type.
            var propertyType = getExpression.Compile().GetMethodInfo().ReturnType;

            var propertyBuilder = typeBuilder.DefineProperty(propertyName,
                                                            System.Reflection.PropertyAttributes.HasDefault,
                                                            propertyType,
                                                            Type.EmptyTypes);

            var getMethod = typeBuilder.DefineMethod("get_" + propertyName,
                MethodAttributes.Public,
                propertyType,
                null);
            // The built getter is an instance method with no parameters and the setter takes one
            // parameter of the property type, so getExpression should have no parameters and
            // setExpression one of that type, because Define forwards one argument per lambda
            // parameter.
            getMethod.Define(typeBuilder, getExpression);

            var setMethod = typeBuilder.DefineMethod("set_" + propertyName,
                MethodAttributes.Public,
                typeof(void),
                new[] { propertyType });
            setMethod.Define(typeBuilder, setExpression);

            propertyBuilder.SetGetMethod(getMethod);
            propertyBuilder.SetSetMethod(setMethod);
        }

        public static void Define(this MethodBuilder methodBuilder, TypeBuilder typeBuilder, LambdaExpression expression)
        {
            // The methodBuilder must be an instance method whose parameters match the lambda's in
            // order and type, and whose return type matches the lambda's result.
            var func = expression.Compile();
            var parameterExpressions = expression.Parameters.ToArray();

            // A private field, added to the built type for each defined method, caches the
            // delegate for each instance.
            var fieldBuilder = typeBuilder.DefineField("<>delegate_field",
                                                        func.GetType(),
                                                        FieldAttributes.Private);

            DefinedDelegates.Add(func);
            // The index is fixed into the IL as a constant; if the list held 3 delegates, this one
            // gets index 3. Entries are never removed, so the index stays valid.
            var delegateIndex = DefinedDelegates.Count - 1;

            var ilGenerator = methodBuilder.GetILGenerator();
            // The first call stores the delegate from DefinedDelegates in the field.
            var fieldIsSet = ilGenerator.DefineLabel();
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Ldfld, fieldBuilder);
            // Jumps past the loading step when this instance's field is already set.
            ilGenerator.Emit(OpCodes.Brtrue_S, fieldIsSet);
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Ldsfld, typeof(ReflectionHelper).GetField(nameof(DefinedDelegates)));
            ilGenerator.Emit(OpCodes.Ldc_I4, delegateIndex);
            // Calls the List<Delegate> indexer getter.
            ilGenerator.Emit(OpCodes.Callvirt, typeof(List<Delegate>).GetMethod("get_Item"));
            // Casts to the concrete delegate type so the value fits the field's type.
            ilGenerator.Emit(OpCodes.Castclass, func.GetType());
            ilGenerator.Emit(OpCodes.Stfld, fieldBuilder);
            ilGenerator.MarkLabel(fieldIsSet);
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Ldfld, fieldBuilder);

            // Every parameter of the lambda is passed on; the compiled delegate's Target (its
            // closure) is not one of them. Arguments are taken from position 1 on, because
            // position 0 is this.
            for (int i = 0; i < parameterExpressions.Length; i++)
            {
                // The cast picks the Emit overload that writes the two-byte operand that Ldarg
                // takes.
                ilGenerator.Emit(OpCodes.Ldarg, (short)(i + 1));
            }

            // Invoke runs on the delegate loaded from the field, followed by the forwarded
            // arguments, and its result is returned as it is.
            ilGenerator.Emit(OpCodes.Callvirt, func.GetType().GetMethod("Invoke"));
            ilGenerator.Emit(OpCodes.Ret);
        }

        public static object GetDefault(this Type type)
        {
            // Gets default(T) at runtime by closing the generic method over type: null for
            // reference types and a boxed zero value for value types, so typeof(int) gives a boxed
            // 0.
            return typeof(ReflectionHelper)
                .GetMethod(nameof(GetDefaultGeneric))
                .MakeGenericMethod(type)
                .Invoke(null, null);
        }

        public static T GetDefaultGeneric<T>()
        {
            return default;
        }

        public static Delegate CreateDelegate(this MethodInfo methodInfo, object target)
        {
            var isAction = methodInfo.ReturnType.Equals(typeof(void));
            Func<Type[], Type> delegateType;

            // Parameter types, with the return type appended for non-void methods, pick
            // Action<...> or Func<...>; int Add(int, int) gives Func<int, int, int>.
            IEnumerable<Type> types = methodInfo.GetParameters().Select(p => p.ParameterType);

            if (isAction)
            {
                delegateType = Expression.GetActionType;
            }
            else
            {
                delegateType = Expression.GetFuncType;
                types = types.Concat(new[] { methodInfo.ReturnType });
            }

            if (methodInfo.IsStatic)
            {
                return Delegate.CreateDelegate(delegateType(types.ToArray()), methodInfo);
            }

            // Instance methods are found again by name on target's type, taking the one whose
            // signature matches the delegate type.
            return Delegate.CreateDelegate(delegateType(types.ToArray()), target, methodInfo.Name);
        }


    }



    /// <summary>
    /// Static fields of a generic class exist once per closed type, so each TObject has its own
    /// cached factory.
    /// </summary>
    public static class ReflectionHelper<TObject>
    {
        private static Func<TObject> _createObjFunction;

        public static TObject CreateObject()
        {
            if (_createObjFunction == null)
            {
                // Built on the first call and kept for all later calls.
                _createObjFunction = CreateConstructorFactory();
            }
            return _createObjFunction();
        }

        private static Func<TObject> CreateConstructorFactory()
        {
            var type = typeof(TObject);
            var constructorInfo = type.GetConstructor(Type.EmptyTypes);
            // No owner type is given, so the method is anonymously hosted;
            // restrictedSkipVisibility allows access to members that are not public.
            var dynamicMethod = new DynamicMethod(
                name: "CreateInstance",
                returnType: type,
                parameterTypes: Type.EmptyTypes,
                restrictedSkipVisibility: true);
            var ilGenerator = dynamicMethod.GetILGenerator();
            ilGenerator.Emit(OpCodes.Nop);
            // Uses the public parameterless constructor found above.
            ilGenerator.Emit(OpCodes.Newobj, constructorInfo);
            ilGenerator.Emit(OpCodes.Ret);
            var constructorFactory = (Func<TObject>)dynamicMethod.CreateDelegate(typeof(Func<TObject>));
            return constructorFactory;
        }
    }




}
