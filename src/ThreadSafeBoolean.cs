/*
 * A boolean flag shared between threads, stored as a long of 0 or 1 that is read and written
 * through Interlocked.
 */
namespace Zalbevan
{
    using System.Threading;

    public class ThreadSafeBoolean
    {
        private long _value = 0;

        public ThreadSafeBoolean() => this._value = 0;

        public ThreadSafeBoolean(bool initialValue) => this._value = initialValue ? 1 : 0;

        public bool Get() => Interlocked.Read(ref this._value) == 1;

        public void Set(bool newValue) => Interlocked.Exchange(ref this._value, newValue ? 1 : 0);

        /// <summary>
        /// A null instance converts to false.
        /// </summary>
        public static implicit operator bool(ThreadSafeBoolean threadSafeBoolean) => true == threadSafeBoolean?.Get();

        /// <summary>
        /// Converting from bool creates a new instance, so assigning a bool to a variable replaces
        /// its object instead of setting the one other threads hold.
        /// </summary>
        public static implicit operator ThreadSafeBoolean(bool value) => new ThreadSafeBoolean(value);

        public bool ToBoolean() => this.Get();

        public static ThreadSafeBoolean ToThreadSafeBoolean(bool value) => new ThreadSafeBoolean(value);
    }
}
