/*
 * Builds the request for the server's "autocomplete" method, packing the user's session id, menu
 * key, chosen autocomplete method and a URL-encoded search mask into one anonymous parameter
 * object that the attached converter serializes.
 */
using ServiceDefinitions;
using ServiceDefinitions.Server;
using CyneRex.Server.Infraestructure;
using CyneRex.Security.Identity;
using System;
using Newtonsoft.Json;
using SolviTro.Core.Extensions;
using System.Net;

namespace CyneRex.Server.Transport
{
    internal class AutoComplete
    {
        #region Nested classes
        internal class Request : IRequestMessage
        {
            #region Constructor
            public Request(IUserIdentity user, String autoCompleteMethod, String search = null)
            {
                if (user == null) throw new ArgumentNullException(nameof(user));
                // search may be null, but autoCompleteMethod must contain at least one
                // non-whitespace character.
                if (autoCompleteMethod.IsNullOrWhitespace()) throw new ArgumentNullException(nameof(autoCompleteMethod));

                this.MethodParams = new
                {
                    sesionid = user.SessionID,
                    menu = user.GetMenuKey(),
                    autocomplete_key = autoCompleteMethod,
                    maskcode = WebUtility.UrlEncode(search.NullIfEmptyOrWhitespace() ?? "%%") // Se usa '%%' en lugar de vacío '' para que el script autocomplete no devuelta todos (dependiendo el método) y cne elija un valor para validar.
                };
            }
            #endregion

            #region Request Members
            [Newtonsoft.Json.JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2))]
            public object MethodParams { get; }
            public String MethodName => "autocomplete";
            #endregion
        }
        #endregion
    }
}
