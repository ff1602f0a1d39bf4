/*
 * Converts objects to and from camel-case YAML through one shared serializer and one shared
 * deserializer, each built lazily on first use. The Try methods catch every exception, log it
 * through Tracer, and report failure with a false result and a null output instead of throwing.
 * Serialize turns that failure into a null string. The file variants only join these methods to
 * IoHelpers text reads and writes.
 */
namespace Zalbevan
{
    using System;
    using YamlDotNet.Serialization;
    using YamlDotNet.Serialization.NamingConventions;

    public static class YamlHelpers
    {
        #region Private Fields

        /// <summary>
        /// Lazy in its default mode runs the builder once even if several threads read Serializer
        /// together, and every later read reuses that instance.
        /// </summary>
        private static readonly Lazy<ISerializer> _serializer = new Lazy<ISerializer>(BuildSerializer);

        private static readonly Lazy<IDeserializer> _deserializer = new Lazy<IDeserializer>(BuildDeserializer);

        #endregion

        #region Private Methods - Serialize

        private static ISerializer BuildSerializer() => new SerializerBuilder()
                                                        .WithNamingConvention(CamelCaseNamingConvention.Instance)
                                                        .Build();

        #endregion

        #region Public Properties

        public static ISerializer Serializer => _serializer.Value;

        #endregion

        #region Public Methods - Serialize

        public static String Serialize(Object value) => TrySerialize(value, out var yaml) ? yaml : null;

        public static Boolean TrySerialize(Object value, out String yaml)
        {
            try
            {
                yaml = Serializer.Serialize(value);
                return true;
            }
            catch(Exception ex)
            {
                Tracer.Error(ex, "Cannot serialize object to YAML");
                yaml = null;
                return false;
            }
        }

        public static Boolean SerializeToFile(Object value, String filePath)
        {
            var yaml = Serialize(value);
            var result = IoHelpers.WriteTextFile(filePath, yaml);
            return result;
        }

        #endregion

        #region Private Methods - Deserialize

        /// <summary>
        /// Keys in the YAML that match no property are skipped instead of failing the whole call,
        /// so input with extra fields still loads.
        /// </summary>
        private static IDeserializer BuildDeserializer() => new DeserializerBuilder()
                                                            .IgnoreUnmatchedProperties()
                                                            .WithNamingConvention(CamelCaseNamingConvention.Instance)
                                                            .Build();

        #endregion

        #region Public Properties

        public static IDeserializer Deserializer => _deserializer.Value;

        #endregion

        #region Public Methods - Deserialize

        public static Boolean TryDeserialize<T>(String yaml, out T value) where T : class
        {
            try
            {
                // A null input falls through to the false result without logging, while a parse
                // error reaches the catch and is logged.
                if(yaml != null)
                {
                    value = Deserializer.Deserialize<T>(yaml);
                    return true;
                }
            }
            catch(Exception ex)
            {
                Tracer.Error(ex, "Cannot deserialize object from YAML");
            }

            value = default;
            return false;
        }

        public static Boolean TryDeserializeFromFile<T>(String filePath, out T value) where T : class
        {
            var yaml = IoHelpers.ReadTextFile(filePath);
            // Whatever ReadTextFile returns is passed on unchecked, so a null read ends as false
            // through the null branch in TryDeserialize.
            var result = TryDeserialize(yaml, out value);
            return result;
        }

        #endregion
    }
}
