/*
 * Builds and checks the messages exchanged with gateways over the gRPC stream. The Test builders
 * fabricate StreamToGateway replies: connection, exchange info, GM0 monitor data and exec results.
 * Each reply carries the current UTC timetag, a fresh GUID as local message ID, and the gateway
 * message ID echoed back. The IsValid extensions parse the command string into its enum and
 * require the oneof payload that command needs. The converters map enums to and from ints and
 * member names, falling back to the enum's zero value on bad input.
 */
namespace Mivatix.Utility.Model.gRPC.Utilities
{
    using Mivatix.GRPC;
    using Mivatix.Utility.Model.Utility;
    using Serilog;
    using System;

    public static class GRpcMessageHelper
    {
        /// <summary>
        /// Common header: a fresh timetag and local ID, plus the caller's gateway ID so the reply
        /// can be matched to its request.
        /// </summary>
        public static StreamToGateway Test_GetBaseData(string gMsgId)
            => new StreamToGateway()
            {
                CurrTimetag = Utility.DateTimeHelper.GetStrUtcNow(),
                LMsgId = GetMessageId(),
                GMsgId = gMsgId,
            };

        /// <summary>
        /// Reply to a connection check, returning the key in the Connection payload. The outbound
        /// IsValid accepts it because the command and the payload case agree.
        /// </summary>
        public static StreamToGateway Test_GetConnection_R(string gMsgId, string key)
        {
            var val = Test_GetBaseData(gMsgId);
            {
                val.Command = EnumToStr(ToGatewayCommand.CheckConnection_R);
                val.Connection = new StgCheckConnection() { Key = key };
            }
            return val;
        }

        /// <summary>
        /// Exchange-info reply built from CreateTestExchangePack. When forceStatus is set, it is
        /// cast straight to the status enum.
        /// </summary>
        public static StreamToGateway TestGetExchangeData(string gMsgId, bool isRnd, int? forceStatus)
            => new StreamToGateway()
            {
                CurrTimetag = Utility.DateTimeHelper.GetStrUtcNow(),
                LMsgId = GetMessageId(),
                GMsgId = gMsgId,
                Command = EnumToStr(ToGatewayCommand.ExchangeInfo_R),
                ExchangeInfoRPack = CreateTestExchangePack(isRnd, forceStatus)
            };

        public static StreamToGateway TestGetGM0Data(string gMsgId, bool isRnd)
            => new StreamToGateway()
            {
                CurrTimetag = Utility.DateTimeHelper.GetStrUtcNow(),
                LMsgId = GetMessageId(),
                GMsgId = gMsgId,
                Command = EnumToStr(ToGatewayCommand.GM0_Response),
                Gm0Pack = CreateTestGMPack(isRnd, null)
            };

        /// <summary>
        /// Builds one fixed result JSON for each device IP in the request's exec pack, so data must
        /// carry an ExecPack. The reply echoes data's GMsgId. For example, two device IPs give two
        /// StgRsltInfo entries, each naming its own IP as dip.
        /// </summary>
        public static StreamToGateway TestGetExecData(StreamFromGateway data)
        {
            var rslt = new StgExec_Pack();
            foreach (string _ip in data.ExecPack.DeviceIp)
            {
                var jsonRslt = JsonHelper.CusSerialize(new
                {
                    dip = _ip,
                    key = "power_onoff",
                    val = "p",
                    judgment = 0,
                    code = 1,
                });
                rslt.JsonRslts.Add(new StgRsltInfo() { DeviceIp = _ip, JsonRslt = jsonRslt });
            }

            return new StreamToGateway()
            {
                CurrTimetag = Utility.DateTimeHelper.GetStrUtcNow(),
                LMsgId = GetMessageId(),
                GMsgId = data.GMsgId,
                Command = EnumToStr(ToGatewayCommand.Exec_Response),
                ExecPack = rslt
            };
        }

        private static StgExchange_Pack CreateTestExchangePack(bool isRnd, int? forceStatus)
        {
            var rslt = new StgExchange_Pack();

            var deviceIndex = 0;
            foreach (var _status in Enum.GetValues(typeof(Gateway.GatewayDeviceStatusType)))
            {
                var _ip = $"127.0.1.{++deviceIndex}";
                rslt.ExchangeInfo.Add(new StgExchange_Info()
                {
                    DeviceIp = _ip,
                    DeviceName = $"DeviceNameA{deviceIndex}",
                    GrpcDeviceStatus = EnumToStr((Gateway.GatewayDeviceStatusType)_status),
                });
            }

            // Seeded from the millisecond part of the clock, so the seed ranges from 0 to 999.
            var rnd = new Random(DateTime.Now.Millisecond);
            // Random mode adds 3 to 13 devices, because the upper bound of Next is exclusive;
            // otherwise it adds exactly 5.
            var deviceCount = isRnd ? rnd.Next(3, 14) : 5;
            for (int i = 1; i <= deviceCount; i++)
            {
                // Random draws 0 to 4, and 4 falls to default, becoming PowerWarmup. Fixed mode
                // maps i = 1..5 to 0..4, giving PowerON, PowerOFF, Disconnected, PowerWarmup,
                // PowerWarmup.
                var rndStatus = isRnd ? rnd.Next(5) : (i - 1) % 5;
                var status = Gateway.GatewayDeviceStatusType.PowerON;
                switch (rndStatus)
                {
                    case 0:
                        status = Gateway.GatewayDeviceStatusType.PowerON;
                        break;
                    case 1:
                        status = Gateway.GatewayDeviceStatusType.PowerOFF;
                        break;
                    case 2:
                        status = Gateway.GatewayDeviceStatusType.Disconnected;
                        break;
                    case 3:
                    default:
                        status = Gateway.GatewayDeviceStatusType.PowerWarmup;
                        break;
                }

                // A forced status overrides the choice for every device added in this loop, but
                // not for the per-member devices above.
                if (forceStatus != null)
                {
                    status = (Gateway.GatewayDeviceStatusType)forceStatus;
                }

                // These devices use 127.0.0.x, so they never collide with the 127.0.1.x devices
                // above.
                var _ip = $"127.0.0.{i}";
                rslt.ExchangeInfo.Add(
                    new StgExchange_Info
                    {
                        DeviceIp = _ip,
                        DeviceName = $"DeviceName{i}",
                        GrpcDeviceStatus = EnumToStr(status),
                    });
            }

            return rslt;
        }

        /// <summary>
        /// Builds the same device list as CreateTestExchangePack, but each device becomes a
        /// StgRsltInfo whose JsonRslt holds ip, name and status. TestGetGM0Data passes no forced
        /// status.
        /// </summary>
        private static StgGM0_Pack CreateTestGMPack(bool isRnd, int? forceStatus)
        {
            var rslt = new StgGM0_Pack();

            var deviceIndex = 0;
            foreach (var _status in Enum.GetValues(typeof(Gateway.GatewayDeviceStatusType)))
            {
                var _ip = $"127.0.1.{++deviceIndex}";
                var jsonRslt = JsonHelper.CusSerialize(new
                {
                    ip = _ip,
                    name = $"DeviceNameA{deviceIndex}",
                    status = EnumToStr((Gateway.GatewayDeviceStatusType)_status),
                });
                rslt.JsonRslts.Add(new StgRsltInfo()
                {
                    DeviceIp = _ip,
                    JsonRslt = jsonRslt,
                });
            }

            var rnd = new Random(DateTime.Now.Millisecond);
            var deviceCount = isRnd ? rnd.Next(3, 14) : 5;
            for (int i = 1; i <= deviceCount; i++)
            {
                var rndStatus = isRnd ? rnd.Next(5) : (i - 1) % 5;
                var status = Gateway.GatewayDeviceStatusType.PowerON;
                switch (rndStatus)
                {
                    case 0:
                        status = Gateway.GatewayDeviceStatusType.PowerON;
                        break;
                    case 1:
                        status = Gateway.GatewayDeviceStatusType.PowerOFF;
                        break;
                    case 2:
                        status = Gateway.GatewayDeviceStatusType.Disconnected;
                        break;
                    case 3:
                    default:
                        status = Gateway.GatewayDeviceStatusType.PowerWarmup;
                        break;
                }

                if (forceStatus != null)
                {
                    status = (Gateway.GatewayDeviceStatusType)forceStatus;
                }

                var _ip = $"127.0.0.{i}";
                var jsonRslt = JsonHelper.CusSerialize(new
                {
                    ip = _ip,
                    name = $"DeviceName{i}",
                    status = EnumToStr(status),
                });
                rslt.JsonRslts.Add(new StgRsltInfo()
                {
                    DeviceIp = _ip,
                    JsonRslt = jsonRslt,
                });
            }

            return rslt;
        }

        public static bool IsValid(this StreamFromGateway data, out string errMsg)
        {
            errMsg = null;

            // An unparsable command becomes the enum's zero value and is judged by whichever case
            // that value matches, or by default.
            switch (GRpcMessageHelper.StrToEnum<FromGatewayCommand>(data.Command))
            {
                case FromGatewayCommand.CheckConnection:
                    {
                        // DataCase reports which oneof member is set. A wrong or missing payload
                        // fails and sets errMsg.
                        if (data.DataCase != StreamFromGateway.DataOneofCase.Connection)
                        {
                            errMsg = "CheckConnection data is not found";
                            return false;
                        }
                        return true;
                    }
                // ConnectionSuccess, GetInfo, GetLicense and GM0_Request are accepted without
                // checking any payload; the other named commands need their matching oneof case.
                case FromGatewayCommand.ConnectionSuccess:
                    {
                        return true;
                    }
                case FromGatewayCommand.ConnectionError:
                    {
                        if (data.DataCase != StreamFromGateway.DataOneofCase.ConnectionErrorPack)
                        {
                            errMsg = "ConnectionError data is not found";
                            return false;
                        }
                        return true;
                    }
                case FromGatewayCommand.GetInfo:
                    {
                        return true;
                    }
                case FromGatewayCommand.GetLicense:
                    {
                        return true;
                    }
                case FromGatewayCommand.ExchangeInfo:
                    {
                        if (data.DataCase != StreamFromGateway.DataOneofCase.ExchangeInfoPack)
                        {
                            errMsg = "ExchangeInfo data is not found";
                            return false;
                        }
                        return true;
                    }
                case FromGatewayCommand.GM0_Request:
                    {
                        return true;
                    }
                case FromGatewayCommand.Exec_Request:
                    {
                        if (data.DataCase != StreamFromGateway.DataOneofCase.ExecPack)
                        {
                            errMsg = "Exec_Request data is not found";
                            return false;
                        }
                        return true;
                    }
                default:
                    {
                        errMsg = "Command is not valid";
                        return false;
                    }
            }
        }

        /// <summary>
        /// Unlike the inbound check, every known outbound command requires its own payload case,
        /// and every mismatch reports the same message.
        /// </summary>
        public static bool IsValid(this StreamToGateway data, out string errMsg)
        {
            errMsg = null;

            switch (GRpcMessageHelper.StrToEnum<ToGatewayCommand>(data.Command))
            {
                case ToGatewayCommand.CheckConnection_R:
                    {
                        if (data.DataCase != StreamToGateway.DataOneofCase.Connection)
                        {
                            errMsg = "DataCase error";
                            return false;
                        }
                        return true;
                    }
                case ToGatewayCommand.ExchangeInfo_R:
                    {
                        if (data.DataCase != StreamToGateway.DataOneofCase.ExchangeInfoRPack)
                        {
                            errMsg = "DataCase error";
                            return false;
                        }
                        return true;
                    }
                case ToGatewayCommand.GetLicenese_R:
                    {
                        if (data.DataCase != StreamToGateway.DataOneofCase.LicenseInfo)
                        {
                            errMsg = "DataCase error";
                            return false;
                        }
                        return true;
                    }
                case ToGatewayCommand.GM0_Response:
                    {
                        if (data.DataCase != StreamToGateway.DataOneofCase.Gm0Pack)
                        {
                            errMsg = "DataCase error";
                            return false;
                        }
                        return true;
                    }
                case ToGatewayCommand.Exec_Response:
                    {
                        if (data.DataCase != StreamToGateway.DataOneofCase.ExecPack)
                        {
                            errMsg = "DataCase error";
                            return false;
                        }
                        return true;
                    }
                default:
                    {
                        errMsg = "default case";
                        return false;
                    }
            }
        }

        /// <summary>
        /// A new GUID in its standard 36-character hyphenated form.
        /// </summary>
        public static string GetMessageId()
        {
            return Guid.NewGuid().ToString();
        }

        #region params converter

        /// <summary>
        /// Returns the member for a defined value, and default(T) (the zero value) for anything
        /// else. T must be an enum whose underlying type is int, or Enum.IsDefined throws.
        /// </summary>
        public static T IntToEnum<T>(int iCmd)
        {
            if (Enum.IsDefined(typeof(T), iCmd))
            {
                return (T)Enum.ToObject(typeof(T), iCmd);
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Converts through IConvertible; a value outside the int range throws OverflowException.
        /// </summary>
        public static int EnumToInt<T>(T en) where T : struct, IComparable, IConvertible, IFormattable => (int)Convert.ChangeType(en, typeof(int));

        /// <summary>
        /// Enum.TryParse is case-sensitive here and also accepts numeric text, so "2" parses even
        /// if no member has the value 2. Null or unknown names return the zero value.
        /// </summary>
        public static T StrToEnum<T>(this string str) where T : struct, IComparable, IConvertible, IFormattable
        {
            if (Enum.TryParse(str, out T result))
            {
                return result;
            }

            return default;
        }

        /// <summary>
        /// Yields the member name, for example Exec_Request. A value with no member comes out as
        /// its number.
        /// </summary>
        public static string EnumToStr<T>(this T en) where T : struct, IComparable, IConvertible, IFormattable => (string)Convert.ChangeType(en, typeof(string));

        #endregion

        /// <summary>
        /// One-line summary such as "&lt;timetag&gt;, GM0_Request, G: &lt;gateway id&gt;, L:
        /// &lt;local id&gt;".
        /// </summary>
        public static string ToString(StreamFromGateway data)
        {
            return $"{data.CurrTimetag}, {data.Command}, G: {data.GMsgId}, L: {data.LMsgId}";
        }

        public static string ToString(StreamToGateway data)
        {
            return $"{data.CurrTimetag}, {data.Command}, G: {data.GMsgId}, L: {data.LMsgId}";
        }
    }
}
