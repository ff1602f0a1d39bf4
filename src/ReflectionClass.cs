namespace Zalbevan
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Reaches non-public members of an instance through its type T, so private setters declared
    /// on T are found even when the instance is of a derived type; methods are called virtually.
    /// </summary>
    public sealed class ReflectionClass<T> : IDisposable
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private T _instance;

        public ReflectionClass(T instance) => this._instance = instance;

        public void SetProperty(String propertyName, Object value)
            => typeof(T).GetProperty(propertyName, Flags).SetValue(this._instance, value);

        public void CallMethod(String methodName)
            => typeof(T).GetMethod(methodName, Flags, null, Type.EmptyTypes, null).Invoke(this._instance, null);

        public void Detach() => this._instance = default(T);

        public void Dispose() => this.Detach();
    }
}
