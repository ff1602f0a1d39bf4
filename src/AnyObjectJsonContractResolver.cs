/*
 * Extends the camel-case contract resolver so that a member is written only if its value can be
 * read. The ShouldSerialize hook attached to each property reads the value first and skips the
 * property when the getter throws, logging a warning instead of failing the whole serialization.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Zalbevan
{
    // For AnyObjectJsonSerializerSettings
    public class AnyObjectJsonContractResolver : CamelCasePropertyNamesContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var jsonProperty = base.CreateProperty(member, memberSerialization);

            // Fields fall through to false here because they are not PropertyInfo, so they are
            // never written.
            jsonProperty.ShouldSerialize = instance =>
            {
                var property = member as PropertyInfo;
                try
                {
                    if (property != null && property.CanRead)
                    {
                        property.GetValue(instance, null);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Building the detailed message can itself throw, so a second catch logs a
                    // plain warning.
                    try
                    {
                        Tracer.Warning(ex, $"Cannot get property '{property.Name}' ('{property.PropertyType.FullName}') to '{jsonProperty.PropertyName}' ('{jsonProperty.PropertyType.FullName}') from '{instance.GetType().FullName}'");
                    }
                    catch (Exception e)
                    {
                        Tracer.Warning(e, "Cannot get property");
                    }
                }
                return false;
            };
            return jsonProperty;
        }
    }
}
