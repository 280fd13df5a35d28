/*
 * Answers access checks for one site from downloaded string maps. A scanned code or typed id picks
 * a user from Users, and VerifyAccess decides from the user's "f" expiry entry. The user's "t"
 * entry is parsed with one shared regex into IDocument objects or readable text, with tipodocs and
 * estadosdocs turning its codes into names. VerifyAccess can write "t_expanded" into the user map
 * it is given.
 */
using SolviTro.Core.Extensions;
using CyneRex.Security.Identity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ServiceDefinitions.Server
{
    public class SiteDetails
    {
        /// <summary>
        /// Matches one document record: a code, optional text in square brackets, a status code in
        /// parentheses, then an optional "###". For "12[exp](3)###45(1)" it yields (12, exp, 3) and
        /// (45, empty, 1).
        /// </summary>
        private static readonly Regex _documentErrorsParser = new Regex(@"(\w+)\s*(?:\[(.*?)\])?\s*\((\w+)\)(?:#{3})?");
        /// <summary>
        /// Shared zero-length result for users without document data.
        /// </summary>
        private static readonly IDocument[] EmptyDocumentList = new IDocument[0];

        class Document : IDocument
        {
            /// <summary>
            /// A blank name falls back to the number as text, and blank extra text becomes null.
            /// </summary>
            internal Document(int id, string name, int statusId, string statusName, string extra)
            {
                ID = id;
                DocumentName = name.NullIfEmptyOrWhitespace() ?? ID.ToString();
                StatusID = statusId;
                StatusName = statusName.NullIfEmptyOrWhitespace() ?? StatusID.ToString();
                Extra = extra.NullIfEmptyOrWhitespace();
            }
            public int ID { get; }
            public int StatusID { get; }
            public string DocumentName { get; }
            public string StatusName { get; }
            public string Extra { get; }
        }

        public string SiteId { get; set; }
        public DateTime UTCTimestamp { get; set; }
        public DateTime FullUpdateTimestamp { get; set; }
        public string texto_menu { get; set; }

        public bool FacialRecognition { get; set; }
        public TemperatureAccessSettings TemperatureAccessSettings { get; set; }


        /// <summary>
        /// Maps status code text, taken from the parentheses in "t", to a display name.
        /// </summary>
        public Dictionary<string, string> estadosdocs { get; set; }
        /// <summary>
        /// Maps document code text, the first code of each "t" record, to a display name.
        /// </summary>
        public Dictionary<string, string> tipodocs { get; set; }
        public Dictionary<string, string> Groups { get; set; }
        public Dictionary<string, string>[] Users { get; set; }

        /// <summary>
        /// Returns the first user whose "cod" equals qrCode, ignoring case, or null when none
        /// matches or Users is null.
        /// </summary>
        public Dictionary<string, string> UserForCod(string qrCode)
        {
            if (Users == null) return null;
            return Users.FirstOrDefault(u
                    => string.Equals(qrCode, u.TryGetValue("cod"), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Compares ids by letters and digits only: both sides are upper-cased and stripped of
        /// everything else, so "12.345-678k" matches an ide of "12345678K". An id with no letters
        /// or digits becomes empty and matches only users whose ide does too. The filter is
        /// deferred and reruns on each enumeration.
        /// </summary>
        public IEnumerable<Dictionary<string, string>> UsersForId(string id)
        {
            StringBuilder bldr = null;
            id = Normalize(id);

            bool IsSameId(Dictionary<string, string> u)
            {
                // Reads "idenorm", or builds it from "ide" through TryGetOrBuild; a null value
                // gives false.
                return u.TryGetOrBuild("idenorm", c => Normalize(u.TryGetValue("ide")))
                    ?.Equals(id, StringComparison.InvariantCultureIgnoreCase) ?? false;
            }

            string Normalize(string source)
            {
                if (source == null) return null;
                if (bldr == null) bldr = new StringBuilder();
                bldr.Clear();
                bldr.Append(
                    source.ToUpperInvariant()
                        .Where(c
                            => (c >= 'A' && c <= 'Z')
                            || (c >= '0' && c <= '9'))
                        .ToArray());
                return bldr.ToString();
            }
            // No user list yields no users, as in UserForCod.
            return Users?.Where(IsSameId) ?? Enumerable.Empty<Dictionary<string, string>>();
        }

        /// <summary>
        /// Blank input returns null, not a denied result; an unknown code reaches VerifyAccess as
        /// null and is denied.
        /// </summary>
        public AccessCheckResult VerifyAccessForQR(string qrData, bool isEntering)
        {
            if (qrData.IsNullOrWhitespace()) return null;
            return VerifyAccess(UserForCod(qrData), isEntering);
        }

        public AccessCheckResult VerifyAccessForID(string id, bool isEntering)
        {
            if (id.IsNullOrWhitespace()) return null;
            // Only the first user with a matching id is checked.
            return VerifyAccess(UsersForId(id).FirstOrDefault(), isEntering);
        }

        /// <summary>
        /// A null user is denied, with IsEntering left false. If "f" parses (invariant culture) to
        /// a time earlier than now, "t_expanded" is refreshed, and access is granted only when
        /// leaving: an expired user may exit but not enter. A missing or unparseable "f" grants
        /// access in either direction.
        /// </summary>
        public AccessCheckResult VerifyAccess(Dictionary<string, string> userData, bool isEntering, double? temp = null)
        {
            if (userData is null)
            {
                return new AccessCheckResult { Granted = false };
            }

            var expirationDate = userData.TryGetValue("f").TryParseDate(CultureInfo.InvariantCulture);
            var now = DateTime.Now;

            if (expirationDate.HasValue && now > expirationDate.Value)
            {
                UpdateMessage(userData);
                return new AccessCheckResult
                {
                    IsEntering = isEntering,
                    Granted = isEntering ? false : true,
                    UserData = userData
                };
            }


            return new AccessCheckResult
            {
                IsEntering = isEntering,
                Granted = true,
                UserData = userData
            };
        }

        /// <summary>
        /// A null map throws ArgumentNullException; a blank "t" returns the shared empty array.
        /// </summary>
        public IDocument[] BuildDocumentList(Dictionary<string, string> userData)
        {
            if (userData is null) throw new ArgumentNullException(nameof(userData));

            var docData = userData.TryGetValue("t");
            if (docData.IsNullOrWhitespace()) return EmptyDocumentList;

            var result = _documentErrorsParser.Matches(docData)
                .Cast<Match>().Select(m =>
                {
                    try
                    {
                        // A non-numeric code or status fails int.Parse here; the catch turns that
                        // match into null instead of failing the whole list.
                        var docid = int.Parse(m.Groups[1].Value);
                        var docname = tipodocs?.TryGetValue(m.Groups[1].Value);
                        var statid = int.Parse(m.Groups[3].Value);
                        var statname = estadosdocs?.TryGetValue(m.Groups[3].Value);
                        var extra = m.Groups[2].Value;
                        return new Document(docid, docname, statid, statname, extra);
                    }
                    catch (Exception) { }
                    return null;
                }).NonNull().ToArray();
            return result;
        }
        /// <summary>
        /// Rebuilds "t_expanded" as readable lines. Each record becomes its type name, the bracket
        /// text in brackets when not blank, and the status name in parentheses, using raw codes
        /// where a lookup lacks an entry. For "12[exp](3)", with tipodocs 12→Passport and
        /// estadosdocs 3→Expired, the line is "Passport [exp] (Expired)". Records are joined with
        /// CRLF; a "t" with no matching record stores an empty string.
        /// </summary>
        private void UpdateMessage(Dictionary<string, string> userDetails)
        {
            if (userDetails is null) return;
            var docData = userDetails.TryGetValue("t");
            if (docData.IsNullOrWhitespace()) return;
            var result = string.Join("\r\n", _documentErrorsParser.Matches(docData)
                .Cast<Match>()
                .Select(record =>
                {
                    string[] blocks;
                    if (record.Success) blocks = new[]
                    {
                        tipodocs?.TryGetValue(record.Groups[1].Value) ?? record.Groups[1].Value,
                        record.Groups[2].Value.IsNotNullOrWhitespace() ? $"[{record.Groups[2].Value}]" : null,
                        $"({estadosdocs?.TryGetValue(record.Groups[3].Value) ?? record.Groups[3].Value})"
                    };
                    else return record.Groups[0].Value;

                    return String.Join(" ", blocks.Where(entry => entry.IsNotNullOrWhitespace()));
                }));
            if (result != null)
            {
                if (userDetails.ContainsKey("t_expanded"))
                {
                    userDetails["t_expanded"] = result;
                }
                else userDetails.Add("t_expanded", result);
            }
        }
    }
}
