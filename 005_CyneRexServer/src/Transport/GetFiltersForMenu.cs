/*
 * Defines the "get_filters_for_menu" exchange: the request carries the session id and menu key,
 * and the response holds the next step's form as a list of fields, each with a key, a label and an
 * autocomplete method name.
 */
using SolviTro.Core.Extensions;
using ServiceDefinitions;
using ServiceDefinitions.Server;
using CyneRex.Server.Infraestructure;
using CyneRex.Security.Identity;
using System;

namespace CyneRex.Server.Transport
{
    internal class GetFiltersForMenu
    {
        #region Nested classes
        internal class Request : IRequestMessage
        {
            #region Constructor
            public Request(IUserIdentity user)
            {
                // user is dereferenced directly, so it must be non-null; unlike the other
                // requests, the session id and menu key are sent without validation.
                this.MethodParams = new
                {
                    sesionid = user.SessionID,
                    menu = user.GetMenuKey()
                };
            }
            #endregion

            #region Request Members
            public String MethodName => "get_filters_for_menu";
            [Newtonsoft.Json.JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2))]
            public Object MethodParams { get; }
            #endregion
        }
        #endregion


        internal class Response
        {
            #region Properties
            /// <summary>
            /// Filled by deserialization; the property names match the reply's JSON keys.
            /// </summary>
            public FieldList next_step_form { get; set; }
            #endregion

            #region Nested classes
            public class FieldList
            {
                [Newtonsoft.Json.JsonConverter(typeof(SingleOrArrayConverter<Field>))]
                public Field[] Campos { get; set; }
            }

            public class Field
            {
                #region Properties
                public String autocomplete_method { get; set; }

                public String k { get; set; }

                public String label { get; set; }
                #endregion
            }
            #endregion
        }
    }
}
