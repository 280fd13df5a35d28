/*
 * Fetches the session's configuration file and turns the raw menus reply into an ObbezoConfigFile.
 * Request picks the server method from the user's concrete role type and sends only the session
 * id. Response is filled by JSON deserialization into its private menus array. BuildResult then
 * copies every menu and derives three flags from the first menu alone.
 */
using SolviTro.Core.Extensions;
using ServiceDefinitions;
using ServiceDefinitions.Server;
using CyneRex.Server.Infraestructure;
using CyneRex.Security.Identity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneRex.Server.Transport
{
    internal class GetConfigFile
    {
        #region Nested classes
        internal class Request : IRequestMessage
        {
            #region Constructor
            public Request(IUserIdentity user)
            {
                // Without this check a null user would fall through to the discard arm and throw
                // InvalidOperationException instead of ArgumentNullException.
                if (user == null) throw new ArgumentNullException(nameof(user));

                // Para obtener el config file en modo administrador no funciona el método get_config_file, cambia a get_config_file_time.
                var methodName = user switch
                {
                    IRole0User _ => "get_config_file",
                    IRole1User _ => "get_config_file_time",
                    IRole2User _ => "get_config_file_time",
                    _ => throw new InvalidOperationException("Unknown User type"),
                };

                this.MethodName = methodName;
                this.MethodParams = new
                {
                    sesionid = user.SessionID.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(user.SessionID))
                };
            }
            #endregion

            #region IMessage Members
            public String MethodName { get; }
            [Newtonsoft.Json.JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2))]
            public Object MethodParams { get; }
            #endregion
        }

        internal class Response
        {
            #region Public Instance Properties
            /// <summary>
            /// JsonProperty lets Newtonsoft fill this private property during deserialization, so
            /// the raw menus are reachable only through BuildResult.
            /// </summary>
            [Newtonsoft.Json.JsonProperty]
            private RawConfigFileMenu[] menus { get; set; }
            #endregion

            #region Internal Methods
            /// <summary>
            /// menus must have been set by deserialization, since Select on a null array throws; an
            /// empty array yields no menus and all three flags false.
            /// </summary>
            internal ObbezoConfigFile BuildResult()
            {
                var response = new ObbezoConfigFile()
                {
                    menus = menus.Select(m => new ObbezoMenu().CopyFrom(m)).ToArray(),
                };

                // Only the first menu's return fields count, compared case-insensitively:
                // ["FOTO","rek"] sets both PhotoRequired and FacialRecognition, and a null list or
                // no menus gives false through "== true".
                response.PhotoRequired = menus.FirstOrDefault()?.campos_a_enviar_de_vuelta?.Any(c => String.Equals(c, "foto", StringComparison.OrdinalIgnoreCase)) == true;
                response.FacialRecognition = menus.FirstOrDefault()?.campos_a_enviar_de_vuelta?.Any(c => String.Equals(c, "rek", StringComparison.OrdinalIgnoreCase)) == true;
                // A missing permission gives false, 0 or negative gives false, and 1 gives true.
                response.AuditAdmin = menus.FirstOrDefault()?.b_permiso_admin_auditorias is int permiso ? (permiso > 0) : false;

                return response;
            }
            #endregion

            #region Nested classes
            private class RawConfigFileMenu
            {
                #region Public Instance Properties
                public Int32 b_permiso_consulta_codigo { get; set; }
                public Int32 b_permiso_consulta_lecturas { get; set; }
                public String tipo_menu { get; set; }
                public String clave_menu { get; set; }
                public String label { get; set; }
                public String[] campos_a_enviar_de_vuelta { get; set; }
                public Int32? b_permiso_admin_auditorias { get; set; }

                /// <summary>
                /// The converter receives "k" and "cabecera" as extra arguments for this dictionary
                /// and for the array of dictionaries below.
                /// </summary>
                [Newtonsoft.Json.JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2), "k", "cabecera")]
                public Dictionary<String, String> listado_consulta_lecturas { get; set; }

                [Newtonsoft.Json.JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2), "k", "cabecera")]
                public Dictionary<String, String>[] listado_consulta_codigos { get; set; }
                #endregion
            }
            #endregion
        }
        #endregion
    }
}
