/*
 * Reflection and serialization helpers for arbitrary objects: copying matching public properties,
 * deep copying through a JSON round trip, calling methods, events and properties by name, and
 * combining hash codes. Most Try methods catch failures, trace them through Tracer and return
 * false, and their non-Try counterparts turn that false into an exception. The timeout variants
 * run the call on a separate task and stop waiting once the time is up.
 */
namespace Zalbevan
{
    using System;
    using System.Linq;
    using System.Reflection;

    public static class ObjectExtensions
    {
        /// <summary>
        /// Properties are matched by exact, case-sensitive name. A value of the same type is
        /// assigned directly, so reference-type values end up shared by both objects. When
        /// convertToString is set, a value for a String target of another type goes through
        /// ToString, and null stays null; any other pairing, or a name missing on the target, is
        /// skipped.
        /// </summary>
        public static void CopyPublicPropertiesTo(this Object source, Object target, Boolean convertToString = true)
        {
            // A null source or target makes the call do nothing rather than throw.
            if ((source == null) || (target == null))
            {
                return;
            }

            var sourceProperties = source.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead);
            var targetProperties = target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanWrite);

            foreach (var sourceProperty in sourceProperties)
            {
                var targetProperty = targetProperties.FirstOrDefault(p => p.Name == sourceProperty.Name);

                if (targetProperty?.PropertyType == sourceProperty.PropertyType)
                {
                    targetProperty.SetValue(target, sourceProperty.GetValue(source, null));
                }
                else if (convertToString && typeof(String) == targetProperty?.PropertyType)
                {
                    targetProperty.SetValue(target, sourceProperty.GetValue(source, null)?.ToString());
                }
            }
        }

        /// <summary>
        /// Copies by serializing source with JsonHelpers and deserializing into a new T, so only
        /// what that serializer writes and reads survives; a null source returns default(T).
        /// </summary>
        public static T CreateDeepCopy<T>(this T source, Boolean verify = true)
        {
            if (source == null)
            {
                return default(T);
            }

            var jsonString = JsonHelpers.SerializeObject(source);
            var copy = JsonHelpers.DeserializeObject<T>(jsonString);

            // Verify copy
            if (verify)
            {
                // Verification serializes the copy again and throws if its JSON differs from the
                // source's, for example when a property is written but cannot be read back.
                var copyJsonString = JsonHelpers.SerializeObject(copy);
                if (copyJsonString.Equals(jsonString, StringComparison.InvariantCulture) == false)
                {
                    throw new Exception("Copy does not match the source");
                }
            }

            return copy;
        }

        public static Object InvokeMethod(this Object instance, String methodName, params Object[] parameters)
        {
            // Any failure reported by TryInvokeMethod, whether an unknown method or an exception
            // inside it, becomes a plain Exception that names only the method.
            if (TryInvokeMethod(instance, methodName, out Object result, parameters) == false)
            {
                throw new Exception($"Error calling method '{methodName}'");
            }

            return result;
        }

        public static Boolean TryInvokeMethod(this Object instance, String methodName, params Object[] parameters) => TryInvokeMethod<Object>(instance, methodName, out _, parameters);

        public static Boolean TryInvokeMethod<T>(this Object instance, String methodName, out T result, params Object[] parameters)
        {
            result = default(T);

            // A null instance, or no method matching the name and parameters.Length, returns false
            // with result left at default.
            var methodInfo = instance?.GetType().GetMethodInfo(methodName, parameters.Length);
            if (null == methodInfo)
            {
                return false;
            }

            try
            {
                // Both an exception thrown by the method and a failed cast of its return value to
                // T are caught below; a void method returns null here.
                result = (T)methodInfo.Invoke(instance, parameters);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Error invoking method '{methodName}'");
                return false;
            }
        }

        /// <summary>
        /// True only when the call succeeded and returned true; a void method or a failed call
        /// gives false.
        /// </summary>
        public static Boolean TryInvokeBooleanMethod(this Object instance, String methodName, params Object[] parameters) => TryInvokeMethod<Boolean>(instance, methodName, out var result, parameters) && result;

        // Prefer async/await
        public static Object InvokeMethodWithTimeout(this Object instance, String methodName, Int32 timeout, params Object[] parameters)
        {
            if (TryInvokeMethodWithTimeout(instance, methodName, timeout, out Object result, parameters) == false)
            {
                throw new Exception($"Error calling method '{methodName}'");
            }

            return result;
        }

        public static Boolean TryInvokeMethodWithTimeout(this Object instance, String methodName, Int32 timeout, params Object[] parameters) => TryInvokeMethodWithTimeout<Object>(instance, methodName, timeout, out _, parameters);

        public static Boolean TryInvokeMethodWithTimeout<T>(this Object instance, String methodName, Int32 timeout, out T result, params Object[] parameters)
        {
            instance.CheckNullArgument(nameof(instance));
            methodName.CheckNullArgument(nameof(methodName));

            result = default(T);
            var methodInfo = instance?.GetType().GetMethodInfo(methodName, parameters.Length);
            if (null == methodInfo)
            {
                return false;
            }

            // Single invoke allows checking the returned value
            var funcResult = default(T);
            var success = true;
            // The invocation runs on a task from Helpers.StartNewTask while the caller blocks for
            // up to timeout ms; the captured locals carry the return value and any failure back.
            var notCompleted = Helpers.StartNewTask(() =>
            {
                try
                {
                    funcResult = (T)methodInfo.Invoke(instance, parameters);
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, $"Error invoking method '{methodName}'");
                    success = false;
                }
            }).Wait(timeout) == false;

            if (success == false)
            {
                return false;
            }

            // On timeout the task is not cancelled and keeps running; result stays default and
            // whatever the call later returns is not observed.
            if (notCompleted)
            {
                Tracer.Error($"Method '{methodName}' timed out after {timeout:N0} ms");
                return false;
            }

            result = funcResult;
            return success;
        }

        public static Boolean TryInvokeBooleanMethodWithTimeout(this Object instance, String methodName, Int32 timeout, params Object[] parameters) => TryInvokeMethodWithTimeout<Boolean>(instance, methodName, timeout, out var result, parameters) && result;

        /// <summary>
        /// Raises the named event through reflection on the calling thread.
        /// </summary>
        public static Boolean TryInvokeEvent<T>(this Object instance, String eventName, T eventArgs)
            where T : EventArgs
            => TryInvokeEvent<T>(instance, false, eventName, eventArgs);

        /// <summary>
        /// Uses the same lookup, but starts each handler on its own task and returns without
        /// waiting for any of them.
        /// </summary>
        public static Boolean TryBeginInvokeEvent<T>(this Object instance, String eventName, T eventArgs)
            where T : EventArgs
            => TryInvokeEvent<T>(instance, true, eventName, eventArgs);

        private static Boolean TryInvokeEvent<T>(this Object instance, Boolean async, String eventName, T eventArgs)
            where T : EventArgs
        {
            // Walks from the instance's type up through its base types. At each level it takes the
            // first field named exactly eventName whose type is a delegate, or else any field
            // named EVENT_ followed by eventName.ToUpperSafe().
            FieldInfo GetEventField(Type eventType)
            {
                const BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

                while (eventType != null)
                {
                    var field = eventType.GetField(eventName, bindingFlags);
                    if (field != null && (typeof(MulticastDelegate) == field.FieldType || field.FieldType.IsSubclassOf(typeof(MulticastDelegate))))
                    {
                        return field;
                    }

                    field = eventType.GetField("EVENT_" + eventName.ToUpperSafe(), bindingFlags);
                    if (field != null)
                    {
                        return field;
                    }

                    eventType = eventType.BaseType;
                }

                return null;
            }

            try
            {
                var type = instance?.GetType();
                // The field's value must be a MulticastDelegate. An event with no subscribers
                // holds null, and so does the cast of a non-delegate value found under the EVENT_
                // name; both cases log a warning and return false.
                var fieldInfo = GetEventField(type)?.GetValue(instance) as MulticastDelegate;
                if (fieldInfo == null)
                {
                    Tracer.Warning($"Event '{eventName}' not found in '{type?.FullName}'");
                }
                else
                {
                    // Each handler is called with the instance as sender and eventArgs. In the
                    // synchronous path, an exception from one handler skips the rest and returns
                    // false. In the async path, handler exceptions are not caught by this method
                    // and it returns true.
                    var invocationList = fieldInfo.GetInvocationList();
                    for (var i = 0; i < invocationList.Length; i++)
                    {
                        var eventHandler = invocationList[i];
                        if (async)
                        {
                            Helpers.StartNewTask(() => eventHandler.Method.Invoke(eventHandler.Target, new Object[] { instance, eventArgs }));
                        }
                        else
                        {
                            eventHandler.Method.Invoke(eventHandler.Target, new Object[] { instance, eventArgs });
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Error invoking event '{eventName}'");
            }

            return false;
        }

        public static Boolean TryGetPropertyValue(this Object instance, String propertyName, out Object propertyValue)
        {
            propertyValue = null;

            // Public and non-public instance properties both qualify. A null instance or name, or
            // an ambiguous name, throws inside this try and comes back as false.
            try
            {
                if (instance.TryGetPropertyInfo(propertyName, out var propertyInfo) == false)
                {
                    return false;
                }

                propertyValue = propertyInfo.GetValue(instance);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Error getting property '{propertyName}' value");
                return false;
            }
        }

        public static Boolean SetPropertyValue(this Object instance, String propertyName, Object propertyValue)
        {
            try
            {
                // A null value is refused through the catch below, so this method cannot set a
                // property to null; a missing setter or a value of the wrong type also returns
                // false.
                propertyValue.CheckNullArgument(nameof(propertyValue));

                if (instance.TryGetPropertyInfo(propertyName, out var propertyInfo) == false)
                {
                    return false;
                }

                propertyInfo.SetValue(instance, propertyValue);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Error setting property '{propertyName}' value");
                return false;
            }
        }

        private static Boolean TryGetPropertyInfo(this Object instance, String propertyName, out PropertyInfo propertyInfo)
        {
            instance.CheckNullArgument(nameof(instance));
            propertyName.CheckNullArgument(nameof(propertyName));

            var type = instance.GetType();
            // Static properties are not searched.
            propertyInfo = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return propertyInfo != null;
        }

        /// <summary>
        /// Returns the value unchanged, so the call can be chained or used in an assignment; only
        /// null throws.
        /// </summary>
        public static T CheckNullArgument<T>(this T value, String parameterName) => value ?? throw new ArgumentNullException(parameterName, $"Parameter '{parameterName}' cannot be null");

        // Combine hash of multiple objects (ignores null)
        public static Int32 GetHashCode(this Object obj1, Object obj2, params Object[] objs)
        {
            // Algorithm recommended by Josh Bloch (effective Java)
            var hash = 17;

            // ReSharper disable once AccessToModifiedClosure
            void UpdateHash(Object o)
            {
                // Null arguments add nothing, so (a, null) and (null, a) give the same hash.
                if (o == null)
                {
                    return;
                }

                unchecked
                {
                    // unchecked lets the product wrap on overflow. Example: a first object hashing
                    // to 5 and a null second give 17 * 31 + 5 = 532.
                    hash = (hash * 31) + o.GetHashCode();
                }
            }

            UpdateHash(obj1);
            UpdateHash(obj2);
            foreach (var obj in objs)
            {
                UpdateHash(obj);
            }

            return hash;
        }

        /// <summary>
        /// The DisplayName attribute of the enum member, or the member name when it has none.
        /// </summary>
        public static String GetDisplayName(this Enum value)
            => (value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DisplayNameAttribute), false).FirstOrDefault() as DisplayNameAttribute)?.Name ?? value.ToString();

        /// <summary>
        /// Returns the first attribute of type T on the object's type, or null for a null object or
        /// when there is none; inherit controls whether base types are searched.
        /// </summary>
        public static T GetCustomAttribute<T>(this Object obj, Boolean inherit)
            where T : Attribute
            => obj?.GetType().GetCustomAttributes(typeof(T), inherit).FirstOrDefault() as T;
    }
}
