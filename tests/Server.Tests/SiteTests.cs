/*
 * Checks the site calls of two roles. The role-1 kiosk reads its site and logs one worker's access
 * twice. The role-0 controller lists and searches sites, punches a locally computed access check,
 * and then asks for an incremental update that is merged onto the full details it already holds.
 */
using CyneRex.Security.Identity;
using CyneRex.Server;
using ServiceDefinitions.Server;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Server.Tests
{
    public class SiteTests : StubServerTest
    {
        [Fact]
        public async Task Role1SiteDetailsAndAccessLogWithLeavingConfirmation()
        {
            var kiosk = await Login<IRole1User>("kiosco.qr", "qr1234");
            var site = await kiosk.GetSiteDetails();
            Assert.Equal(("S1", "Obra Calle Mayor 12", 2, 5), (site.SiteId, site.texto_menu, site.Groups.Count, site.Users.Length));
            var request = new LogUserAccessRequest(site.UserForCod("Q1002"));
            await kiosk.LogUserAccess(request);
            // Logging the same worker twice in a row makes the second response carry
            // direccion_lectura 2 with ConfirmationRequested set.
            var response = await kiosk.LogUserAccess(request);
            Assert.Equal(("Q1002", 2u, true), (response.cod, response.direccion_lectura, response.ConfirmationRequested));
        }

        [Fact]
        public async Task Role0SiteListDetailsWithIncrementalMergeAndPunch()
        {
            var user = await Login<IRole0User>("control.obras", "obras1234");
            Assert.Equal(new[] { "S1", "S2" }, (await user.GetCompanyList()).Select(s => s.Key));
            // Searching for "polígono" matches only S2.
            Assert.Equal("S2", (await user.Server.GetSiteList(user, "polígono")).Single().Key);
            Assert.True((await user.GetSiteDetails("S2", null)).FacialRecognition);

            var full = await user.GetSiteDetails("S1", null);
            // The access check is computed locally from the full details, for Q1003 leaving, and
            // then reported.
            await user.Punch(new SiteAccessReportArguments { SiteDetails = full, Timestamp = DateTime.Now, Access = full.VerifyAccessForQR("Q1003", false) });
            // Passing the earlier details asks for an incremental update. The full-update
            // timestamp stays the same and all 5 users are kept, but only the punched worker gains
            // "f_ult_lec".
            var merged = await user.GetSiteDetails("S1", full);
            Assert.Equal(full.FullUpdateTimestamp, merged.FullUpdateTimestamp);
            Assert.Equal(5, merged.Users.Length);
            Assert.NotNull(merged.UserForCod("Q1003")["f_ult_lec"]);
            Assert.DoesNotContain("f_ult_lec", merged.UserForCod("Q1001").Keys);
        }
    }
}
