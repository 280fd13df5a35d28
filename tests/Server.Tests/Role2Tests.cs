/*
 * Runs a role-2 worker through the stub server end to end: listing companies, reading company
 * details, uploading a picture, punching in, then reading the log and the state that the punch
 * produced.
 */
using CyneRex.Security.Identity;
using ServiceDefinitions.Server;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Server.Tests
{
    public class Role2Tests : StubServerTest
    {
        [Fact]
        public async Task CompaniesDetailsPunchPictureLogAndState()
        {
            var user = await Login<IRole2User>("mgarcia", "mg1234");
            Assert.Equal(new[] { "E1", "E2" }, (await user.GetCompanyList()).Select(c => c.Key));
            var company = await user.GetCompanyDetails("E1");
            // Before any upload, UserPicture is null.
            Assert.Equal(("M3001", "María García Vidal", "G1", null), (company.Cod, company.UserName, company.Agrupador.Key, company.UserPicture));

            var picture = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
            await user.SetUserPicture(picture);
            using (var http = new HttpClient())
                Assert.Equal(picture, await http.GetByteArrayAsync((await user.GetCompanyDetails("E1")).UserPicture));

            await user.Punch(new PunchArguments { Operation = PunchOperation.Entering, Company = company, Timestamp = DateTimeOffset.Now });
            // The window from yesterday to tomorrow covers the punch just made, so it holds
            // exactly that one entry.
            var log = await user.GetUserLog(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1));
            Assert.Equal(PunchOperation.Entering, Assert.Single(log).Operation);
            Assert.Equal(UserStateValues.Entered, (await user.GetUserState()).State);
        }
    }
}
