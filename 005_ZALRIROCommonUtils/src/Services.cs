using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ZALRIRO.Common.Utils
{
    /// <summary>
    /// Service locator.
    /// </summary>
    public class Services
    {
        /// <summary>
        /// A singleton entry holds the instance itself; a transient entry holds its factory
        /// delegate, told apart by type in _Get.
        /// </summary>
        private readonly Dictionary<Type, object> _registeredServices = new Dictionary<Type, object>();
        private static readonly Services _instance;
        static Services()
        {
            _instance = new Services();
        }
        
        /// <summary>
        /// Registers singleton services with their implementation instance.
        /// </summary>
        /// <typeparam name="T">Interface type.</typeparam>
        /// <param name="implementationInstance">Instance to use for this service.</param>
        public static void RegisterSingleton<T>(T implementationInstance) => _Instance._RegisterSingleton(implementationInstance);
        
        /// <summary>
        /// Registers singleton services with their implementation instance.
        /// Unregisters an existing implementation (if any).
        /// </summary>
        /// <typeparam name="T">Interface type.</typeparam>
        /// <param name="implementationInstance">Instance to use for this service.</param>
        public static void OverrideSingleton<T>(T implementationInstance) => _Instance._OverrideSingleton(implementationInstance);

        /// <summary>
        /// Registers a transient with its create function.
        /// </summary>
        /// <typeparam name="T">The interface type of the service.</typeparam>
        /// <param name="createFunc">The delegate to use to create the entity.</param>
        public static void RegisterTransient<T>(Func<T> createFunc) => _Instance._RegisterTransient(createFunc);

        /// <summary>
        /// Registers a transient with its create function.
        /// Custom version that also passes in caller info.
        /// </summary>
        /// <typeparam name="T">The interface type of the service.</typeparam>
        /// <param name="createFunc">The delegate to use to create the entity.</param>
        public static void RegisterTransientWithCallerInfo<T>(Func<string, string, int, T> createFunc) => _Instance._RegisterTransientWithCallerInfo(createFunc);

        /// <summary>
        /// Registers a transient with its create function.
        /// Unregisters an existing implementation (if any).
        /// </summary>
        /// <typeparam name="T">The interface type of the service.</typeparam>
        /// <param name="createFunc">The delegate to use to create the entity.</param>
        public static void OverrideTransient<T>(Func<T> createFunc) => _Instance._OverrideTransient(createFunc);

        /// <summary>
        /// Get a service. If nothing is registered null is returned.
        /// </summary>
        /// <typeparam name="T">The type of service to get.</typeparam>
        /// <returns>Service or null.</returns>
        public static T TryGet<T>([CallerMemberName] string callerMemberName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            if (_Instance._ServiceExists<T>())
            {
                return _Instance._Get<T>(callerMemberName, callerFilePath, callerLineNumber);
            }

            return default(T);
        }

        /// <summary>
        /// Get a service. If nothing is registered for this will throw an exception.
        /// </summary>
        /// <typeparam name="T">The type of service to get.</typeparam>
        /// <returns>Service or exception.</returns>
        public static T Get<T>([CallerMemberName] string callerMemberName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0) => _Instance._Get<T>(callerMemberName, callerFilePath, callerLineNumber);

        /// <summary>
        /// Determines whether a given service is registered.
        /// </summary>
        /// <typeparam name="T">The type of the service.</typeparam>
        /// <returns>True if the service is registered.</returns>
        public bool ServiceExists<T>() => _Instance._ServiceExists<T>();
        
        private static Services _Instance { get { return _instance; } }
        
        /// <summary>
        /// Removes all registered services.
        /// </summary>
        public static void UnregisterAll() => _Instance._UnregisterAll();
        
        private Services()
        {
        }
        
        /// <summary>
        /// The dictionary has no locking, so registering and getting from several threads at once
        /// is not safe.
        /// </summary>
        private void _UnregisterAll() => _registeredServices.Clear();

        private void _RegisterSingleton<T>(T implementationInstance)
        {
            var iface = typeof(T);

            CheckTypeIsValid(iface);

            // Registering a type twice throws; use an Override method to replace an entry.
            _registeredServices.Add(iface, implementationInstance);
        }

        private void _OverrideSingleton<T>(T implementationInstance)
        {
            if (_registeredServices.ContainsKey(typeof(T))) {
                _registeredServices.Remove(typeof(T));
            }
            _RegisterSingleton(implementationInstance);
        }

        private void _RegisterTransient<T>(Func<T> createFunc)
        {
            var iface = typeof(T);
            CheckTypeIsValid(iface);
            _registeredServices.Add(iface, createFunc);
        }

        private void _RegisterTransientWithCallerInfo<T>(Func<string, string, int, T> createFunc)
        {
            var iface = typeof(T);
            CheckTypeIsValid(iface);
            _registeredServices.Add(iface, createFunc);
        }

        private void _OverrideTransient<T>(Func<T> createFunc)
        {
            if (_registeredServices.ContainsKey(typeof(T))) {
                _registeredServices.Remove(typeof(T));
            }
            _RegisterTransient(createFunc);
        }

        private bool _ServiceExists<T>()
        {
            var iface = typeof(T);
            return _registeredServices.ContainsKey(iface);
        }

        private T _Get<T>(string callerMemberName, string sourceFilePath, int sourceLineNumber)
        {
            var iface = typeof(T);
            if (!_registeredServices.ContainsKey(iface))
            {
                throw new KeyNotFoundException(string.Format("Interface '{0}' has no registered implementation", iface.AssemblyQualifiedName));
            }

            var registered = _registeredServices[iface];
            // Checks the factory types first, so a singleton instance that is itself a Func<T> is
            // called instead of returned.
            if (registered is Func<T> createMethod)
            {
                return createMethod();
            }
            if (registered is Func<string, string, int, T> createMethodWithCallerInfo) {
                return createMethodWithCallerInfo(callerMemberName, sourceFilePath, sourceLineNumber);
            }
            // A registered null singleton returns null here.
            return (T) _registeredServices[iface];
        }

        private void CheckTypeIsValid(Type iface)
        {
            if (_registeredServices.ContainsKey(iface))
            {
                throw new InvalidOperationException(string.Format("Interface '{0}' already has a registered implementation", iface.AssemblyQualifiedName));
            }
        }
    }
}
