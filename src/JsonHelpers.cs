namespace Zalbevan
{
    using System;
    using Newtonsoft.Json;

    public static class JsonHelpers
    {
        /// <summary>
        /// Written with the shared serializer settings and read back with the deserializer ones, so
        /// camel-case names round-trip.
        /// </summary>
        public static String SerializeObject(Object value) => JsonConvert.SerializeObject(value, ZalbevanJsonSerializerSettings.Instance);

        public static T DeserializeObject<T>(String json) => JsonConvert.DeserializeObject<T>(json, ZalbevanJsonDeserializerSettings.Instance);
    }
}
