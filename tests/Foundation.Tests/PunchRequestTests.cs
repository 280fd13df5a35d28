using CyneRex.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceDefinitions.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Foundation.Tests
{
    public class PunchRequestTests
    {
        /// <summary>
        /// One menu, whose clave_menu is expected back as clave_de_menu.
        /// </summary>
        private static readonly ObbezoConfigFile ConfigFile = new ObbezoConfigFile { menus = new[] { new ObbezoMenu { clave_menu = "M1" } } };

        private static ObbezoServer NewServer()
        {
            // Configuration is initialised before each server is built.
            ServerConfiguration.Init();
            return new ObbezoServer();
        }

        /// <summary>
        /// The json_input body as method name, its parameters and the first row of fields sent.
        /// </summary>
        private static (JObject message, Dictionary<string, JToken> parameters, Dictionary<string, JToken> fields) Parse(string body)
        {
            Assert.StartsWith("json_input=", body);
            // Skips the 11 characters of "json_input=", then URL-decodes. DateParseHandling.None
            // keeps timestamps as the exact text sent instead of parsing them into dates.
            var message = JsonConvert.DeserializeObject<JObject>(WebUtility.UrlDecode(body.Substring(11)), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            // A parameter's value is under v, or under values when v is absent.
            Dictionary<string, JToken> ToDictionary(IEnumerable<JToken> arguments) => arguments.ToDictionary(a => (string)a["k"], a => a["v"] ?? a["values"]);
            var parameters = ToDictionary(message["methodParams"]);
            // Only the first row of campos_a_enviar is returned.
            return (message, parameters, ToDictionary(parameters["campos_a_enviar"][0]));
        }

        [Fact]
        public void SiteAccessReportBody()
        {
            // A denied entry at site OBRA7 is expected as "deny", "entrada" and obra OBRA7 in the
            // fields.
            var body = NewServer().BuildPunchRequestContent(new SiteAccessReportArguments
            {
                Session = "S1",
                ConfigFile = ConfigFile,
                SiteDetails = new SiteDetails { SiteId = "OBRA7" },
                Timestamp = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc),
                Access = new AccessCheckResult
                {
                    Granted = false,
                    IsEntering = true,
                    UserData = new Dictionary<string, string> { ["cod"] = "Q1", ["elem"] = "E1", ["ide"] = "12345K" }
                }
            });

            var (message, parameters, fields) = Parse(body);
            Assert.Equal("enviar_datos", (string)message["methodName"]);
            Assert.Equal("S1", (string)parameters["clave_de_sesion"]);
            Assert.Equal("M1", (string)parameters["clave_de_menu"]);
            Assert.Equal("Q1", (string)fields["cod"]);
            Assert.Equal("", (string)fields["t"]);
            // A UTC time is written with seven fractional digits and a lower-case z.
            Assert.Equal("2024-01-02T03:04:05.0000000z", (string)fields["fechahora_lectura"]);
            Assert.Equal("deny", (string)fields["resultado_lectura_codigo"]);
            Assert.Equal("entrada", (string)fields["direccion_lectura"]);
            Assert.Equal("OBRA7", (string)fields["obra"]);
            // Without a valid location or temperature those fields are left out.
            Assert.False(fields.ContainsKey("lat") || fields.ContainsKey("long") || fields.ContainsKey("temp"));
        }

        [Fact]
        public void PunchBodyMapsTheOperation()
        {
            // A relieving punch is expected under enviar_datos_time, with its direction as salida.
            var body = NewServer().BuildPunchRequestContent(new PunchArguments
            {
                Operation = PunchOperation.Relieving,
                Session = "S2",
                ConfigFile = ConfigFile,
                Company = new CompanyDetails { Cod = "C9", Elem = "E9" },
                Timestamp = new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.FromHours(1)),
                Location = new UserLocation(40.5, -3.7),
                ConfirmationInfo = 1
            });

            var (message, _, fields) = Parse(body);
            Assert.Equal("enviar_datos_time", (string)message["methodName"]);
            Assert.Equal("C9", (string)fields["cod"]);
            // The offset's plus sign reaches the server as it is.
            Assert.Equal("2024-01-02T03:04:05.0000000+01:00", (string)fields["fechahora_lectura"]);
            Assert.Equal("salida", (string)fields["direccion_lectura"]);
            Assert.Equal("0", (string)fields["estado"]);
            Assert.Equal(40.5, (double)fields["lat"]);
            // ConfirmationInfo 1 reaches the server as confaux 1, while estado is sent as "0".
            Assert.Equal(1, (int)fields["confaux"]);
        }
    }
}
