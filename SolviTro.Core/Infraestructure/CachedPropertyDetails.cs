using System;
using System.Threading.Tasks;

namespace SolviTro.Core.Infraestructure
{
    public class CachedPropertyDetails<T>
    {
        /// <summary>
        /// Called with the current value and whether a value is needed because there is none yet.
        /// </summary>
        public Func<T, bool, Task<T>> DataFactory { get; set; }
        public LockMode LockMode { get; set; }
        public TimeSpan LifeTime { get; set; }
        public Action OnAfterUpdate { get; set; }
        /// <summary>
        /// Stored text of the value, or null when nothing is stored.
        /// </summary>
        public Func<string> Load { get; set; }
        public Action<string> Save { get; set; }
        /// <summary>
        /// Drops the stored text.
        /// </summary>
        public Action Invalidate { get; set; }
    }
}
