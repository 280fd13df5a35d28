/*
 * Logs each stub-server account in through IdentityService and checks the per-role config file
 * flags. It also checks that a session survives a re-Init, that a wrong password fails without
 * disturbing the signed-in user, and that logout ends the session on both sides. The remaining
 * tests cover the forgot-password errors and the auto-update table. StubServerTest supplies a
 * fresh server and Identity for each test.
 */
using CyneRex.Security.Identity;
using CyneRex.Server;
using ServiceDefinitions;
using System.Threading.Tasks;
using Xunit;

namespace Server.Tests
{
    public class IdentityTests : StubServerTest
    {
        [Fact]
        public async Task LoginOfEachRoleWithItsConfigFileAndSessionRestored()
        {
            // Login asserts that the returned identity has the expected role interface. The config
            // file then differs by account: QR kiosk, photo kiosk, face kiosk, admin and worker.
            var qr = await Login<IRole1User>("kiosco.qr", "qr1234");
            Assert.Equal("MNX-QR", qr.ConfigFile.menus[0].clave_menu);
            Assert.False(qr.ConfigFile.PhotoRequired || qr.ConfigFile.FacialRecognition);
            Assert.True((await Login<IRole1User>("kiosco.foto", "foto1234")).ConfigFile.PhotoRequired);
            Assert.True((await Login<IRole1User>("kiosco.rek", "rek1234")).ConfigFile.FacialRecognition);
            Assert.True((await Login<IRole0User>("control.obras", "obras1234")).ConfigFile.AuditAdmin);
            // Its menu has no fields to send back, so neither photo nor face is asked for.
            var worker = await Login<IRole2User>("mgarcia", "mg1234");
            Assert.False(worker.ConfigFile.PhotoRequired || worker.ConfigFile.FacialRecognition);

            // A new Init and a new IdentityService stand in for an app restart. The last login,
            // the worker, comes back with the same session ID and can still call the server.
            IdentityService.Init(new ObbezoServer());
            var restored = Assert.IsAssignableFrom<IRole2User>(new IdentityService().CurrentUser);
            Assert.Equal(worker.SessionID, restored.SessionID);
            Assert.Equal(2, (await restored.GetCompanyList()).Length);
        }

        [Fact]
        public async Task WrongPasswordIsReportedAndKeepsTheUser()
        {
            var user = await Login<IRole1User>("kiosco.qr", "qr1234");
            // A failed login throws a ServiceException with LOGIN_FAILED and leaves CurrentUser as
            // the same object.
            var e = await Assert.ThrowsAsync<ServiceException>(() => Identity.Login("kiosco.qr", "wrong"));
            Assert.Equal("LOGIN_FAILED", e.ErrorCode);
            Assert.Same(user, Identity.CurrentUser);
        }

        [Fact]
        public async Task LogoutEndsTheSessionHereAndOnTheServer()
        {
            var user = await Login<IRole1User>("kiosco.qr", "qr1234");
            await ((IIdentityService)Identity).Logout();
            Assert.Null(Identity.CurrentUser);
            IdentityService.Init(new ObbezoServer());
            Assert.Null(new IdentityService().CurrentUser);
            // The old identity object still exists, but the server now rejects its session.
            Assert.Equal("INVALID_SESSION", (await Assert.ThrowsAsync<ServiceException>(() => user.GetSiteDetails())).ErrorCode);
        }

        [Fact]
        public async Task ForgotPasswordSendsTheUserName()
        {
            // A known user name succeeds, and an unknown one fails with USER_NOT_FOUND.
            await Identity.ForgotPassword("mgarcia");
            Assert.Equal("USER_NOT_FOUND", (await Assert.ThrowsAsync<ServiceException>(() => Identity.ForgotPassword("nobody"))).ErrorCode);
        }

        [Fact]
        public async Task AutoUpdateSettings()
        {
            var settings = await Identity.GetAutoUpdateSettings();
            // The settings are keyed first by app name, then by platform.
            Assert.True(settings["MiriNex"][Platforms.Android]);
            Assert.False(settings["MiriNex"][Platforms.iOS]);
        }
    }
}
