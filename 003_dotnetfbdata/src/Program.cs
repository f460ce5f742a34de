/*
 * Relays analytics events, read as JSON lines from standard input, to two backends. Each line is
 * posted to the Google Analytics Measurement Protocol collect endpoint under a persistent app
 * instance id, then tracked in one of two Application Insights clients chosen by the event's
 * language. The app instance id is kept DPAPI-encrypted in the registry, and the Application
 * Insights user id is kept there as plain text. Each is read from the first of four hive and view
 * locations that has it, and is written to all four when created. Main sets both up once before
 * the read loop.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace dotnet_fbdata
{
    class Program
    {
        public const string AnalyticsTempFolerName = "Analytics";

        // Registry end point definition
        public const string REG_Key_Base = @"SOFTWARE\Mivatix";
        /// <summary>
        /// Registry value holding the Base64 DPAPI output of the app instance id, not the id
        /// itself.
        /// </summary>
        public const string REG_ValueName_OMSL_REF = "OMSL_Ref";
        /// <summary>
        /// Registry value holding the Application Insights user GUID in plain text, shared by both
        /// telemetry clients.
        /// </summary>
        public const string REG_ValueName_OMSL_UserID = "OMSL_AppInsightsID";
        
        /// <summary>
        /// Executed path
        /// </summary>
	    public static string ExecuteLocation
        {
            get { return Assembly.GetExecutingAssembly().Location; }
        }

        /// <summary>
        /// Executed path directory
        /// </summary>
	    public static string ExecuteDirectory
        {
            get { return Path.GetDirectoryName(ExecuteLocation); }
        }      


        /// <summary>
        /// Runs until standard input closes; each send has its own catch, so a line that fails on
        /// one backend is still tried on the other.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // Resolved once before any line is read, so every Firebase post in this run
                // carries the same id.
                string appInstanceId = GetOrCreateAppInstanceId();

                HttpClient client = new HttpClient();

                TelemetryClient appInsights = InitAppInsightsClient();                
                // The second call to GetAppInsightsUserID normally reads back the GUID the first
                // call stored, so both sites share a user id; if every registry write failed, it
                // makes a different one.
                TelemetryClient appInsightsCN = InitAppInsightsClientCN();

                while (true)
                {           
                    string line = Console.ReadLine();
                    // ReadLine returns null only when input ends; an empty line still goes on to
                    // the sends and fails inside their catches.
                    if (line == null)
                        break;                 
                    try
                    {
                        // Any error here, whether an unparsable line or a failed HTTP call, is
                        // dropped without output.
                        PostToFirebase(appInstanceId, client, line);
                    }
                    catch
                    {

                    }

                    // Analytics to AppInsights is split into CN and EN sites.
                    //
                    // Judge it and forward the events to the corresponding site respectively.

                    try
                    {
                        AnalyticsEventModel data = JsonConvert.DeserializeObject<AnalyticsEventModel>(line);
                        
                        // The comparison ignores case, so "zh-cn" also goes to the CN client; a
                        // missing lang_name compares as unequal and goes to the default client.
                        if( String.Compare( data.lang_name, "zh-CN", true) == 0)
                        {
                            PostToAppInsights(appInsightsCN, line);
                        }
                        else
                        {
                            PostToAppInsights(appInsights, line);
                        }                        
                    }
                    catch (Exception ex)
                    {
                        // App Insights errors are written to standard output, unlike Firebase
                        // errors.
                        Console.WriteLine(ex.Message);
                    }                   
                }              
            }
            catch (Exception ex)
            {
                // Reached only if setup or the read loop itself throws; the message is appended to
                // a file named "file" in the current working directory.
                File.AppendAllText("file", ex.Message);
            }
        }

        /// <summary>
        /// Builds a one-event Measurement Protocol body from the line and posts it; only name and
        /// params are forwarded, so lang_name and timestamp_utc are not sent.
        /// </summary>
        private static void PostToFirebase(string appInstanceId, HttpClient httpClient, string data)
        {
            // Invalid JSON throws here, and an empty line parses to null and throws at
            // ev_data.name below; Main swallows both.
            AnalyticsEventModel ev_data = JsonConvert.DeserializeObject<AnalyticsEventModel>(data);


            MPCollectByAppInstance payload = new MPCollectByAppInstance();
            payload.app_instance_id = appInstanceId;
            payload.events = new List<MPCollectEvent>();

            MPCollectEvent collectEvent = new MPCollectEvent();
            collectEvent.name = ev_data.name;
            collectEvent.ev_param = ev_data.ev_param;
            payload.events.Add(collectEvent);


            // Because of its JsonProperty attribute, ev_param is written under the key "params",
            // giving a body like {"app_instance_id":"…","events":[{"name":"open","params":{…}}]}.
            String str = JsonConvert.SerializeObject(payload);
            var contentPost = new StringContent(str, Encoding.UTF8, "application/json");

            // The GACollectUrl app setting is used when present; the literal applies only when
            // that setting is missing.
            string collectUrl = ConfigurationManager.AppSettings["GACollectUrl"] ?? "https://www.google-analytics.com/mp/collect?measurement_id=YOUR_MEASUREMENT_ID&api_secret=YOUR_API_SECRET";
            // Blocking on .Result makes each post finish before the next line is read; the
            // response body is read and discarded, and a non-success status does not throw.
            _ = httpClient.PostAsync(new Uri(collectUrl), contentPost).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Returns the stored id when it decrypts to exactly 32 characters; otherwise it makes a
        /// new one and writes its encrypted form to all four registry locations.
        /// </summary>
        private static string GetOrCreateAppInstanceId()
        {  
            string omsl_ref = Program.GetOMSLREF();  
            string appInstanceId = "";
            if(omsl_ref != "")
            {
                // Decryption yields an empty string if the blob was written by another Windows
                // user or under a different board serial, which leads to a fresh id below.
                appInstanceId = DataProtectionHelper.DecryptData(omsl_ref);
            }
            if (appInstanceId == "" || appInstanceId.Length != 32)
            {
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                var idBytes = new byte[16];
                // Non-zero bytes range from 1 to 255, so the pair "00" never appears in the id.
                rng.GetNonZeroBytes(idBytes);
                // Each byte becomes two lowercase hex digits, so 16 bytes give the 32 characters
                // checked above; for example, bytes 0x0A and 0xFF give "0aff".
                appInstanceId = string.Join("", idBytes.Select(b => b.ToString("x2")));                
                // If encryption fails, an empty string is stored, so the next run finds no usable
                // id and generates another.
                Program.SetOMSLREF(DataProtectionHelper.EncryptData(appInstanceId));
            }
            
            return appInstanceId;
        }       


        /// <summary>
        /// Check OMSL reference
        /// </summary>
        /// <returns>Stored reference, or empty string if none</returns>
        public static string GetOMSLREF()
        {
            string reference = "";

            // Check as 32bit LocalMachine
            reference = GetOMSLREFEx(RegistryHive.LocalMachine, RegistryView.Registry32);
            // The first non-empty value wins, in the order HKLM 32-bit, HKLM 64-bit, HKCU 32-bit,
            // HKCU 64-bit, so an HKLM value hides any HKCU one.
            if (reference != "") { return reference; }

            // Check as 64bit LocalMachine
            reference = GetOMSLREFEx(RegistryHive.LocalMachine, RegistryView.Registry64);
            if (reference != "") { return reference; }

            // Check as 32bit CurrentUser
            reference = GetOMSLREFEx(RegistryHive.CurrentUser, RegistryView.Registry32);
            if (reference != "") { return reference; }

            // Check as 64bit CurrentUser
            reference = GetOMSLREFEx(RegistryHive.CurrentUser, RegistryView.Registry64);
            if (reference != "") { return reference; }

            //No reference was found
            return reference;
        }


        /// <summary>
        /// Actual function to Check OMSL reference
        /// </summary>
        /// <param name="hive">Registry hive</param>
        /// <param name="view">Registry view</param>
        /// <returns>Stored reference, or empty string if none</returns>
        private static string GetOMSLREFEx(RegistryHive hive, RegistryView view)
        {
            try
            {
                string reference = "";
                RegistryKey hive_key = RegistryKey.OpenBaseKey(hive, view);
                RegistryKey key = hive_key.OpenSubKey(REG_Key_Base);
                if (key != null)
                {
                    // Convert.ToString turns a missing value (null) into an empty string, which
                    // callers read as "not found".
                    reference = Convert.ToString(key.GetValue(REG_ValueName_OMSL_REF));
                    key.Close();
                }
                hive_key.Close();
                return reference;
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Set OMSL reference
        /// </summary>
        /// <param name="reference">Reference (the encrypted app instance id)</param>
        public static void SetOMSLREF(string reference)
        {
            // Writes to all four locations so the lookup finds it whichever view it checks first;
            // a location that throws is skipped silently, and any existing value is overwritten.
            SetOMSLREFEx(reference, RegistryHive.LocalMachine, RegistryView.Registry32);
            SetOMSLREFEx(reference, RegistryHive.LocalMachine, RegistryView.Registry64);
            SetOMSLREFEx(reference, RegistryHive.CurrentUser, RegistryView.Registry32);
            SetOMSLREFEx(reference, RegistryHive.CurrentUser, RegistryView.Registry64);
        }


        /// <summary>
        /// Actual function to Set OMSL reference
        /// </summary>
        /// <param name="hive">Registry hive</param>
        /// <param name="view">Registry view</param>
        private static void SetOMSLREFEx(string reference, RegistryHive hive, RegistryView view)
        {
            try
            {
                RegistryKey hive_key = RegistryKey.OpenBaseKey(hive, view);
                RegistryKey key = hive_key.CreateSubKey(REG_Key_Base);
                if (key != null)
                {
                    key.SetValue(REG_ValueName_OMSL_REF, reference);
                    key.Close();
                }
                hive_key.Close();
            }
            catch (Exception)
            {
            }
        }






        private static void SetAppInsightsUserIDToReg(string uid, RegistryHive hive, RegistryView view)
        {
            try
            {
                RegistryKey hive_key = RegistryKey.OpenBaseKey(hive, view);
                RegistryKey key = hive_key.CreateSubKey(REG_Key_Base);
                if (key != null)
                {
                    key.SetValue(REG_ValueName_OMSL_UserID, uid);
                    key.Close();
                }
                hive_key.Close();
            }
            catch (Exception)
            {
            }
        }

        private static string GetAppInsightsUserIDFromReg(RegistryHive hive, RegistryView view)
        {
            try
            {             
                RegistryKey hive_key = RegistryKey.OpenBaseKey(hive, view);
                RegistryKey key = hive_key.OpenSubKey(REG_Key_Base);
                string result = "";
                if (key != null)
                {
                    result = Convert.ToString(key.GetValue(REG_ValueName_OMSL_UserID));
                    key.Close();
                }
                hive_key.Close();
                return result;
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Uses the same lookup order as GetOMSLREF; when nothing is found, a new GUID is generated
        /// and written to all four locations before returning.
        /// </summary>
        private static string GetAppInsightsUserID()
        {
            string uid = "";

            uid = GetAppInsightsUserIDFromReg(RegistryHive.LocalMachine, RegistryView.Registry32);
            if (uid != "") { return uid; }

            uid = GetAppInsightsUserIDFromReg(RegistryHive.LocalMachine, RegistryView.Registry64);
            if (uid != "") { return uid; }

            uid = GetAppInsightsUserIDFromReg(RegistryHive.CurrentUser, RegistryView.Registry32);
            if (uid != "") { return uid; }

            uid = GetAppInsightsUserIDFromReg(RegistryHive.CurrentUser, RegistryView.Registry64);
            if (uid != "") { return uid; }

            uid = System.Guid.NewGuid().ToString();
            SetAppInsightsUserID( uid );

            //No USER ID was found
            return uid;
        }

        private static void SetAppInsightsUserID( string uid)
        {
            SetAppInsightsUserIDToReg(uid, RegistryHive.LocalMachine, RegistryView.Registry32);
            SetAppInsightsUserIDToReg(uid, RegistryHive.LocalMachine, RegistryView.Registry64);
            SetAppInsightsUserIDToReg(uid, RegistryHive.CurrentUser, RegistryView.Registry32);
            SetAppInsightsUserIDToReg(uid, RegistryHive.CurrentUser, RegistryView.Registry64);
        }
       
        private static TelemetryClient InitAppInsightsClient()
        {                       
            TelemetryConfiguration config = TelemetryConfiguration.CreateDefault();
            config.ConnectionString = ConfigurationManager.AppSettings["AppInsightsConnectionString"] ?? "InstrumentationKey=YOUR_INSTRUMENTATION_KEY;IngestionEndpoint=https://westus-0.in.applicationinsights.azure.com/;LiveEndpoint=https://westus.livediagnostics.monitor.azure.com/";           
            TelemetryClient insightsclient = new TelemetryClient(config);          
            insightsclient.Context.User.Id = Program.GetAppInsightsUserID();
            // Each client gets a fresh session GUID on every run, so the two clients never share a
            // session id even when they share a user id.
            insightsclient.Context.Session.Id = System.Guid.NewGuid().ToString();
            return insightsclient;
        }       
       
        /// <summary>
        /// Create App Insights client for CN site
        /// </summary>
        /// <returns>App Insights Client</returns>
        private static TelemetryClient InitAppInsightsClientCN()
        {
            TelemetryConfiguration config = TelemetryConfiguration.CreateDefault();
            config.ConnectionString = ConfigurationManager.AppSettings["AppInsightsConnectionStringCN"] ?? "InstrumentationKey=YOUR_CN_INSTRUMENTATION_KEY;EndpointSuffix=applicationinsights.azure.cn;IngestionEndpoint=https://chinaeast2-0.in.applicationinsights.azure.cn/;AADAudience=https://monitor.azure.cn/";
            TelemetryClient insightsclient = new TelemetryClient(config);
            insightsclient.Context.User.Id = Program.GetAppInsightsUserID();
            insightsclient.Context.Session.Id = System.Guid.NewGuid().ToString();
            return insightsclient;
        }


        private static void PostToAppInsights(TelemetryClient client, string data)
        {
            AnalyticsEventModel data_recived = JsonConvert.DeserializeObject<AnalyticsEventModel>(data);
            // The line's params become string properties of a custom event named by its name
            // field; lang_name and timestamp_utc are not included.
            client.TrackEvent(data_recived.name, data_recived.ev_param);

            // Flushing after each event pushes it out now instead of leaving it buffered until the
            // channel's own send interval.
            client.Flush();
        }
    }
}
