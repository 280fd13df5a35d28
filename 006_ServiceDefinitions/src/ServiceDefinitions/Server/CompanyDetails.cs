/*
 * Company record returned by GetCompanyDetails, holding Id, UserName, an Agrupador key-value pair,
 * the Cod, Elem and Ide fields, and a picture URI.
 */
using System;
using System.Collections.Generic;

namespace ServiceDefinitions.Server
{
    public class CompanyDetails
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public KeyValuePair<string, string> Agrupador { get; set; }
        public string Cod { get; set; }
        public string Elem { get; set; }
        public string Ide { get; set; }

        public Uri UserPicture { get; set; }

    }
}
