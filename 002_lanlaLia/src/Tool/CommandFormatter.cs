/*
 * Turns device queries into raw text commands sent over gRPC to one integer device target, and
 * turns the replies into strings, numbers or codes. Nearly every getter hands a fixed command to
 * processCommand. processCommand builds a SendCommandRequest for the target's device URI, sends it
 * through a new gRPCManager, and reports the outcome in the ref error string: the reply text on
 * success, an error message on failure. The typed getters then parse that text, and
 * AnalysisResponse turns API error codes into short messages. Two lazily created Analytics
 * instances are the only state shared between calls.
 */
using Newtonsoft.Json;
using lanlaLia.Interface;
using lanlaLia.Net;
using lanlaLia.UIClass;
using lanlaLia.View;
using lanlaLia.ViewModel;
using Serilog;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using V2Dlp.OMSerial;
using static lanlaLia.Interface.StateEnum;

using PublicInfomation;
using Grpc.Core;

namespace lanlaLia.Tool
{
    /// <summary>
    /// Holds only the owner label and the two analytics loggers, so one instance can be used for
    /// any number of targets.
    /// </summary>
    public sealed class CommandFormatter : IDisposable
    {
        /// <summary>
        /// Owner label given at construction, stored as it is.
        /// </summary>
        public string CmdFormatterOwner;
        public CommandFormatter(string Owner = "")
        {
            CmdFormatterOwner = Owner;
        }

        /// <summary>
        /// Sends free text as a raw command; on success error holds the reply. Any exception that
        /// escapes processCommand is written to the debug output and turns into false, with error
        /// as processCommand left it.
        /// </summary>
        public bool SendCommand(string text, int BeTarget, ref string error)
        {
            try
            {

            return processCommand(BeTarget, text, ref error);
            }
            catch(Exception e)
            {
                Debug.WriteLine(e.Message);
            }
            return false;

        }


        private Analytics _analytics;
        /// <summary>
        /// Created on first use, so an instance that never logs never builds one.
        /// </summary>
        private Analytics analytics
        {
            get
            {
                if (_analytics == null)
                    _analytics = new Analytics();
                return _analytics;
            }
        }

        private Analytics _vm_analytics;
        /// <summary>
        /// Second logger, writing to AnalyticsHelper.UserAnalyticsFile; also created on first use.
        /// </summary>
        private Analytics vm_analytics
        {
            get
            {
                if (_vm_analytics == null)
                    _vm_analytics = new Analytics(AnalyticsHelper.UserAnalyticsFile);
                return _vm_analytics;
            }
        }


        #region Power

        public bool PowerState(ref string currentPowerState, int BeTarget, ref string error)
        {
            //Error,On,Off
            bool isPowerQuerySuccessed = false;

            return isPowerQuerySuccessed;
        }

        public bool PowerOff(int BeTarget, ref string error)
        {
            bool isPowerOffSuccessed =  false;
            
            return isPowerOffSuccessed;
        }

        public bool PowerOn(int BeTarget, ref string error)
        {
            bool isPowerOnSuccessed = false;

            analytics.WriteEvent(AnalyticsEvents.Device_Power_On, BeTarget);
            
            return isPowerOnSuccessed;
        }

        public bool Standby(int BeTarget, ref string error)
        {
            bool isPowerOffSuccessed =  false;
            analytics.WriteEvent(AnalyticsEvents.Device_StandBy, BeTarget);

            return isPowerOffSuccessed;
        }


        #endregion

        #region Input Source

        public bool InputSourceState(ref string currentSourceState, int BeTarget, ref string error)
        {
            //Error,VGA1,DVI,HDMI1,COMPONENT,S-VIDEO,COMPOSITE,HDMI2,DVI-D,HDBaseT,SDI,DP1,Miracast,Network,Wireless
            bool isSourceQuerySuccessed = false;

            return isSourceQuerySuccessed;
        }


        public bool InputSource(string sourceType, int BeTarget, ref string error)
        {
            bool isSourceChangedSuccessed = false;
            int inputId = (int)StateEnum.InputSource.HDMI1;
            try
            {
                inputId = Int32.Parse(sourceType);
            }
            catch { }
            
            
            analytics.WriteEvent(AnalyticsEvents.Device_InputSource_Switch, BeTarget);
            
            return isSourceChangedSuccessed;
        }

        /// <summary>
        /// Sends the input source behavior stored in a Device's configuration. The whole target is
        /// logged as indented JSON first, so even a target that is not a Device leaves a record;
        /// for such a target the method returns false without sending anything.
        /// </summary>
        public bool InputSourceBehavior(object BeTarget, ref string error)
        {
            bool isSuccessed = false;

            string jsonStr = JsonConvert.SerializeObject(BeTarget, Formatting.Indented);
            vm_analytics.WriteEvent(AnalyticsEvents.Device_InputSource_VMBehavior_Set, "", CommandData: jsonStr);

            Device device = BeTarget as Device;
            if (device == null)
                return isSuccessed;

            var request = new PublicInfomation.VMInputSourceBehaviorSetRequest()
            {
                DeviceId = BeTarget.GetDeviceUri(),
                Type = device.DeviceConfig.VMInputSourceType
            };

            // Type 1 adds the release delay and type 2 copies each input source id. Any other type
            // sends only the device id and the type.
            if (request.Type == 1)
            {
                request.ReleaseDelayTime = device.DeviceConfig.VMReleaseDealyTime;
            }

            if (request.Type == 2)
            {
                foreach (string sourceId in device.DeviceConfig.VMInputSourceIndex)
                {
                    request.InputSourceId.Add(sourceId);
                }
            }

            // error is cleared first, so a reply without a message yields an empty string.
            error = "";
            string errorMessage = "";
            // The callback writes to locals because a lambda cannot capture a ref parameter; their
            // values are copied into error after invoke returns. The call has a deadline 30
            // seconds from now and goes through the queue.
            gRPCManager.invoke((channel) =>
            {
                PublicInfomation.Product.ProductClient client = new PublicInfomation.Product.ProductClient(channel);
                var response = client.InputSourceBehaviorSet(request);

                // Success means the response code equals ApiErrorCode.Success. A null message
                // becomes an empty string.
                isSuccessed = response.IErrorCode == ApiErrorCode.Success;
                errorMessage = response.StrErrorMessage ?? "";
            }, deadline: DateTime.UtcNow.AddSeconds(30), skipQueue: false);
            error = errorMessage;

            return isSuccessed;
        }

        #endregion

        #region Mute

        public bool MuteState(ref string currentAudioState, ref string currentVideoState, int BeTarget, ref string error)
        {
            bool isQuerySuccessed = false;

            return isQuerySuccessed;
        }

        public bool Mute(string action, int BeTarget, ref string error)
        {
            analytics.WriteEvent(AnalyticsEvents.Device_Mute, BeTarget);
            bool isMuteSuccessed = false;

            return isMuteSuccessed;
        }

        public bool MuteAudioOn(int BeTarget, ref string error)
        {
            analytics.WriteEvent(AnalyticsEvents.Device_Audio_Mute_ON, BeTarget);
            bool isMuteSuccessed = false;

            return isMuteSuccessed;
        }

        public bool MuteAudioOff(int BeTarget, ref string error)
        {
            analytics.WriteEvent(AnalyticsEvents.Device_Audio_Mute_OFF, BeTarget);
            bool isMuteSuccessed = false;

            return isMuteSuccessed;
        }


        public bool MuteVideoOn(int BeTarget, ref string error)
        {
            
            analytics.WriteEvent(AnalyticsEvents.Device_Video_Mute_ON, BeTarget);
            bool isMuteSuccessed = false;

            return isMuteSuccessed;
        }

        public bool MuteVideoOff(int BeTarget, ref string error)
        {
            analytics.WriteEvent(AnalyticsEvents.Device_Video_Mute_OFF, BeTarget);
            bool isMuteSuccessed = false;

            return isMuteSuccessed;
        }
        #endregion


        #region Mute (Android TV)
        public bool MuteAudioQuery(string action, int BeTarget, ref string error, CancellationTokenSource cts)
        {
            bool isMuteSuccessed = false;
            
            return isMuteSuccessed;
        }
        #endregion

        #region Device Information

        public bool DeviceInfo(ref string ip, ref string mac, ref string deviceName, ref string appVersion,
                                 ref string formatVersion, ref string engineVersion, ref string projectId, int BeTarget, ref string error)
        {
            bool isSuccessed = false;

            return isSuccessed;
        }


        #endregion

        #region Lamp information
        public bool LampInformation(bool  isLamp2, ref int tempLampMode, ref int lampHoursEx, int BeTarget, ref string error)
        {
            bool isLampInfoSuccessed = false;

            return isLampInfoSuccessed;
        }

        public bool TempInformation(ref double Celsius, int BeTarget, ref string error)
        {
            bool isTempInfoSuccessed = false;

            return isTempInfoSuccessed;
        }
        #endregion

        #region Lamp Mode
        /// <summary>
        /// Reads the lamp mode. Only an exact reply of "0" or "1" is accepted: "0" maps to -1 and
        /// "1" maps to 0. Any other reply returns false with the reply left in error, or a default
        /// message if the reply was blank.
        /// </summary>
        public bool LampMode(ref int temp_lamp_mode, int BeTarget, ref string error)
        {
            string res = "";
            var cmdResult = processCommand(BeTarget, "~00273", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            // This check compares without trimming, so a reply such as " 1" is rejected here even
            // though the switch below trims.
            if (!(res != null && (res.Equals("0") || res.Equals("1"))))
            {

                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (LampMode)";
                }

                return false;
            }
            
            switch (res.Trim())
            {
                default:
                case "0":
                    temp_lamp_mode = -1; //Standard mode
                    break;

                case "1":
                    temp_lamp_mode = 0;//Eco mode
                    break;
            }
            return true;
        }


        public bool LampMode(int modeType, int BeTarget, ref string error)
        {
            analytics.WriteEvent(AnalyticsEvents.Device_LampMode_Changed, BeTarget);
            bool isChangeSuccessed = false;

            return isChangeSuccessed;
        }

        #endregion

        #region Error (Lamp, Fan, Temp)
        public bool ErrorLamp(ref string res, int BeTarget, ref string error)
        {
            bool isQuerySuccessed = false;

            return isQuerySuccessed;
        }

        public bool ErrorFan(ref string res, int BeTarget, ref string error)
        {
            bool isQuerySuccessed = false;

            return isQuerySuccessed;
        }

        public bool ErrorTemp(ref string res, int BeTarget, ref string error)
        {
            bool isQuerySuccessed = false;

            return isQuerySuccessed;
        }
        #endregion

        #region Proj Source
        public bool ProjSource(out string curProjSrc, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            curProjSrc = "";

            return isSuccess;
        }
        #endregion

        #region Temp
        public bool Temp(out string curTemp, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            curTemp = "";

            return isSuccess;
        }
        #endregion

        #region High Altitude Mode
        public bool HighAltitude(out string curHATemp, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            curHATemp = "";

            return isSuccess;
        }
        #endregion

        #region Orient Mode
        public bool OrientMode(out int curMode, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            curMode = 0;

            return isSuccess;
        }
        #endregion

        #region Turbo Mode
        public bool TurboMode(out int curMode, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            curMode = 0;

            return isSuccess;
        }
        #endregion

        #region InputSourceLock
        public bool InputSourceLock(out int curMode, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            curMode = 0;

            return isSuccess;
        }

        public bool SetInputSourceLock(int mode, bool isFromMenuCommand, int BeTarget, ref string error)
        {
            bool isSuccess = false;

            return isSuccess;
        }
        #endregion

        #region AutoPressPresentationTimmer
        public bool AutoPress(out bool enable, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            enable = false;

            return isSuccess;
        }
        #endregion

        #region SetBrightnessMode
        public bool SetActiveFocusMode(string mode, int BeTarget, ref string error)
        {
            bool isSuccess = false;

            return isSuccess;
        }

        public bool SetActiveFocusModeAuto(string mode, int BeTarget, ref string error)
        {
            bool isSuccess = false;

            return isSuccess;
        }
        #endregion

        #region UpdateFirmware
        public bool UpdateFirmware(double Celsius, int BeTarget, ref string error)
        {
            bool isSuccess = false;

            return isSuccess;
        }
        #endregion

        #region Brightness
        public bool GetBrightness(out int br, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            br = 0;

            return isSuccess;
        }
        #endregion

        #region Contrast
        public bool GetContrast(out int contrast, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            contrast = 0;

            return isSuccess;
        }
        #endregion

        #region Sharpness
        public bool GetSharpness(out int sharp, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            sharp = 0;

            return isSuccess;
        }
        #endregion

        #region LensShift
        public bool GetLensShift(out int vs, out int hs, int BeTarget, ref string error)
        {
            bool isSuccess = false;

            vs = 0;
            hs = 0;

            return isSuccess;
        }
        #endregion

        #region Volume
        public bool GetVolume(out int volume, int BeTarget, ref string error)
        {
            bool isSuccess = false;

            volume = 0;

            return isSuccess;
        }

        public bool SetVolume(int volume, int BeTarget, ref string error)
        {
            bool isSuccess = false;

            return isSuccess;
        }
        #endregion

        #region SetEstLamp
        public bool SetEstLamp(double Celsius, int target, ref string error)
        {

            bool isSuccess = false;

            return isSuccess;
        }

        #endregion
        
        #region Temverature

        public bool GetTemperature(out string temperature, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            temperature = "";

            return isSuccess;
        }
        #endregion

        #region AspectRatio
        public bool AspectRatio(out string Ratio, int BeTarget, ref string error)
        {
            bool isSuccess = false;
            Ratio = "";
            
            return isSuccess;
        }

        public bool AspectRatio1(out string Ratio,int BeTarget, ref string error)
        {
            bool isSuccess = false;
            Ratio = "";
            
            return isSuccess;
        }
        #endregion

        /// <summary>
        /// Reads a configuration reply and reduces it to a short code placed in error; value is not
        /// touched. The fifth character decides the code. Examples: "abcdP" gives "P", "abcd17"
        /// gives "1", "abcd23" gives "23" and "abcd2" gives "2".
        /// </summary>
        public bool isConfig(ref string value, int BeTarget, ref string error)
        {
            string res = "";
            string sub_res = "";
            error = "need update";

            var cmdResult = processCommand(BeTarget, "~0042 11", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            // The reply must be at least five characters long, or Substring throws and the
            // exception reaches the caller.
            sub_res = res.Substring(4, 1);
            if (sub_res == "P")
            {
                res = "P";
                error = res;
                return true;
            }
            // Two characters are taken only when the reply is longer than five; a five-character
            // reply keeps just its fifth.
            sub_res = res.Length > 5 ? res.Substring(4, 2) : res.Substring(4);
            if (res.Substring(4, 1) == "1")
            {
                res = "1";
            }
            else
            {
                res = sub_res;
            }
            error = res;
            return true;
        }


        /// <summary>
        /// Pattern for the numeric getters below. value starts at -1, and the reply is trimmed and
        /// parsed as an int. A blank reply fails before parsing and keeps -1; a non-numeric reply
        /// makes int.TryParse set value to 0. Both return false with error holding the reply, or a
        /// default message when the reply was blank. Example: reply " 12 " gives 12 and true.
        /// </summary>
        public bool Video(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            var cmdResult = processCommand(BeTarget, "~014066", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (Video)";
                }

                return false;
            }

            return true;
        }

    


        /// <summary>
        /// Numeric getter used by both isLowPowerMode overloads.
        /// </summary>
        public bool MenuSettings(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value =  -1;
            var cmdResult = processCommand(BeTarget, "~0173 8", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (MenuSettings)";
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Numeric getter whose value MenuOpenStatus checks first.
        /// </summary>
        public bool InfoBar(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            var cmdResult = processCommand(BeTarget, "~0077", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (InfoBar)";
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Numeric getter parsed the same way as Video.
        /// </summary>
        public bool MenuButton(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            var cmdResult = processCommand(BeTarget, "~55347 1", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (MenuButton)";
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Numeric getter that MenuOpenStatus checks after InfoBar. GetValue_Key_Control sends the
        /// same raw command but returns the unparsed text.
        /// </summary>
        public bool TopMenuControl(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            var cmdResult = processCommand(BeTarget, "~0169", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (TopMunuControl)";
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Same raw command as GetValue_Auto_Brightness, which returns the text instead of a
        /// number.
        /// </summary>
        public bool AutoBrightnessControl(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            var cmdResult = processCommand(BeTarget, "~00162", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (AutoBrightnessControl)";
                }

                return false;
            }

            return true;
        }



        /// <summary>
        /// Numeric getter; a failed read leaves value at -1 or 0, as described for Video.
        /// </summary>
        public bool WiFi(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            var cmdResult = processCommand(BeTarget, "~0048", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (WiFi)";
                }

                return false;
            }

            return true;
        }


        /// <summary>
        /// Numeric getter with the same parsing and failure values as Video.
        /// </summary>
        public bool Miracast(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            var cmdResult = processCommand(BeTarget, "~014014", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (Miracast)";
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the reply like Video, then maps the number to a level: 5 becomes 1, 8 becomes 2,
        /// 17 becomes 3, 20 becomes 4, and any other number becomes 5. Example: a reply of "17"
        /// yields 3.
        /// </summary>
        public bool MicLevel(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            var cmdResult = processCommand(BeTarget, "~0185", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (MicLevel)";
                }

                return false;
            }
            // 5 8 17 20
            switch (value)
            {
                case 5:
                    value = 1;
                    break;
                case 8:
                    value = 2;
                    break;
                case 17:
                    value = 3;
                    break;
                case 20:
                    value = 4;
                    break;
                default:
                    value = 5;
                    break;
            }
            return true;
        }
        /// <summary>
        /// Numeric getter parsed like Video.
        /// </summary>
        public bool MicCtr(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            var cmdResult = processCommand(BeTarget, "~0042 29", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (MicCtr)";
                }

                return false;
            }

            return true;
        }





        /// <summary>
        /// Succeeds only when the reply is exactly "1". value stays -1 in every case, so callers
        /// must rely on the return value. Any other reply returns false with the reply kept in
        /// error.
        /// </summary>
        public bool Power_Status(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            

            var cmdResult = processCommand(BeTarget, "~0000", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && res.Equals("1")))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (Power_Status)";
                }

                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Numeric getter that starts value at 0 instead of -1, so a blank reply also leaves 0.
        /// </summary>
        public bool Lamp(out int value, int BeTarget, ref string error)
        {

            string res = "";
            value = 0;
            var cmdResult = processCommand(BeTarget, "~00231", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (Lamp)";
                }

                return false;
            }

            return true;
        }


        /// <summary>
        /// Numeric getter that also starts at 0, so 0 is returned on both blank and non-numeric
        /// replies.
        /// </summary>
        public bool LampTime_Status(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = 0;
            var cmdResult = processCommand(BeTarget, "~00341", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (LampTime_Status)";
                }

                return false;
            }

            return true;
        }


        /// <summary>
        /// Numeric getter starting at -1, parsed like Video.
        /// </summary>
        public bool WOLenable(out int value, int BeTarget, ref string error)
        {
            string res = "";
            value = -1;
            var cmdResult = processCommand(BeTarget, "~012821", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res) && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (WOLenable)";
                }

                return false;
            }

            return true;
        }
        
        

        /// <summary>
        /// Returns the reply text with every occurrence of the literal "~253312 " removed; a blank
        /// reply fails. Example: "~253312 X" gives "X".
        /// </summary>
        public bool MacAddress(out string value, int BeTarget, ref string error)
        {
            string res = "";
            value = "";
            var cmdResult = processCommand(BeTarget, "~255302", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(!string.IsNullOrWhiteSpace(res)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (MacAddress)";
                }

                return false;
            }

            value = res.Replace("~253312 ", "");
            return true;
        }
        

        /// <summary>
        /// Parses the reply and folds it into three codes: 1 or 11 give 2, 22 gives 0, and any
        /// other number gives 1. Example: "11" yields 2. Unlike the other numeric getters, an empty
        /// reply reaches int.TryParse, which fails and sets value to 0.
        /// </summary>
        public bool iMode(out int value, int BeTarget, ref string error)
        {
            value = -1;

            string res = "";
            var cmdResult = processCommand(BeTarget, "~0054", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(res != null && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (iMode)";
                }

                return false;
            }

            // Remapping happens only after a successful parse, so a failed read returns false
            // before any code is assigned.
            if (value == 1 || value == 11)
            {
                value = 2;
            }
            else if (value == 22)
            {
                value = 0;
            }
            else
            {
                value = 1;
            }


            return true;
        }
        
        /// <summary>
        /// Checks only for null, like iMode, but returns the parsed number without remapping.
        /// </summary>
        public bool PowerMode(out int value, int BeTarget, ref string error)
        {
            value = -1;

            string res = "";
            var cmdResult = processCommand(BeTarget, "~0034", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            if (!(res != null && int.TryParse(res.Trim(), out value)))
            {
                if (string.IsNullOrWhiteSpace(error))
                {
                    error = "Unkown error (PowerMode)";
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Pattern for the text getters below. res starts empty and, on success, receives the
        /// reply, which error also still holds. On failure res stays empty and error carries the
        /// message. cts is handed on to processCommand.
        /// </summary>
        public bool DefaultGateway(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~24345", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }
        
        public bool SubMask(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~24346", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }
        public bool DHCP(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0012", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }



        /// <summary>
        /// Same raw command as GetValue_Extended_Color, so both return the same reply text.
        /// </summary>
        public bool AdvanceBrightness(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 5", ref error);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        /// <summary>
        /// Like the other text getters, it returns false as soon as processCommand fails, with res
        /// still empty.
        /// </summary>
        public bool ValueAcZeroHour(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 271", ref error, cts);
            if (!cmdResult) return false;
            res = error;
            return true;
        }

        public bool GetValue_Snow(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 272", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        /// <summary>
        /// Same raw command as GetValue_Timeout_Power_Off_Time.
        /// </summary>
        public bool GetValue_White_Wall(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 273", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Flag_Path(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 274", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Text_Image(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 275", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }



        public bool GetValue_Frame_Path(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 276", ref error, cts);
            if (!cmdResult) return cmdResult; 
            res = error;
            return true;
        }

        public bool GetValue_Hv_Function(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 210", ref error, cts);
            if (!cmdResult) return cmdResult; 
            res = error;
            return true;
        }

        public bool GetValue_Hv_Thrower_Dis(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 50", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Aspect_Zoom(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 211", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Input_Timing(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~12196", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Virtual_remote(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 28", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Presentation_Time_Timer(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 29", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Display_Message(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 169", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_RJ45_Delay(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 135", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        /// <summary>
        /// Same raw command as GetValue_Display_Mode.
        /// </summary>
        public bool GetValue_3DReverse(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0045", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_KeyStoneControl(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0043", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Bootup_Logo(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55323", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Direct_Power_On(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0060", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Signal_Power_On(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0141", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Signal_Power_Down(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0142", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_High_Altitude_Mode(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 80", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        /// <summary>
        /// One of several getters that send "~0042" with a different argument after the space; the
        /// whole text, argument included, is sent unchanged.
        /// </summary>
        public bool GetValue_Turbo_Mode(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0042 12", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Panel_Key_Control(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 265", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Information_Hide(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 266", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Information_Hide_Path(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 267", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        /// <summary>
        /// Same raw command as GetValue_Cut_Off_Algorithm.
        /// </summary>
        public bool GetValue_Hdcp_Mode(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 65", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Reset_All_Except_Network_Mivatix(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~143118", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Dynamic_Black(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 277", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        /// <summary>
        /// Text counterpart of AutoBrightnessControl, sending the same command without parsing the
        /// reply.
        /// </summary>
        public bool GetValue_Auto_Brightness(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00162", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Auto_Power_Off_mode(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 156", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Auto_Source(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 30", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Auto_Illumination(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 204", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Key_Protection_Choice(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 263", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Timeout_Power_Off(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0810", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        /// <summary>
        /// This getter and GetValue_Audio_Unmute differ only in the argument after the space, 1 and
        /// 2.
        /// </summary>
        public bool GetValue_Audio_Mute(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~20530 1", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Audio_Unmute(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~20530 2", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Brightness_Value(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00050", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_CO2_Saved(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00367", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Color_Space(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00430", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Alarm_Power_On(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 157", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Cut_Off_Algorithm(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 65", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Auto_Source_Power_On(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 212", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Auto_Source_Search(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 100", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Auto_Key_Stone(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 213", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Contrast_Field(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00051", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Instant_On(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0174", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_LAN_Key_Control(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0168", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Low_Power_Standby(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0097", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Minimum_Radium_Standby(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0042 10", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Mode_Use_Time(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0335", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Network_Standby(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0127", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        /// <summary>
        /// Same raw command as GetValue_Standby_Communication.
        /// </summary>
        public bool GetValue_Network_Standby_WOL(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 16", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Green_Mode(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 137", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Save_Energy(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 154", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Signal_Standby_Time(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 220", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Standby_Communication(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 16", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Save_Radium_Mode(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 36", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Version(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0105", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Vertical_Moire_Phase_Compensation(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 229", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Vertical_Phase(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 230", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Moire_Phase_Compensation(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 231", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Video_Position(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 232", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Video_Size(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 233", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Vibrant(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 234", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Power_On_Key_Lock(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 264", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Power_On_Lock_Path(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 268", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Timeout_Power_Off_Time(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 273", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        /// <summary>
        /// Same raw command as GetValue_3DReverse.
        /// </summary>
        public bool GetValue_Display_Mode(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0045", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Trapezoid_Square_Horizontal(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00579", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Trapezoid_Square_Vertical(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00588", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        /// <summary>
        /// The trailing " 0" is part of the raw text sent to the device.
        /// </summary>
        public bool GetValue_Volume(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00532 0", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Extended_Color(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~55347 5", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Logo(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0038", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool GetValue_Screen_Color(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0039", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Cooling_Down(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0028", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Lens_Horizontal(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~01381", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Lens_Vertical(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~01393", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Bright_Color(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00028", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        /// <summary>
        /// Same raw command that iMode parses into a code; this getter returns the text as
        /// received.
        /// </summary>
        public bool GetValue_Light_Mode(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0054", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Terminal(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0172", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Source_Name(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0014 1", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        /// <summary>
        /// Text counterpart of TopMenuControl, sending the same command.
        /// </summary>
        public bool GetValue_Key_Control(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0169", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Language(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0033", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Eco_Mode(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0017", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Led_Brightness(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0091", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Noise_Reduction(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~0322", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Aspect_Ratio(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00665", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Auto_Volume(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00667", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Auto_Focus_Control(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00768", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_OSC_Settings(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00776", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Cool_LED(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00320", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Digital_ZOOM(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00321", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Audio_Out(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00349", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Auto_Keystone(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00663", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_MIC_Volume(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00185", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Brightness(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00502", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Blue(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00584", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Channel(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00148", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Software_Version(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00163", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Contrast(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00504", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        /// <summary>
        /// Same raw command as GetValue_Abnormal_High_Altitude.
        /// </summary>
        public bool GetValue_Image_Reverse_Horizontal(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00531", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Image_Reverse_Vertical(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00591", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Auto_Search(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00602", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_IR_Channel(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00393", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Fine_Sync(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00627", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Mute(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00530", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Red(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00582", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Saturation(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00641", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Sharpness(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00505", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Tint(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00546", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        /// <summary>
        /// Same raw command as GetValue_High_Light_LED.
        /// </summary>
        public bool GetValue_High_Light_HD(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00690", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_High_Light_LED(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00690", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Auto_Power_Off(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00692", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Network_Reset(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00693", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Factory_Reset(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00694", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Auto_Data(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00834", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Auto_Color(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00837", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }


        public bool GetValue_Abnormal_High_Altitude(out string res, int BeTarget, ref string error, CancellationTokenSource cts = null)
        {
            res = "";
            var cmdResult = processCommand(BeTarget, "~00531", ref error, cts);
            if (!cmdResult) return cmdResult;
            res = error;
            return true;
        }

        public bool CloseConnection(int BeTarget, ref string error)
        {
            bool isSuccess = false;

            return isSuccess;
        }

        /// <summary>
        /// True only when MenuSettings succeeds and reads 7. The reply or failure message goes into
        /// a local, so the caller's error is left as it was.
        /// </summary>
        public bool isLowPowerMode(int BeTarget, ref string error)
        {
            int value = -1;
            string errorMsg = "";


            if (!MenuSettings(out value, BeTarget, ref errorMsg))
            {
                return false;
            }

            return value.Equals(7);
        }

        /// <summary>
        /// Same test, but value and error are passed back to the caller. A failed read and a value
        /// other than 7 both give false; only value and error tell them apart.
        /// </summary>
        public bool isLowPowerMode(out int value, int BeTarget, ref string error)
        {
            if (!MenuSettings(out value, BeTarget, ref error))
            {
                return false;
            }
            else
            {
                return value.Equals(7);
            }
        }

        /// <summary>
        /// Both InfoBar and TopMenuControl must read 1. A failed read or any other value gives
        /// false, and TopMenuControl is skipped when InfoBar already fails. The same value variable
        /// is reused for both reads.
        /// </summary>
        public bool MenuOpenStatus(int BeTarget, ref string error)
        {
            int value = -1;
            if (!InfoBar(out value, BeTarget, ref error))
            {
                return false;
            }

            if (!value.Equals(1))
            {
                return false;
            }

            if (!TopMenuControl(out value, BeTarget, ref error))
            {
                return false;
            }

            return value.Equals(1);
        }

        public bool KeepAlive(ref string error, int BeTarget)
        {
            bool isSuccessed = false;

            return isSuccessed;
        }

        public bool KeepAlive(ref string error, PJConnection connection)
        {
            error = "";

            int timeout = 30 * 1;

            string errorCode;
            string protocolInfo;
            string errorMsg;
            bool isSuccessed = disableNotifyListen(connection, timeout, out errorCode, out protocolInfo, out errorMsg);
            
            if (isSuccessed)
            {
                error = errorMsg;
            }
            bool ret = false;

            return ret;
        }

        public bool getNicList(int BeTarget, ref string error)
        {
            bool isSuccessed = false;
            string errorMsg = "";

            return isSuccessed;
        }

        private bool disableNotifyListen(PJConnection connection, int timeout, out string errorCode, out string protocolInfo, out string errorMsg)
        {
            bool isSuccessed = false;
            errorCode = "";
            protocolInfo = "";
            errorMsg = "";

            return isSuccessed;
        }

        #region Virtual Remote Control
        public bool VirtualRemote(int procNameIndex, ref string error, int BeTarget)
        {
            analytics.WriteEvent(AnalyticsEvents.Device_VirtualRemote, BeTarget);
            bool isPowerOffSuccessed =  false;
           
            return isPowerOffSuccessed;
        }

        public bool PresentationTimer(int action, ref string error, int BeTarget)
        {
            analytics.WriteEvent(AnalyticsEvents.Device_PresentationTimer, BeTarget);
            bool isPowerOffSuccessed = false;
            return isPowerOffSuccessed;
        }

        public bool PresentationTimerSet(int minutes, ref string error, int BeTarget)
        {
            analytics.WriteEvent(AnalyticsEvents.Device_PresentationTimerSet, BeTarget);
            bool isPowerOffSuccessed = false;

            return isPowerOffSuccessed;
        }
        #endregion

    public void SendCommand_UNKNOW(int BeTarget)
    {
    }

        #region PJLink

        /// <summary>
        /// Sends one raw text command to the target and returns true unless the reply is flagged as
        /// an error or an exception occurs. On success error holds the reply text; on an error flag
        /// it holds the AnalysisResponse message; on an exception it holds the exception message.
        /// </summary>
        private bool processCommand(int BeTarget, string cmdText, ref string error, CancellationTokenSource cts = null)
        {
            Debug.WriteLine(cmdText);
            Console.WriteLine("---DataReceiver----" + cmdText);

            // A reply that is not an error but carries no data keeps this placeholder text as the
            // result and still counts as success.
            var result = "error";
            // The lambda cannot capture the ref parameter, so the message is built in this local,
            // which starts with the caller's error text, and copied back at the end.
            string responseError = error;
            bool isFailed = false;
            // A new gRPCManager is created for the target on every call, and invoke is called with
            // skipQueue true.
            gRPCManager gRpcManager = new gRPCManager(BeTarget);
            try
            {
                gRpcManager.invoke((channel) =>
                {
                    //Build request
                    PublicInfomation.Product.ProductClient client = new PublicInfomation.Product.ProductClient(channel);
                    var request = new PublicInfomation.Command.SendCommandRequest()
                    {
                        RawCmd = cmdText,
                        DeviceId = BeTarget.GetDeviceUri()
                    };

                    var replay = client.SendToDevice(request);

                    //Handling ResultCehck Error status code 
                    if ((int)replay.ResultCheck.ICheckResult == ApiErrorCode.Error)
                    {

                        // ICheckResult equal to ApiErrorCode.Error marks failure, and IErrorCode
                        // is translated into responseError.
                        AnalysisResponse(replay.ResultCheck.IErrorCode, ref responseError, BeTarget);
                        isFailed = true;
                    }
                    else
                    {
                        // Data is read only when IPackage is positive, and is decoded as UTF-8.
                        if (replay.DataBlock.IPackage > 0)
                        {
                            result = replay.DataBlock.ByData.ToStringUtf8();
                        }
                    }

                }, skipQueue: true);
            }
            catch(Exception e)
            {
                Debug.WriteLine(e.Message);
                responseError = e.Message;
                isFailed = true;
            }

            // error is always overwritten: with the message on failure, with the reply on success.
            error = isFailed ? responseError : result;
            Console.WriteLine("---DataReceiver----" + error);

            return !isFailed;
        }
        


        public void SetCancelAction(object sender, ConsoleCancelEventArgs args)
        {
        }

        public bool SendPJLinkCommand(int eventBeTargetId, string rawCmd, 
                                            out PJLinkResponses.PJLinkResponseStatus JSenderResult)
        {

            //Get Projector Id
            rawCmd = System.Net.IPAddress.Parse(rawCmd).GetAddressBytes()[3].ToString() + ";";

            // Success means a data block arrived and deserialized to a non-null object. An empty
            // reply or an exception gives false with a null result.
            bool isSuccessed = false;
            PJLinkResponses.PJLinkResponseStatus senderResult = null;

            //Send command
            gRPCManager gRpcManager = new gRPCManager(eventBeTargetId);
            try
            {
                gRpcManager.invoke((channel) =>
                {

                    //Build request
                    PublicInfomation.Product.ProductClient client = new PublicInfomation.Product.ProductClient(channel);
                    string modelStr = "";
                    var request = new PublicInfomation.Command.SendPjlinkCommandRequest()
                    {
                        DeviceId = eventBeTargetId.GetDeviceUri(),
                        CmdLine = rawCmd + modelStr
                    };

                    var replay = client.SendToDevicePjlink(request);

                    // Null JSON values are ignored during deserialization, so those fields keep
                    // their defaults.
                    if (replay.DataBlock.IPackage > 0)
                    {
                        var jsonText = replay.DataBlock.ByData.ToStringUtf8();
                        var settings = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                        };

                        senderResult = JsonConvert.DeserializeObject<PJLinkResponses.PJLinkResponseStatus>(jsonText, settings);
                        isSuccessed = senderResult != null;
                    }
                    

                }, skipQueue: true);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                isSuccessed = false;
            }

            JSenderResult = senderResult;
            return isSuccessed;

        }

        #endregion

        /// <summary>
        /// Translates an API error code into a short English message written to error; the return
        /// value is always false. HaveNoAssociate and WriteLenError also log analytics events.
        /// </summary>
        private bool AnalysisResponse(int IErrorCode, ref string error, int BeTarget)
        {
            switch (IErrorCode)
            {
                case ApiErrorCode.Success:
                    error = "Success.";
                    break;

                case ApiErrorCode.DeviceNoEnabled:

                    error = "Device Disable";
                    break;

                case ApiErrorCode.DeviceEnabled:

                    error = "Device enable.";
                    break;

                case ApiErrorCode.Initialization:
                    // Initialization blocks the calling thread for 60 seconds and then sets the
                    // message "Success.".
                    Thread.Sleep(60000);
                    error = "Success.";
                    break;

                case ApiErrorCode.DeviceWaitOff:
                    error = "Device wait off";
                    break;
                case ApiErrorCode.DeviceWaintOn:
                    error = "Device wait on";
                    break;

                case ApiErrorCode.Timeout:
                    error = "Time out";
                    break;

                case ApiErrorCode.DeviceEventIdInvalid:
                case ApiErrorCode.DeviceGroupIdInvalid:
                case ApiErrorCode.DeviceIdInvalid:
                    error = "Device Id invalid";
                    break;

                case ApiErrorCode.DeviceIPAddrInvalid:
                    error = "Device Ip invalid";
                    break;

                case ApiErrorCode.DeviceLogined:
                    error = "Device logined";
                    break;

                case ApiErrorCode.DeviceNoConnection:
                    error = "No connection with device";
                    break;
                
                case ApiErrorCode.DeviceLoginFail:
                    error = "Device login fail";
                    break;

                case ApiErrorCode.DeviceNotEnabled:
                    error = "Device not enabled";
                    break;

                case ApiErrorCode.IdTypeMissMatch:
                    error = "Id mismatch";
                    break;

                case ApiErrorCode.HaveNoAssociate:
                    analytics.WriteEvent(AnalyticsEvents.Device_Connection_Fail_IncorrectPassword, BeTarget);
                    error = "incorrect password";
                    break;

                case ApiErrorCode.WriteLenError:
                    // WriteLenError logs the target's IP address, with the protocol label, to the
                    // VM analytics file before setting its message.
                    vm_analytics.WriteEvent(AnalyticsEvents.Device_VM_Command_Timeout, "", 
                        $"IP: {BeTarget.ToIPAddress()}, Protocol: HDBT");
                    Debug.WriteLine("<VM-Error>: WriteLenError. Please check physical line.");
                    error = "VM-Exception : WriteLenError ";
                    break;

                case ApiErrorCode.NotSupportException:
                    error = "NotSupportException";
                    break;

                case ApiErrorCode.NotSetProtocol:
                    error = "NotSetProtocol";
                    break;

                case ApiErrorCode.RecvException:
                    error = "RecvException";
                    break;

                case ApiErrorCode.WriteBufferError:
                    error = "WriteBufferError";
                    break;

                case ApiErrorCode.WriteException:
                    error = "WriteException";
                    break;

                case ApiErrorCode.No_Error:
                case ApiErrorCode.Unknown:
                default:
                    // No_Error, Unknown and every unlisted code share one message that ends with
                    // the numeric code; for example, code 42 gives "Unknow error. Error code:42".
                    error = "Unknow error. Error code:" + IErrorCode;
                    break;
            }

            return false;

        }




        #region Dispose

        public void Dispose()
        {
        }

        #endregion
    }
}
