using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using lanlaLia.Model;
using lanlaLia.Tool;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// An alert e-mail through EmailCtrl (TLS always on, so STARTTLS) to the SMTP stand-in on
    /// loopback, whose certificate openssl makes for this test. EmailCtrl keeps the platform's
    /// certificate check, so while the test runs it trusts that certificate in Mono's user store
    /// (new-certs/Trust/&lt;subject hash&gt;.0, where cert-sync --user puts it). Mono checks the
    /// host name against the DNS names of the certificate only, so the server is named localhost.
    /// </summary>
    public class EmailAlertTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lanlaLia.Tests.Mail." + Guid.NewGuid().ToString("N"));
        private readonly string _trusted;
        private readonly Process _smtp;

        public EmailAlertTests()
        {
            Directory.CreateDirectory(_folder);
            OpenSsl($"req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=lanlaLia.Tests-{Guid.NewGuid():N} -addext subjectAltName=DNS:localhost");
            OpenSsl("pkcs12 -export -inkey key.pem -in cert.pem -out server.pfx -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            string hash = OpenSsl("x509 -noout -subject_hash -in cert.pem").Trim();
            _trusted = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust", hash + ".0");
            // The password as EmailCtrl will send it: the stored one, decrypted (empty where DPAPI is missing, as under Mono).
            string password = DataProtectionHelper.DecryptData(DataProtectionHelper.EncryptData("secret"));
            _smtp = StubProcess.Start("SmtpServer", $"--port 18753 --cert \"{Path.Combine(_folder, "server.pfx")}\" --certpass test --out \"{Path.Combine(_folder, "mail")}\" --user alerts@example.com:{password}");
        }

        public void Dispose()
        {
            _smtp.Kill();
            _smtp.WaitForExit(10000);
            File.Delete(_trusted);
            Directory.Delete(_folder, true);
        }

        private string OpenSsl(string args)
        {
            var openssl = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = _folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            openssl.ErrorDataReceived += (s, e) => { };
            openssl.BeginErrorReadLine();
            string output = openssl.StandardOutput.ReadToEnd();
            Assert.True(openssl.WaitForExit(30000) && openssl.ExitCode == 0, "openssl " + args);
            return output;
        }

        [Fact]
        public void AlertMailArrivesOverStartTlsOnlyWithATrustedCertificate()
        {
            var ctrl = new EmailCtrl();
            var settings = new EmailSettingsModel
            {
                Sender = "oms@example.com",
                SMTPServer = "localhost",
                SMTPPort = 18753,
                Username = "alerts@example.com",
                PasswordEncrypt = DataProtectionHelper.EncryptData("secret"),
            };
            settings.NotificationToList.Add("admin@example.com");
            EmailMessageModel Alert() => new EmailMessageModel
            {
                Subject = "OMS alert - Projector 1 disconnected",
                Body = ctrl.HtmlRawBody.Replace("#AlertRepository", "Projector 1 disconnected"),
                LogoStream = new MemoryStream(new BinaryReader(ctrl.HtmlLogoStream).ReadBytes((int)ctrl.HtmlLogoStream.Length)),
            };

            // Not trusted: every attempt fails at the TLS handshake.
            Assert.False(ctrl.SendMailWithRetry(settings, Alert()));
            Assert.False(Directory.Exists(Path.Combine(_folder, "mail")) && Directory.EnumerateFiles(Path.Combine(_folder, "mail")).Any());

            Directory.CreateDirectory(Path.GetDirectoryName(_trusted));
            File.Copy(Path.Combine(_folder, "cert.pem"), _trusted);
            Assert.True(ctrl.SendMailWithRetry(settings, Alert()));

            string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(_folder, "mail"))));
            Assert.Contains("To: admin@example.com", mail);
            Assert.Contains("Subject: OMS alert - Projector 1 disconnected", mail);
            Assert.Contains("logo_G", mail);
        }
    }
}
