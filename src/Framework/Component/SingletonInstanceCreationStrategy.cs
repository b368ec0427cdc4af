/*
 * Caches one instance per class-name string for the whole process in a static dictionary guarded
 * by a lock.
 */
namespace TrackIt.Framework.Component
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Hands out one shared instance per class name for the whole process.
    /// </summary>
    public class SingletonInstanceCreationStrategy : IInstanceCreationStrategy
    {
        private static readonly Dictionary<string, object> _instances = new Dictionary<string, object>();

        public object GetInstance(string className)
        {
            // Without the lock, two threads could both miss the lookup, and the second Add would
            // throw on the duplicate key.
            lock (_instances)
            {
                object instance;
                if (!_instances.TryGetValue(className, out instance))
                {
                    // If the type cannot be loaded or created, the call throws before Add runs.
                    // Nothing is cached, so the next call tries again.
                    instance = Activator.CreateInstance(Type.GetType(className, true));
                    _instances.Add(className, instance);
                }
                return instance;
            }
        }
    }
}
