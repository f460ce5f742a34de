/*
 * Converts between cloud IoT message models and gateway gRPC stream messages. C2LMsgConverter
 * turns one cloud request into a lazily built sequence of StreamFromGateway messages. Each message
 * is paired, in a C2LConvertedSfgPack, with the local IP of the gateway it targets.
 * L2CMsgConverter works in the other direction: it turns gateway result entries into plain
 * deserialized objects. It also checks that incoming request or response JSON matches the model
 * its message number calls for, and records a reason when it does not.
 */
namespace Mivatix.Utility.Model.Gateway.Message
{
    using Mivatix.Utility.Model.Azure.IoTMessages;
    using Mivatix.Utility.Model.gRPC.Utilities;
    using Mivatix.Utility.Model.Utility;
    using System.Collections.Generic;
    using System.Linq;

    using __IoTMsgRequest_T0_GM0 = Azure.IoTMessages.IoTMsgRequest_T0_GM0;
    using __IoTMsgRequest_T1_GC1 = Azure.IoTMessages.IoTMsgRequest_T1_GC1;
    using __IoTMsgRequest_T2_GW99 = Azure.IoTMessages.IoTMsgRequest_T2_GW99;
    using __IoTMsgRequest_T3_GB08 = Azure.IoTMessages.IoTMsgRequest_T3_GB08;
    using __IoTMsgResponse_T0_GM0 = Azure.IoTMessages.IoTMsgResponse_T0_GM0;
    using __IoTMsgResponse_T1_GM1 = Azure.IoTMessages.IoTMsgResponse_T1_GM1;

    using __C2LConvertedSfgPack = C2LConvertedSfgPack;

    /// <summary>
    /// Pairs a gateway's local IP with the message built for it, so the caller knows which gateway
    /// each message is meant for.
    /// </summary>
    public class C2LConvertedSfgPack
    {
        public string LocalIP { get; set; }
        public GRPC.StreamFromGateway Sfg { get; set; }

        public C2LConvertedSfgPack(string localIP, GRPC.StreamFromGateway sfg)
        {
            LocalIP = localIP;
            Sfg = sfg;
        }
    }
    public static class C2LMsgConverter
    {
        public static string NullToStringEmpty(string val)
        {
            return val == null ? string.Empty : val;
        }

        /// <summary>
        /// Yields one GM0 request per local IP, all sharing msgID and each carrying an empty GM0
        /// pack. Because of yield, nothing is built until enumeration, and timetags are taken at
        /// that moment. Enumerating twice builds new messages, and an empty list yields nothing.
        /// </summary>
        public static IEnumerable<__C2LConvertedSfgPack> IoTMsgToGM0Sfg(string msgID, List<string> localIPs)
        {
            foreach (var localIP in localIPs)
            {
                var sfg = new GRPC.StreamFromGateway()
                {
                    CurrTimetag = DateTimeHelper.GetStrUtcNow(),
                    GMsgId = msgID,
                    Command = GRpcMessageHelper.EnumToStr(FromGatewayCommand.GM0_Request),
                    Gm0Pack = new GRPC.SfgGM0_Pack(),
                };
                yield return new __C2LConvertedSfgPack(localIP, sfg);
            }
        }

        /// <summary>
        /// Yields one Exec_Request per gateway entry of a GC1 control request, serializing that
        /// entry's exec into ExecJson.
        /// </summary>
        public static IEnumerable<__C2LConvertedSfgPack> IoTMsgToSfg(string msgID, __IoTMsgRequest_T1_GC1 msg, System.Func<string, string, bool> isDeviceUseGateway)
        {
            foreach (var sfgData in msg.gateway)
            {
                var localIP = sfgData.local_ip;
                var dips = sfgData.device_ip;

                var sfgexec_pack = new GRPC.SfgExec_Pack()
                {
                    ExecJson = JsonHelper.CusSerialize(sfgData.exec),
                };
                foreach (string dip in dips.Where(dip => isDeviceUseGateway(localIP, dip)))
                {
                    sfgexec_pack.DeviceIp.Add(dip);
                }

                var sfg = new GRPC.StreamFromGateway()
                {
                    CurrTimetag = DateTimeHelper.GetStrUtcNow(),
                    GMsgId = msgID,
                    Command = GRpcMessageHelper.EnumToStr(FromGatewayCommand.Exec_Request),
                    ExecPack = sfgexec_pack
                };

                yield return new __C2LConvertedSfgPack(localIP, sfg);
            }
        }

        /// <summary>
        /// Same conversion as the GC1 overload, applied to the gateway entries of a GB08 broadcast
        /// request.
        /// </summary>
        public static IEnumerable<__C2LConvertedSfgPack> IoTMsgToSfg(string msgID, __IoTMsgRequest_T3_GB08 msg, System.Func<string, string, bool> isDeviceUseGateway)
        {
            foreach (var sfgData in msg.gateway)
            {
                var localIP = sfgData.local_ip;
                var dips = sfgData.device_ip;

                var sfgexec_pack = new GRPC.SfgExec_Pack()
                {
                    ExecJson = JsonHelper.CusSerialize(sfgData.exec),
                };
                foreach (string dip in dips.Where(dip => isDeviceUseGateway(localIP, dip)))
                {
                    sfgexec_pack.DeviceIp.Add(dip);
                }

                var sfg = new GRPC.StreamFromGateway()
                {
                    CurrTimetag = DateTimeHelper.GetStrUtcNow(),
                    GMsgId = msgID,
                    Command = GRpcMessageHelper.EnumToStr(FromGatewayCommand.Exec_Request),
                    ExecPack = sfgexec_pack
                };

                yield return new __C2LConvertedSfgPack(localIP, sfg);
            }
        }
    }

    public static class L2CMsgConverter
    {
        /// <summary>
        /// Returns null when isValid is false; otherwise returns val unchanged, even when val is
        /// null.
        /// </summary>
        public static string GRpcOptionalCheck(string val, bool isValid)
        {
            if (isValid == false)
            {
                return null;
            }

            return val;
        }

        /// <summary>
        /// Filters results by device IP and deserializes each JsonRslt into an untyped object,
        /// keeping input order. For example, three results whose second IP fails the predicate give
        /// a two-item list. ToList builds the list at once.
        /// </summary>
        public static List<object> Create(IEnumerable<GRPC.StgRsltInfo> rslt,
            System.Func<string, bool> isDeviceIPValid)
        {
            return rslt
                .Where(r => isDeviceIPValid(r.DeviceIp))
                .Select(r => JsonHelper.CusDeserialize<object>(r.JsonRslt))
                .ToList();
        }

        /// <summary>
        /// Deserializes only after CheckJsonDeep accepts the JSON. On rejection, obj is null and
        /// false is returned.
        /// </summary>
        private static bool TryCheckJson<T>(string _json, out T obj) where T : class
        {
            var isTypeValid = JsonHelper.CheckJsonDeep<T>(_json);
            if (isTypeValid == false)
            {
                obj = default;
                return isTypeValid;
            }

            obj = JsonHelper.CusDeserialize<T>(_json);
            return true;
        }

        /// <summary>
        /// Validates a cloud request. The message number, read through the general model, selects
        /// the request type, and the JSON must pass the deep check for that type's model. GM0, GC1
        /// and GB08 must also carry the exact message_type monitor, control or broadcast; GW99 has
        /// only the deep check. Returns true with an empty errMsg, or false after adding one
        /// message at the first failing check.
        /// </summary>
        public static bool CheckRequest(string json, out List<string> errMsg)
        {
            errMsg = new List<string>();
            var messageNo = JsonHelper.CusDeserialize<IoTMsgRequestGeneral>(json).message_no;
            var msgType = IoTMsgNoTypeHelper.ToReq(messageNo);

            switch (msgType)
            {
                case IoTMsgNo_ReqType.T0_GM0:
                    if (TryCheckJson<__IoTMsgRequest_T0_GM0>(json, out __IoTMsgRequest_T0_GM0 gm0Request) == false)
                    {
                        errMsg.Add("check IoTMsgRequestGM_T0 err");
                        return false;
                    }

                    {
                        if (gm0Request.message_type != "monitor")
                        {
                            errMsg.Add("check gm0 message_type err");
                            return false;
                        }
                    }
                    break;
                case IoTMsgNo_ReqType.T1_GC1:
                    if (TryCheckJson<__IoTMsgRequest_T1_GC1>(json, out __IoTMsgRequest_T1_GC1 gc1Request) == false)
                    {
                        errMsg.Add("check IoTMsgRequestGC_T1 err");
                        return false;
                    }
                    {
                        if (gc1Request.message_type != "control")
                        {
                            errMsg.Add("check gc1 message_type err");
                            return false;
                        }
                    }
                    break;
                case IoTMsgNo_ReqType.T2_GW99:
                    if (TryCheckJson<__IoTMsgRequest_T2_GW99>(json, out __IoTMsgRequest_T2_GW99 gw99Request) == false)
                    {
                        errMsg.Add("check IoTMsgRequestGC_T3 err");
                        return false;
                    }
                    break;
                case IoTMsgNo_ReqType.T3_GB08:
                    if (TryCheckJson<__IoTMsgRequest_T3_GB08>(json, out __IoTMsgRequest_T3_GB08 gb08Request) == false)
                    {
                        errMsg.Add("check IoTMsgRequestGB_T2 err");
                        return false;
                    }

                    {
                        if (gb08Request.message_type != "broadcast")
                        {
                            errMsg.Add("check gb8 message_type err");
                            return false;
                        }
                    }
                    break;
                // A message number that ToReq maps to none of the listed types fails here.
                default:
                    errMsg.Add("check default err");
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Validates a cloud response by matching message_no as an exact, case-sensitive string
        /// rather than through a type mapping. GM0 uses the T0 model. GM1, GM6, GM22 and GM27 share
        /// the T1 model. Both require message_type monitor.
        /// </summary>
        public static bool CheckResponse(string json, out List<string> errMsg)
        {
            errMsg = new List<string>();
            var messageNo = JsonHelper.CusDeserialize<IoTMsgResponseGeneral>(json).message_no;

            switch (messageNo)
            {
                case "GM0":
                    {
                        if (TryCheckJson<__IoTMsgResponse_T0_GM0>(json, out var data) == false)
                        {
                            errMsg.Add("check IoTMsgResponseGM_T0 err");
                            return false;
                        }

                        {
                            if (data.message_type != "monitor")
                            {
                                errMsg.Add("check gm0 message_type err");
                                return false;
                            }
                        }
                    }
                    break;
                // These four numbers are all checked against the one T1 response model.
                case "GM1":
                case "GM6":
                case "GM22":
                case "GM27":
                    {
                        if (TryCheckJson<__IoTMsgResponse_T1_GM1>(json, out var data) == false)
                        {
                            errMsg.Add("check IoTMsgResponseGM_T1 err");
                            return false;
                        }

                        {
                            if (data.message_type != "monitor")
                            {
                                errMsg.Add("check gm1 message_type err");
                                return false;
                            }
                        }
                    }
                    break;
                default:
                    // An unknown response number returns false with a message.
                    errMsg.Add("check default err");
                    return false;
            }

            return true;
        }
    }
}
