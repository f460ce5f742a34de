using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using lanlaLia.Interface;
using lanlaLia.OAM;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// The cloud sign-in's server calls as LoginOamVM.GetInformation makes them, against the OAM
    /// stand-in that App.config names (OAM_Base_URL); its licence call always refuses.
    /// </summary>
    public class OamLicenceTests : IDisposable
    {
        private readonly Process _oam = StubProcess.Start("OamServer", "--port 18751 --user owner@example.com:secret:admin");

        public void Dispose()
        {
            _oam.Kill();
            _oam.WaitForExit(10000);
        }

        /// <summary>The sign-in page's redirect, as the browser of LoginOamDialog follows it.</summary>
        private static string SignIn()
        {
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var page = new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = "owner@example.com", ["password"] = "secret" });
                var redirect = http.PostAsync("http://127.0.0.1:18751/auth/signIn", page).Result.Headers.Location.ToString();
                return OAMCtrl.ParseLoginCode(redirect);
            }
        }

        [Fact]
        public void RefusedLicenceCallGivesNoLicenceData()
        {
            var oam = new OAMCtrl();
            oam.ExchangeCode2Token(SignIn());
            Assert.NotEqual("", oam.OAMToken);
            Assert.IsType<UserInfo>(oam.GetUserInfo().ResponseData);

            var licence = oam.GetLicenseInfo2();

            // LoginOamVM stops here (no LicenseInfo: "licence information failed"), so
            // AccountManager.LoginByOAM, and with it the gateway, is never reached.
            Assert.True(licence.IsHttpError);
            Assert.Null(licence.ResponseData);
            Assert.Null(oam.CurrentLicenseInformation);
            // HasLicense as the code computes it: without licence data it reads true; only an
            // inactive or trial licence makes it false.
            Assert.True(oam.HasLicense);
            Assert.False(oam.IsTrialExpired);
        }
    }
}
