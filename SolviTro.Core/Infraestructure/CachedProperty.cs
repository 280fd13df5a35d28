using SolviTro.Core.Extensions;
using System;
using System.Threading.Tasks;

namespace SolviTro.Core.Infraestructure
{
    /// <summary>
    /// A value refreshed by a factory once its life time has passed, kept as JSON text through
    /// the Load/Save/Invalidate of its details. A value loaded from storage counts as expired, and
    /// so does one the factory handed back unchanged (e.g. offline) or could not replace (null), so
    /// the next call tries again.
    /// </summary>
    public class CachedProperty<T>
    {
        private readonly CachedPropertyDetails<T> details;
        private readonly object valueLock = new object();
        private readonly object updateLock = new object();
        private T value;
        private bool loaded;
        private DateTime updatedUtc = DateTime.MinValue;
        private Task<T> runningUpdate;

        public CachedProperty(CachedPropertyDetails<T> details)
        {
            this.details = details ?? throw new ArgumentNullException(nameof(details));
        }

        public T LastKnownValue
        {
            get
            {
                lock (this.valueLock)
                {
                    if (!this.loaded)
                    {
                        this.value = this.LoadValue();
                        this.loaded = true;
                    }
                    return this.value;
                }
            }
        }

        private bool IsExpired
        {
            get
            {
                lock (this.valueLock)
                {
                    return DateTime.UtcNow - this.updatedUtc >= this.details.LifeTime;
                }
            }
        }

        /// <summary>
        /// The value, refreshed first when expired. Factory errors reach the caller.
        /// </summary>
        public async Task<T> GetValueAsync() => this.IsExpired ? await this.Update() : this.LastKnownValue;

        /// <summary>
        /// Starts a refresh when expired without waiting for it; its errors are dropped.
        /// </summary>
        public void UpdateIfExpired()
        {
            if (this.IsExpired)
            {
                this.Update().ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        private Task<T> Update()
        {
            if (this.details.LockMode != LockMode.Wait)
            {
                return this.RunUpdate();
            }

            lock (this.updateLock)
            {
                if (this.runningUpdate == null || this.runningUpdate.IsCompleted)
                {
                    this.runningUpdate = this.RunUpdate();
                }
                return this.runningUpdate;
            }
        }

        private async Task<T> RunUpdate()
        {
            var current = this.LastKnownValue;
            var result = await this.details.DataFactory(current, current == null);
            // A factory with nothing new (null after a failure, or the current value) keeps the
            // last known value.
            if (result != null && !Equals(result, current))
            {
                lock (this.valueLock)
                {
                    this.value = result;
                    this.updatedUtc = DateTime.UtcNow;
                }
                this.details.Save?.Invoke(result.Serialize());
            }
            this.details.OnAfterUpdate?.Invoke();
            return result ?? current;
        }

        private T LoadValue()
        {
            var text = this.details.Load?.Invoke();
            if (text.IsNullOrWhitespace())
            {
                return default;
            }

            try
            {
                return text.DeserializeAs<T>();
            }
            catch (Exception)
            {
                // Unreadable stored text is dropped.
                this.details.Invalidate?.Invoke();
                return default;
            }
        }
    }
}
