namespace Zalbevan
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Reflection;

   public static class TypeExtensions
   {
      /// <summary>
      /// Determines whether the specified type name matches the given name.
      /// </summary>
      /// <param name="type">The type.</param>
      /// <param name="name">The name.</param>
      /// <returns><c>true</c> if the specified type name is name; otherwise, <c>false</c>.</returns>
      public static bool NameIs(this Type type, string name)
      {
         return type?.Name?.EqualsExactly(name) == true;
      }

      /// <summary>
      /// Determines whether the specified type full name matches the given full name.
      /// </summary>
      /// <param name="type">The type.</param>
      /// <param name="fullName">The full name.</param>
      /// <returns><c>true</c> if the specified type name is name; otherwise, <c>false</c>.</returns>
      public static bool FullNameIs(this Type type, string fullName)
      {
         return type?.FullName?.EqualsExactly(fullName) == true;
      }

      /// <summary>
      /// Determines whether the specified type is inherited from type that matches the given full name.
      /// </summary>
      /// <param name="type">The type.</param>
      /// <param name="fullBaseTypeName">Name of the full base type.</param>
      /// <returns><c>true</c> if the specified type is inherited from; otherwise, <c>false</c>.</returns>
      public static bool IsInheritedFrom(this Type type, string fullBaseTypeName)
      {
         // The check starts at the base type, so the type itself and its own direct interfaces are
         // never matched.
         type = type?.BaseType;
         if (null == type)
         {
            return false;
         }
         if (type.FullNameIs(fullBaseTypeName))
         {
            return true;
         }
         foreach (var i in type.GetInterfaces())
         {
            // The recursive call on an interface checks its BaseType, which is null for
            // interfaces, so this only matches the interface name directly.
            if (i.FullNameIs(fullBaseTypeName) || i.IsInheritedFrom(fullBaseTypeName))
            {
               return true;
            }
         }
         // The walk then continues one level up the base-type chain until BaseType is null.
         return type.IsInheritedFrom(fullBaseTypeName);
      }

      /// <summary>
      /// Creates an instance of the specified type using the provided constructor arguments.
      /// </summary>
      /// <param name="type">The type.</param>
      /// <param name="args">Constructor arguments.</param>
      /// <returns> Reference to the created object or null if could not create the instance.</returns>
      public static object CreateInstance(this Type type, params object[] args)
      {
         try
         {
            // A null args array (params passed as explicit null) throws NullReferenceException
            // here, and the catch block then throws again.
            return args.Length != 0
               ? Activator.CreateInstance(type, args)
               : Activator.CreateInstance(type);
         }
         catch (Exception e)
         {
            Tracer.Warning(e, $"Cannot create instance of '{type?.FullName}' with {args.Length} parameters");
            return null;
         }
      }

      /// <summary>
      /// Gets the method information: searches the given type and all the base types from the given method name and optional number of the parameters.
      /// </summary>
      /// <param name="type">The type to search.</param>
      /// <param name="methodName">The wanted method name.</param>
      /// <param name="numberOfParameters">The optional number of parameters.</param>
      /// <returns>Reference to the method info or <c>null</c> if not found.</returns>
      public static MethodInfo GetMethodInfo(this Type type, string methodName, int numberOfParameters = -1)
      {
         var methodInfo = FindMethodInfo(type);
         if (null == methodInfo)
         {
            Tracer.Warning($"Method '{methodName}' not found in '{type?.FullName}'");
         }
         return methodInfo;

         // Each level is searched on its own because GetMethods without FlattenHierarchy does not
         // return private methods of base types.
         MethodInfo FindMethodInfo(Type type1)
         {
            if (null == type1)
            {
               return null;
            }
            try
            {
               var methods = type1.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Where(mi => mi.Name.EqualsExactly(methodName));
               if (numberOfParameters >= 0)
               {
                  // A negative numberOfParameters disables the parameter-count filter, so the
                  // first overload found with that name is returned.
                  methods = methods.Where(mi => numberOfParameters == mi.GetParameters().Length);
               }
               var method = methods.FirstOrDefault();
               if (method != null)
               {
                  return method;
               }
            }
            catch (Exception e)
            {
               // A failure at one level is logged and the search still moves on to the base type.
               Tracer.Warning(e, $"Error finding method '{methodName}' in '{type?.FullName}'");

            }
            return FindMethodInfo(type1.BaseType);
         }
      }

      /// <summary>
      /// Gets the event information: searches the given type and all the base types from the given event name.
      /// </summary>
      /// <param name="type">The type to search.</param>
      /// <param name="eventName">The wanted event name.</param>
      /// <returns>
      /// Reference to the event info or <c>null</c> if not found.
      /// </returns>
      public static EventInfo GetEventInfo(this Type type, string eventName)
      {
         var eventInfo = FindEventInfo(type);
         if (null == eventInfo)
         {
            Tracer.Warning($"Event '{eventName}' not found in '{type?.FullName}'");
         }
         return eventInfo;

         EventInfo FindEventInfo(Type type1)
         {
            if (null == type1)
            {
               return null;
            }
            try
            {
               var eventInfo = type1.GetEvent(eventName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
               // A null result at this level falls back to the base type, because non-public
               // events of base types are not returned here.
               return eventInfo ?? FindEventInfo(type1.BaseType);
            }
            catch (Exception e)
            {
               Tracer.Warning(e, $"Error finding event '{eventName}' in '{type?.FullName}'");
               // Any exception stops the search and returns null, instead of continuing to the
               // base type.
               return null;
            }
         }
      }

      /// <summary>
      /// Gets the type itself and all the base types starting from the type itself.
      /// </summary>
      /// <param name="type">The type.</param>
      /// <returns>Collection of the given type itself and all the base types.</returns>
      public static IEnumerable<Type> GetSelfAndBaseTypes(this Type type)
      {
         for (; type != null; type = type.BaseType)
         {
            yield return type;
         }
      }

      /// <summary>
      /// Gets the property info that has a valid set method: looks from the type and all its super types.
      /// </summary>
      /// <param name="type">The type to inspect.</param>
      /// <param name="propertyName">Name of the property to find.</param>
      /// <returns><c>PropertyInfo</c> for the first type that has property with set method or <c>null</c> if not found.</returns>
      public static PropertyInfo GetPropertyWithSetMethod(this Type type, string propertyName)
      {
         for (; type != null; type = type.BaseType)
         {
            var propertyInfo = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // Properties without a setter are skipped, so a read-only override can let a base
            // property with a setter be returned.
            if (propertyInfo?.SetMethod != null)
            {
               return propertyInfo;
            }
         }
         return null;
      }
   }
}
