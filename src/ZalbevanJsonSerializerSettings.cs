/*
 * Defines three settings types, each with one shared instance that is built lazily. Lazy's default
 * mode creates it only once, even across threads. Serializing uses the assembly-filtering resolver
 * and keeps the base setting that writes type names. The any-object variant tolerates failing
 * getters and writes no type names. The deserializer uses a plain camel-case resolver and
 * TypeNameHandling.None, so type names in the input are not used to choose types.
 */
using System;
using Newtonsoft.Json;

namespace Zalbevan
{

    public class ZalbevanJsonSerializerSettings : ZalbevanJsonSettings
    {
        private static readonly Lazy<ZalbevanJsonSerializerSettings> _instance = new Lazy<ZalbevanJsonSerializerSettings>();

        public static JsonSerializerSettings Instance => _instance.Value;

        public ZalbevanJsonSerializerSettings() : base()
        {
            ContractResolver = new ZalbevanJsonContractResolver();
        }
    }

    public class AnyObjectJsonSerializerSettings : ZalbevanJsonSettings
    {
        private static readonly Lazy<AnyObjectJsonSerializerSettings> _instance = new Lazy<AnyObjectJsonSerializerSettings>();

        public static JsonSerializerSettings Instance => _instance.Value;

        public AnyObjectJsonSerializerSettings() : base()
        {
            ContractResolver = new AnyObjectJsonContractResolver();
            TypeNameHandling = TypeNameHandling.None;
        }
    }

    public class ZalbevanJsonDeserializerSettings : ZalbevanJsonSettings
    {
        private static readonly Lazy<ZalbevanJsonDeserializerSettings> _instance = new Lazy<ZalbevanJsonDeserializerSettings>();

        public static JsonSerializerSettings Instance => _instance.Value;

        public ZalbevanJsonDeserializerSettings()
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
            TypeNameHandling = TypeNameHandling.None;
        }
    }
}
