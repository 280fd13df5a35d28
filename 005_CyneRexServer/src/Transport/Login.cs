/*
 * Defines the "login" exchange: the request sends a username and password, and the response
 * returns the session key plus the tam and auth_mtw values.
 */
using ServiceDefinitions;
using ServiceDefinitions.Server;
using CyneRex.Server.Infraestructure;
using CyneRex.Security.Identity;
using System;

namespace CyneRex.Server.Transport
{
    internal class Login
    {
        #region Nested classes
        internal class Request : IRequestMessage
        {
            #region Constructor
            internal Request(String username, String password)
            {
                this.MethodParams = new
                {
                    username = username ?? throw new ArgumentNullException(nameof(username)),
                    password = password ?? throw new ArgumentNullException(nameof(password))
                };
            }
            #endregion

            #region Request Members
            public String MethodName => "login";
            [Newtonsoft.Json.JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2))]
            public Object MethodParams { get; }
            #endregion
        }

        internal class Response
        {
            #region Public Instance Properties
            /// <summary>
            /// Set by deserialization from the reply's matching JSON keys.
            /// </summary>
            public String clave_de_sesion { get; set; }

            public Int32 tam { get; set; }

            public String auth_mtw { get; set; }
            #endregion
        }
        #endregion
    }
}
