/*
 * Builds on the failure-tolerant resolver, so a property whose getter throws is still skipped.
 * Properties are sorted by the count that GetSelfAndBaseTypes gives for their declaring type, and
 * OrderBy keeps ties in their original order. Any property declared in an assembly outside the
 * listed names is then marked Ignored and logged, so members added by types from other assemblies
 * never reach the JSON.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Zalbevan
{
    // For ZalbevanJsonSerializerSettings
    public class ZalbevanJsonContractResolver : AnyObjectJsonContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            var properties = base.CreateProperties(type, memberSerialization)?
                .OrderBy(p => p.DeclaringType.GetSelfAndBaseTypes()?.Count())
                .ToList();

            foreach (var property in properties)
            {
                var assemblyName = property.DeclaringType.Assembly.GetName().Name;
                // The comparison goes by the assembly's simple name, so any version or culture
                // does not matter.
                property.Ignored =
                       !assemblyName.EqualsNoCase("PluginApi")
                    && !assemblyName.EqualsNoCase("PluginApi5")
                    && !assemblyName.EqualsNoCase("ZalbevanService")
                    && !assemblyName.EqualsNoCase("ZalbevanShared")
                    && !assemblyName.EqualsNoCase("ZalbevanServiceTool")
                    && !assemblyName.EqualsNoCase("NativeWin")
                    && !assemblyName.EqualsNoCase("NativeMac");

                if (property.Ignored)
                {
                    Tracer.Warning($"Ignored property '{property.PropertyName}' ('{property.PropertyType.FullName}') from '{assemblyName}'");
                }
            }
            return properties;
        }
    }
}
