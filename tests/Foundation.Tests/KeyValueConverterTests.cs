/*
 * Tests the JSON converters that turn arrays of k/v objects into dictionaries or pair arrays and
 * write objects back as such arrays, plus a converter that reads either a single object or an
 * array as an array. Each private class puts one converter on one property, so each test exercises
 * it through plain Newtonsoft.Json serialize and deserialize calls.
 */
using CyneRex.Server.Infraestructure;
using Newtonsoft.Json;
using SolviTro.Core.Extensions;
using System;
using System.Collections.Generic;
using Xunit;

namespace Foundation.Tests
{
    public class KeyValueConverterTests
    {
        private class SiteReply
        {
            [JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2))]
            public Dictionary<string, string> tipodocs { get; set; }

            [JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2))]
            public Dictionary<string, string>[][] results { get; set; }
        }

        private class CompanyReply
        {
            /// <summary>
            /// This converter is given "k" and "v" as constructor arguments.
            /// </summary>
            [JsonConverter(typeof(ObbezoKeyValuePairJsonConverter), "k", "v")]
            public object results { get; set; }
        }

        private class Argument
        {
            [JsonConverter(typeof(ObbezoKeyValuePairJsonConverter))]
            public object V { get; set; }
        }

        private class ArgumentV2
        {
            [JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2))]
            public object V { get; set; }
        }

        private class Pairs
        {
            [JsonConverter(typeof(ObbezoKeyValuePairJsonConverter))]
            public Dictionary<string, string> V { get; set; }
        }

        private class Dated
        {
            public DateTime When { get; set; }
        }

        private class FieldReply
        {
            [JsonConverter(typeof(SingleOrArrayConverter<Field>))]
            public Field[] Campos { get; set; }
        }

        private class Field
        {
            public string k { get; set; }
        }

        [Fact]
        public void KeyValueArraysBecomeDictionaries()
        {
            var reply = JsonConvert.DeserializeObject<SiteReply>(
                @"{""tipodocs"":[{""k"":""5"",""v"":""Carnet""}],
                   ""results"":[[[{""k"":""agrupador_id"",""v"":""G1""}]],
                                [[{""k"":""cod"",""v"":""Q1""},{""k"":""ide"",""v"":""12""}],[{""k"":""cod"",""v"":""Q2""}]]]}");

            // A top-level pair array becomes a dictionary keyed by k.
            Assert.Equal("Carnet", reply.tipodocs["5"]);
            Assert.Equal("G1", reply.results[0][0]["agrupador_id"]);
            // The second results group holds two rows of pairs, the first with two entries and the
            // second with one.
            Assert.Equal(2, reply.results[1].Length);
            Assert.Equal("12", reply.results[1][0]["ide"]);
            Assert.Equal("Q2", reply.results[1][1]["cod"]);
        }

        [Fact]
        public void UntypedResultsKeepTheirPairs()
        {
            var reply = JsonConvert.DeserializeObject<CompanyReply>(@"{""results"":[{""k"":""cod"",""v"":""C1""},{""k"":"" "",""v"":""x""},{""K"":""suj"",""V"":7}]}");

            var pairs = Assert.IsType<KeyValuePair<string, string>[]>(reply.results);
            // Three entries give two pairs: the one keyed by a single space is dropped, and the
            // capitalised K/V entry is kept.
            Assert.Equal(2, pairs.Length);
            Assert.Equal("C1", reply.results.Find<string, string>("cod"));
            // The number 7 is read back as the string "7".
            Assert.Equal("7", reply.results.Find<string, string>("suj"));
        }

        [Fact]
        public void DatesAndStringPairsAreWrittenAsEntries()
        {
            var dated = new Dated { When = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
            // Both converters write an object's properties as k/v entries, a UTC date in ISO form
            // with a trailing Z.
            Assert.Equal(@"{""V"":[{""k"":""When"",""v"":""2024-01-02T03:04:05Z""}]}", JsonConvert.SerializeObject(new Argument { V = dated }));
            Assert.Equal(@"{""V"":[{""k"":""When"",""v"":""2024-01-02T03:04:05Z""}]}", JsonConvert.SerializeObject(new ArgumentV2 { V = dated }));

            var json = JsonConvert.SerializeObject(new Pairs { V = new Dictionary<string, string> { ["cod"] = "Q1", ["ide"] = "12" } });
            Assert.Equal(@"{""V"":[{""k"":""cod"",""v"":""Q1""},{""k"":""ide"",""v"":""12""}]}", json);
            // A dictionary written as entries reads back to the same keys and values.
            Assert.Equal("12", JsonConvert.DeserializeObject<Pairs>(json).V["ide"]);
        }

        [Fact]
        public void SingleFieldOrArrayReadAsArray()
        {
            // A lone object is read as a one-element array.
            Assert.Equal("a", JsonConvert.DeserializeObject<FieldReply>(@"{""Campos"":{""k"":""a""}}").Campos[0].k);
            Assert.Equal(2, JsonConvert.DeserializeObject<FieldReply>(@"{""Campos"":[{""k"":""a""},{""k"":""b""}]}").Campos.Length);
        }
    }
}
