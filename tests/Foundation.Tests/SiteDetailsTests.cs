/*
 * Checks SiteDetails access decisions against a small fixture site built by BuildSite. Worker Q1
 * has an "f" date in the past, and worker Q2 has one far ahead. The tests show that an expired
 * worker is refused entry but may leave. QR lookup ignores case, and ID lookup ignores case, dots
 * and dashes. An unknown reading is denied with null UserData, and a blank reading yields null.
 * The "t" field holds "###"-separated document records of the form code[extra](status), expanded
 * through the tipodocs and estadosdocs tables.
 */
using ServiceDefinitions.Server;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Foundation.Tests
{
    public class SiteDetailsTests
    {
        /// <summary>
        /// Q1's "t" holds two records: "5[vence](2)" and "7(3)". Only code 5 and status 2 have
        /// names in the tables.
        /// </summary>
        private static SiteDetails BuildSite() => new SiteDetails
        {
            tipodocs = new Dictionary<string, string> { ["5"] = "Carnet" },
            estadosdocs = new Dictionary<string, string> { ["2"] = "Caducado" },
            Users = new[]
            {
                new Dictionary<string, string> { ["cod"] = "Q1", ["ide"] = "12.345-K", ["f"] = "2000-01-31", ["t"] = "5[vence](2)###7(3)" },
                new Dictionary<string, string> { ["cod"] = "Q2", ["ide"] = "99", ["f"] = "2999-01-31" },
            }
        };

        [Fact]
        public void ExpiredWorkerMayLeaveButNotEnterAndGetsTheDocumentSummary()
        {
            var site = BuildSite();

            var entering = site.VerifyAccessForQR("q1", isEntering: true);
            Assert.False(entering.Granted);
            Assert.True(entering.IsEntering);
            // Traced: 5 becomes "Carnet" and 2 becomes "Caducado", and the bracket text is kept.
            // Code 7 and status 3 have no names, so they stay numeric. Records are joined with
            // CRLF.
            Assert.Equal("Carnet [vence] (Caducado)\r\n7 (3)", entering.UserData["t_expanded"]);

            // "12345k" matches the stored "12.345-K".
            var leaving = site.VerifyAccessForID("12345k", isEntering: false);
            Assert.True(leaving.Granted);
            Assert.Equal("Q1", leaving.UserData["cod"]);
        }

        [Fact]
        public void ValidUnknownAndBlankReadings()
        {
            var site = BuildSite();

            var valid = site.VerifyAccessForQR("Q2", isEntering: true);
            Assert.True(valid.Granted);
            // Q2 has no "t" field, so no expanded summary is added.
            Assert.False(valid.UserData.ContainsKey("t_expanded"));

            var unknown = site.VerifyAccessForID("00", isEntering: true);
            Assert.False(unknown.Granted);
            Assert.Null(unknown.UserData);

            // A whitespace-only reading gives null rather than a denial result.
            Assert.Null(site.VerifyAccessForQR(" ", isEntering: true));
            // A site whose worker list never came is denied like an unknown worker.
            Assert.False(new SiteDetails().VerifyAccessForID("12345K", isEntering: true).Granted);
        }

        [Fact]
        public void DocumentListNamesKnownCodesAndDropsUnparsableRecords()
        {
            var site = BuildSite();
            // "x(1)" has a non-numeric code, so that record is dropped.
            var user = new Dictionary<string, string> { ["t"] = "5[vence](2)###7(3)###x(1)" };

            var documents = site.BuildDocumentList(user);

            Assert.Equal(new[] { 5, 7 }, documents.Select(d => d.ID));
            Assert.Equal(new[] { "Carnet", "7" }, documents.Select(d => d.DocumentName));
            Assert.Equal(new[] { "Caducado", "3" }, documents.Select(d => d.StatusName));
            // Extra is null for a record with no bracket part.
            Assert.Equal(new[] { "vence", null }, documents.Select(d => d.Extra));
            // A user with no "t" field gives an empty list.
            Assert.Empty(site.BuildDocumentList(new Dictionary<string, string>()));
        }
    }
}
