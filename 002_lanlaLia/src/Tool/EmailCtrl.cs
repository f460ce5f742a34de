/*
 * Builds localized HTML alert emails for device disconnects and temperature, fan and lamp errors,
 * and sends them over SMTP. The constructor loads an HTML template and a logo stream from embedded
 * resources into static fields shared by all instances. Each Create method splits the template on
 * CRLF, replaces the marker line with device details from FormatDeviceInfo, and gives the message
 * its own copy of the logo. SendMailWithRetry turns the model into a MailMessage whose HTML view
 * embeds that logo copy, then sends it with the stored credentials and retries on failure. Errors
 * are written to the broadcast log rather than thrown.
 */
using Newtonsoft.Json;
using lanlaLia.Model;
using lanlaLia.UIClass;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Windows;
using SmtpClient = System.Net.Mail.SmtpClient;

namespace lanlaLia.Tool
{
    /// <summary>
    /// Provide email notification functions
    /// </summary>
    public class EmailCtrl
    {
        /// <summary>
        /// Static, so the template and logo are loaded once and shared by every EmailCtrl instance;
        /// Init fills each only while it is null or empty.
        /// </summary>
        private static string _htmlRawBody;
        /// <summary>
        /// Shared source stream for the logo; no message gets it directly, because
        /// CreateHtmlLogoStream hands each message a copy instead.
        /// </summary>
        private static Stream _htmlLogoStream;

        public EmailCtrl()
        {
            Init();
        }

        public string HtmlRawBody { get => _htmlRawBody; private set => _htmlRawBody = value; }
        public Stream HtmlLogoStream { get => _htmlLogoStream; private set => _htmlLogoStream = value; }

        /// <summary>
        /// Returns a test message: the template with its marker line replaced by one localized test
        /// sentence and no device details.
        /// </summary>
        public EmailMessageModel CreateTestMessage()
        {
            EmailMessageModel msgModel = new EmailMessageModel();
            msgModel.Subject = Application.Current.FindResource("str_AlertRepository_1") + " - " + Application.Current.FindResource("str_TestMail");
            msgModel.LogoStream = CreateHtmlLogoStream();

            // The template is split on CRLF and each line is appended back with CRLF, so the
            // layout is kept and the marker test runs line by line.
            List<string> lineList = HtmlRawBody.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            foreach (string line in lineList)
            {
                // The marker must come after at least one character on the line (index greater
                // than 0), as in an indented line; a line starting with it, or lacking it, is
                // copied unchanged. The whole marker line is replaced, including any text around
                // the marker.
                if (line.IndexOf("<p>#AlertRepository") > 0)
                {
                    msgModel.Body += $"<p>{Application.Current.FindResource("str_ThisIsOMSAlertTestMail")}</p>\r\n";
                }
                else
                {
                    msgModel.Body += line + "\r\n";
                }
            }
            return msgModel;
        }

        /// <summary>
        /// Disconnect message for one device: a heading naming the device, followed by its detail
        /// lines in place of the marker.
        /// </summary>
        public EmailMessageModel CreateDisconnectMessage(DeviceVM device)
        {
            EmailMessageModel msgModel = new EmailMessageModel();
            msgModel.Subject = Application.Current.FindResource("str_AlertRepository_1") + " - " + Application.Current.FindResource("str_AlertRepository_2");
            msgModel.LogoStream = CreateHtmlLogoStream();

            List<string> lineList = HtmlRawBody.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            foreach (string line in lineList)
            {
                if (line.IndexOf("<p>#AlertRepository") > 0)
                {
                    msgModel.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_3")} : {device.Name} {Application.Current.FindResource("str_Disconnected")}</p>\r\n";
                    FormatDeviceInfo(device, msgModel);
                }
                else
                {
                    msgModel.Body += line + "\r\n";
                }
            }
            return msgModel;
        }
        /// <summary>
        /// For several devices the marker line becomes one block per device, in list order, with a
        /// dashed separator between blocks but not after the last; three devices give block,
        /// separator, block, separator, block. An empty list removes the marker line and adds
        /// nothing.
        /// </summary>
        public EmailMessageModel CreateDisconnectMessage(List<DeviceVM> devList)
        {
            EmailMessageModel msgModel = new EmailMessageModel();
            msgModel.Subject = Application.Current.FindResource("str_AlertRepository_1") + " - " + Application.Current.FindResource("str_AlertRepository_2");
            msgModel.LogoStream = CreateHtmlLogoStream();

            List<string> lineList = HtmlRawBody.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            foreach (string line in lineList)
            {
                if (line.IndexOf("<p>#AlertRepository") > 0)
                {
                    for (int i = 0; i < devList.Count; i++)
                    {
                        DeviceVM dev = devList[i];
                        msgModel.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_3")} : {dev.Name} {Application.Current.FindResource("str_Disconnected")}</p>\r\n";
                        FormatDeviceInfo(dev, msgModel);
                        if (i + 1 < devList.Count)
                        {
                            msgModel.Body += "--------------------\r\n";
                        }
                    }
                }
                else
                {
                    msgModel.Body += line + "\r\n";
                }
            }
            return msgModel;
        }

        /// <summary>
        /// The temperature, fan and lamp variants differ only in the resource key passed to
        /// CreateErrorMessageModel. That key fills both the subject suffix and the text after each
        /// device name.
        /// </summary>
        public EmailMessageModel CreateTempratureErrorMessage(DeviceVM device)
        {
            EmailMessageModel msgModel = CreateErrorMessageModel(device, "str_TemperatureError");
            return msgModel;
        }

        public EmailMessageModel CreateTempratureErrorMessage(List<DeviceVM> devList)
        {
            EmailMessageModel msgModel = CreateErrorMessageModel(devList, "str_TemperatureError");
            return msgModel;
        }

        public EmailMessageModel CreateFanErrorMessage(DeviceVM device)
        {
            EmailMessageModel msgModel = CreateErrorMessageModel(device, "str_FanError");
            return msgModel;
        }

        public EmailMessageModel CreateFanErrorMessage(List<DeviceVM> devList)
        {
            EmailMessageModel msgModel = CreateErrorMessageModel(devList, "str_FanError");
            return msgModel;
        }
        public EmailMessageModel CreateLampErrorMessage(DeviceVM device)
        {
            EmailMessageModel msgModel = CreateErrorMessageModel(device, "str_LanmpError");
            return msgModel;
        }
        public EmailMessageModel CreateLampErrorMessage(List<DeviceVM> devList)
        {
            EmailMessageModel msgModel = CreateErrorMessageModel(devList, "str_LanmpError");
            return msgModel;
        }
        /// <summary>
        /// Returns false at once for null settings. Returns true only after a Send call succeeds,
        /// and false when every attempt fails or the client cannot be set up. The stored password
        /// is decrypted just before use.
        /// </summary>
        public bool SendMailWithRetry(EmailSettingsModel mailModel, EmailMessageModel msgModel)
        {
            if (mailModel == null)
            {
                return false;
            }

            bool result = false;
            // The MailMessage is built once and reused for every attempt.
            MailMessage message = CreateMailMessage(mailModel, msgModel);
            string pwdPlainText = DataProtectionHelper.DecryptData(mailModel.PasswordEncrypt);

            try
            {
                using (SmtpClient smtpClient = new SmtpClient(mailModel.SMTPServer, mailModel.SMTPPort))
                {
                    smtpClient.Credentials = new NetworkCredential(mailModel.Username, pwdPlainText);
                    // SSL is always enabled, whatever the settings hold.
                    smtpClient.EnableSsl = true;
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    int retryCounter = 0;
                    // The counter runs from 0 through 10, so up to 11 Send attempts are made, with
                    // no delay between them.
                    while (retryCounter <= 10)
                    {
                        try
                        {
                            smtpClient.Send(message);
                            result = true;
                            // The message's logo copy is disposed only after a successful send;
                            // after a failed send it stays open for the next attempt.
                            msgModel.LogoStream.Dispose();
                        }
                        catch (Exception ex)
                        {
                            LogWriteLine("SendMailWithRetry", ex.Message);
                            result = false;
                        }

                        if (result)
                        {
                            break;
                        }

                        retryCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from creating or configuring the client land here and leave result false.
                LogWriteLine("SmtpClient", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Check if an email address is valid
        /// Reference from:
        /// https://learn.microsoft.com/en-us/dotnet/standard/base-types/how-to-verify-that-strings-are-in-valid-email-format
        /// </summary>
        /// <param name="emailAddr"></param>
        /// <returns>true: valid </returns>
        public static bool IsValidEmail(string emailAddr)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(emailAddr);
                return addr.Address == emailAddr;
            }
            catch
            {
                // Any parse exception, including the one for null or empty input, means the
                // address is invalid.
                return false;
            }
        }

        /// <summary>
        /// Only the first instance that finds the fields empty pays for the resource reads.
        /// </summary>
        private void Init()
        {
            if (HtmlRawBody == null || HtmlRawBody == "")
            {
                HtmlRawBody = LoadHtmlRawBody();
            }

            if (HtmlLogoStream == null)
            {
                var assembly = Assembly.GetExecutingAssembly();
                var fileName = "lanlaLia.images.icon.logo_G.jpg";
                // GetManifestResourceStream returns null when no resource has this name;
                // HtmlLogoStream then stays null and the next constructor tries again.
                HtmlLogoStream = assembly.GetManifestResourceStream(fileName);
            }
        }

        /// <summary>
        /// Any exception is logged, and the message is returned as far as it was filled.
        /// </summary>
        private MailMessage CreateMailMessage(EmailSettingsModel mailModel, EmailMessageModel msgModel)
        {
            MailMessage result = new MailMessage();
            try
            {
                // logo
                LinkedResource logoRes = new LinkedResource(msgModel.LogoStream, "image/jpeg");

                // An HTML image that refers to cid:logo_G is resolved to this resource, so the
                // logo shows inline instead of as a separate attachment.
                logoRes.ContentId = "logo_G";

                // The HTML alternate view carries the linked logo. Subject, Body and IsBodyHtml
                // are also set on the message itself below.
                AlternateView av = AlternateView.CreateAlternateViewFromString(msgModel.Body, null, "text/html");

                av.LinkedResources.Add(logoRes);

                result.From = new System.Net.Mail.MailAddress(mailModel.Sender, "NOREPLY-OMS");
                result.AlternateViews.Add(av);
                foreach (var emailTo in mailModel.NotificationToList)
                {
                    // Blank and null recipients are skipped. Any other entry that cannot be parsed
                    // as an address throws, which ends the loop through the catch.
                    if (emailTo == "" || emailTo == null)
                    {
                        continue;
                    }
                    result.To.Add(emailTo);
                }

                result.Subject = msgModel.Subject;
                result.Body = msgModel.Body;
                result.IsBodyHtml = true;
            }
            catch (Exception ex)
            {
                LogWriteLine("CreateMailMessage", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Single-device error message, built like CreateDisconnectMessage but with strResourceKey
        /// supplying the subject suffix and the text after the device name.
        /// </summary>
        private EmailMessageModel CreateErrorMessageModel(DeviceVM device, string strResourceKey)
        {
            EmailMessageModel msgModel = new EmailMessageModel();
            msgModel.Subject = Application.Current.FindResource("str_AlertRepository_1") + " - " + Application.Current.FindResource(strResourceKey);
            msgModel.LogoStream = CreateHtmlLogoStream();

            List<string> lineList = HtmlRawBody.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            foreach (string line in lineList)
            {
                if (line.IndexOf("<p>#AlertRepository") > 0)
                {
                    msgModel.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_3")} : {device.Name} {Application.Current.FindResource(strResourceKey)}</p>\r\n";
                    FormatDeviceInfo(device, msgModel);
                }
                else
                {
                    msgModel.Body += line + "\r\n";
                }
            }
            return msgModel;
        }

        /// <summary>
        /// List form of the error message, with one block per device and dashed separators between
        /// blocks, as in the list CreateDisconnectMessage.
        /// </summary>
        private EmailMessageModel CreateErrorMessageModel(List<DeviceVM> devList, string strResourceKey)
        {
            EmailMessageModel msgModel = new EmailMessageModel();
            msgModel.Subject = Application.Current.FindResource("str_AlertRepository_1") + " - " + Application.Current.FindResource(strResourceKey);
            msgModel.LogoStream = CreateHtmlLogoStream();

            List<string> lineList = HtmlRawBody.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            foreach (string line in lineList)
            {
                if (line.IndexOf("<p>#AlertRepository") > 0)
                {
                    for (int i = 0; i < devList.Count; i++)
                    {
                        DeviceVM dev = devList[i];
                        msgModel.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_3")} : {dev.Name} {Application.Current.FindResource(strResourceKey)}</p>\r\n";
                        FormatDeviceInfo(dev, msgModel);
                        if (i + 1 < devList.Count)
                        {
                            msgModel.Body += "--------------------\r\n";
                        }

                    }
                }
                else
                {
                    msgModel.Body += line + "\r\n";
                }
            }
            return msgModel;
        }

        /// <summary>
        /// Reads the embedded HTML template as text; StreamReader detects UTF-8 and other encodings
        /// that carry a byte order mark. If the resource is missing, the stream is null and the
        /// StreamReader constructor throws.
        /// </summary>
        private string LoadHtmlRawBody()
        {
            var result = "";
            var assembly = Assembly.GetExecutingAssembly();
            var fileName = "lanlaLia.AlertMail.html";

            using (Stream stream = assembly.GetManifestResourceStream(fileName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    result = reader.ReadToEnd();
                }
            }
            return result;
        }

        /// <summary>
        /// Gives each message its own copy of the logo. The shared stream is rewound first because
        /// an earlier copy left it at its end, and the copy is rewound so readers start at byte 0.
        /// </summary>
        private Stream CreateHtmlLogoStream()
        {
            MemoryStream returnStream = new MemoryStream();
            HtmlLogoStream.Seek(0, SeekOrigin.Begin);
            HtmlLogoStream.CopyTo(returnStream);
            returnStream.Seek(0, SeekOrigin.Begin);
            return returnStream;
        }

        /// <summary>
        /// Appends the device's detail lines in a fixed order, each a localized label and value in
        /// its own paragraph. The timestamp is the current local time when the message is built,
        /// formatted with the app's 24-hour setting.
        /// </summary>
        private static void FormatDeviceInfo(DeviceVM device, EmailMessageModel model)
        {
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_4")} : { CulturesHelper.GetLocalDateTimeFormat(DateTime.Now, true, SettingsManager.Instance.IsTwentyFourFormat, true, false)}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_5")} : {device.Name}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_20")} : {device.GroupTagsText}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_6")} : {device.MapMetaDataText}</p>\r\n";

            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_7")} : {device.SerialNumber}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_8")} : {device.IpAddress}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_9")} : {device.MacAddressText}</p>\r\n";

            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_10")} : {device.PowerStatusText}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_11")} : {device.InputSource}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_13")} : {device.MuteStatus}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_14")} : {device.Lamp1Runtime}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_16")} : {device.SystemVersion}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_18")} : {device.TempratureStatusText}</p>\r\n";
            model.Body += $"<p>{Application.Current.FindResource("str_AlertRepository_19")} : {device.FanStatusText}</p>\r\n";
        }

        /// <summary>
        /// Sends the text to the app's broadcast channel, prefixed with the class and method name.
        /// </summary>
        private void LogWriteLine(string method, string str)
        {
            SingletonCmd.Instance.BroadcastMsg($"EmailCtrl <MONITOR> [{method}]:{str}");
        }
    }
}
