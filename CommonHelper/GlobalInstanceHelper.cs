using System;
using System.Collections.Concurrent;

namespace CommonHelper
{
    /// <summary>
    /// Process-wide registry of shared instances, keyed by the type they are asked for under.
    /// Safe to use from any thread.
    /// </summary>
    public static class GlobalInstanceHelper
    {
        private static readonly ConcurrentDictionary<Type, object> _instances = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// A later registration for the same type replaces the earlier one.
        /// </summary>
        public static void RegisterInstance(Type type, object instance)
        {
            _instances[type] = instance;
        }

        /// <summary>
        /// Returns null when nothing was registered for T.
        /// </summary>
        public static T Resolve<T>() where T : class
        {
            object instance;
            return _instances.TryGetValue(typeof(T), out instance) ? instance as T : null;
        }
    }
}
