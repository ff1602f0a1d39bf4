namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Xunit;

    public class DataTests
    {
        public class Sample
        {
            public Int32 Value { get; set; } = 1;
            public String Name { get; set; }
            /// <summary>
            /// Reading this getter throws. The any-object settings must skip the property instead
            /// of failing.
            /// </summary>
            public String Broken => throw new InvalidOperationException();
        }

        [Fact]
        public void XmlHelpersReadValuesAndSerializeDictionaries()
        {
            var element = XElement.Parse("<item size='12' on='True'><name>Knob</name><count>x</count></item>");
            Assert.Equal(12, element.GetAttributeValue("size", 0));
            Assert.True(element.GetAttributeValue("on", false));
            Assert.Equal("Knob", element.GetElementValue("name"));
            // "x" is not a number, so the default 5 comes back instead of an exception.
            Assert.Equal(5, element.GetElementValue("count", 5));

            using (var reader = XmlReader.Create(new StringReader("<a n='-1' b='TRUE'/>")))
            {
                reader.MoveToContent();
                // -1 does not fit a UInt32, so the default 7 is returned.
                Assert.Equal(7U, reader.GetAttribute("n", 7U));
                // "TRUE" in capitals still reads as true.
                Assert.True(reader.GetAttribute("b", false));
            }

            var dictionary = new SerializableDictionary<String, Int32> { ["one"] = 1, ["two"] = 2 };
            var serializer = new XmlSerializer(typeof(SerializableDictionary<String, Int32>));
            var writer = new StringWriter();
            serializer.Serialize(writer, dictionary);
            var copy = (SerializableDictionary<String, Int32>)serializer.Deserialize(new StringReader(writer.ToString()));
            // Both sides are sorted first because dictionary enumeration order is not fixed.
            Assert.Equal(dictionary.OrderBy(p => p.Key), copy.OrderBy(p => p.Key));
        }

        [Fact]
        public void YamlHelpersRoundTripWithCamelCase()
        {
            var yaml = YamlHelpers.Serialize(new YamlSample { Value = 3, Name = "dial" });
            Assert.Contains("name: dial", yaml);
            // Camel-case keys map onto the Pascal-case properties, and the unknown key is ignored.
            Assert.True(YamlHelpers.TryDeserialize("value: 3\nname: dial\nunknown: 1", out YamlSample sample));
            Assert.Equal((3, "dial"), (sample.Value, sample.Name));
            // Malformed YAML returns false rather than throwing.
            Assert.False(YamlHelpers.TryDeserialize("value: [", out sample));
        }

        public class YamlSample
        {
            public Int32 Value { get; set; }
            public String Name { get; set; }
        }

        [Fact]
        public void JsonSettingsAndContractResolvers()
        {
            // A deep copy goes through JsonHelpers and its own verification.
            var copy = new PluginImage("a.png", "Lib.zip").CreateDeepCopy();
            Assert.Equal(("a.png", "Lib.zip"), (copy.ImageName, copy.ImageLibrary));

            // Any object: camel case, no type names, a throwing getter is skipped.
            var anyObject = JObject.Parse(JsonConvert.SerializeObject(new Sample { Name = "n" }, AnyObjectJsonSerializerSettings.Instance));
            Assert.Equal(new[] { "value", "name" }, anyObject.Properties().Select(p => p.Name));

            // The product's own settings write only properties declared by its assemblies.
            var own = JObject.Parse(JsonHelpers.SerializeObject(new Sample()));
            // Sample is declared in the test assembly, not the product's, so its properties are
            // dropped and only the type name is written.
            Assert.Equal(new[] { "$type" }, own.Properties().Select(p => p.Name));
        }

        [Fact]
        public void ByteArrayReadsAndWritesLittleEndian()
        {
            var bytes = new ByteArray(16);
            bytes.Write16(0x1234);
            bytes.Write32(0xAABBCCDD);
            // Writes at offset 6, right after the 2 + 4 bytes already written; 6 + 8 = 14 still
            // fits in 16.
            bytes.Write64(6, 0x0102030405060708);
            // Little-endian: 0x1234 is stored as 34 12, and 0xAABBCCDD starts with DD CC.
            Assert.Equal(new Byte[] { 0x34, 0x12, 0xDD, 0xCC }, bytes.ToArray().Take(4));
            bytes.Position = 0;
            Assert.Equal(0x1234, bytes.Read16());
            Assert.Equal(0xAABBCCDD, bytes.Read32());
            Assert.Equal(0x0102030405060708UL, bytes.Read64(6));
            Assert.Equal(bytes.ToArray(), ByteArray.FromBase64String(bytes.ToBase64String()).ToArray());
            // Text that is not Base64 gives null, not an exception.
            Assert.Null(ByteArray.FromBase64String("not base64!"));
        }

        [Fact]
        public void CombinedStringJoinsEscapesAndSplits()
        {
            var text = CombinedString.GetString("plugin", "a___b", "", "");
            // The parts are joined with "___". A "___" inside a part is escaped, and the trailing
            // empty parts are dropped, leaving 2 parts.
            Assert.Equal("plugin___a#¤%&+?b", text);
            var parts = new CombinedString(text);
            Assert.Equal(("plugin", "a___b", 2), (parts.String1, parts.String2, parts.PartsCount));

            var gap = new CombinedString(CombinedString.GetString("x", "", "z"));
            // An empty middle part keeps its slot: it reads back as null and the count is 3.
            Assert.Equal((null, 3), (gap.String2, gap.PartsCount));

            var edges = new CombinedString(CombinedString.GetString("a_", "__b"));
            // Underscores touching the separator still split correctly.
            Assert.Equal(("a_", "__b"), (edges.String1, edges.String2));
        }

        [Fact]
        public void DictionaryNoCaseMatchesKeysAndSyncsValues()
        {
            var dictionary = new DictionaryNoCase<String> { ["Alpha"] = "a", ["Beta"] = "b" };
            Assert.Equal("a", dictionary.GetValue("ALPHA"));
            Assert.Equal("none", dictionary.GetValue("gamma", "none"));

            var added = new List<String>();
            var removed = new List<String>();
            // Keys match without case. "beta" keeps its value "b" instead of being replaced,
            // "gamma" is added, and Alpha is removed and reported by its value "a".
            dictionary.UpdateValues(new[] { "beta", "gamma" }, v => v, added.Add, removed.Add);
            Assert.Equal(new[] { "gamma" }, added);
            Assert.Equal(new[] { "a" }, removed);
            Assert.Equal("b", dictionary["BETA"]);
        }

        [Fact]
        public void CollectionHelpersTakeNullListsAndValues()
        {
            // A null list gives false instead of throwing.
            Assert.False(((List<String>)null).AddUniqueNoCase("a"));
            var x = new Dictionary<String, String> { ["a"] = null, ["b"] = "1" };
            // A null value on both sides does not throw; the differing "b" makes the result false.
            Assert.False(x.IsSameAs(new Dictionary<String, String> { ["a"] = null, ["b"] = "2" }));
        }

        [Fact]
        public void QueryParsingDropsALoneEqualsSign()
        {
            // The leading "?" is skipped, and the "=" with no key is dropped.
            Assert.True("?a=1&=".ParseQueryKeyValuePairs(out var pairs));
            Assert.Equal(new[] { "a=1" }, pairs.Select(p => p.Key + "=" + p.Value));
            // Text before the "?" is not part of the query.
            Assert.Equal(new[] { "a=1" }, "page?a=1&=".ParseQueryKeyValuePairs().Select(p => p.Key + "=" + p.Value));
        }

        [Fact]
        public void DeviceTypeNumberComesFromTheModelName()
        {
            // The number comes from the digits in the model name. CT has none, so the call throws.
            Assert.Equal(40, DeviceType.Zalbevan40.GetDeviceTypeNumber());
            Assert.Throws<NotSupportedException>(() => DeviceType.ZalbevanCT.GetDeviceTypeNumber());
        }

        [Fact]
        public void IndexedCacheDropsTheLeastRecentlyUsed()
        {
            var cache = new IndexedCacheNoCase<Int32>(2);
            cache.Add("a", 1);
            cache.Add("b", 2);
            // Reading "A" marks "a" as recently used, so adding "c" beyond the capacity of 2
            // evicts "b".
            Assert.True(cache.TryGetValue("A", out _));
            cache.Add("c", 3);
            Assert.Equal(new[] { "a", "c" }, cache.Select(p => p.Key).OrderBy(k => k));
        }
    }
}
