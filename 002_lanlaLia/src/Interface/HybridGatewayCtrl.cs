/*
 * Keeps one bidirectional gRPC stream open to a gateway and answers each gateway request with
 * device data taken from the main view model. Connect opens the channel and runs a
 * challenge-response handshake on it. After that it starts ProcessRead in the background, which
 * reads each gateway message, sends it through ParseMessage to one of the Create…Response
 * builders, and writes exactly one reply back. Connect and the read loop share _gRpcCall, and
 * Close tears it down. Events let the host receive device enable flags, disconnect notices and
 * command results. A static timestamp, shared by every instance, limits how often the token can be
 * renewed.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using Newtonsoft.Json;
using Mivatix.GRPC;
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.Model.gRPC.Utilities;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using static Mivatix.GRPC.gRpcGatewayService;
using static lanlaLia.Interface.CommandFromEnumerator;
using static lanlaLia.Interface.StateEnum;
using FromGatewayCommand = Mivatix.Utility.Model.gRPC.Utilities.FromGatewayCommand;
using ToGatewayCommand = Mivatix.Utility.Model.gRPC.Utilities.ToGatewayCommand;
using static lanlaLia.Tool.AccountManager;

namespace lanlaLia.Interface
{
	public class HybridGatewayCtrl
	{
		public delegate void DeviceEnabledUpdatedDelegate(Dictionary<string, bool> deviceEnabledDic);
		public delegate void GatewayDisconnectedDelegate();
		/// <summary>
		/// The handler returns per-device results. With several subscribers, a multicast invocation
		/// yields only the last handler's list.
		/// </summary>
		public delegate List<GatewayExecuteCmdResultModel> DeviceCommandExecutedDelegate(GatewayExecuteCmdModel cmdModel);

		private gRpcGatewayServiceClient _gRpcClient;
		private AsyncDuplexStreamingCall<StreamToGateway, StreamFromGateway> _gRpcCall;

		/// <summary>
		/// This field is static, so every gateway connection shares one renewal cooldown. Because
		/// it starts at MinValue, the first renewal is never throttled.
		/// </summary>
		private static DateTime _lastOmscRenewTime = DateTime.MinValue;

		public string IpAddress { get; private set; }
		public int Port { get; private set; }
		/// <summary>
		/// Connect sets this, and so do the read loop's task and Close.
		/// </summary>
		public bool IsConnected { get; set; }

		public event DeviceEnabledUpdatedDelegate DeviceEnabledUpdated;
		public event GatewayDisconnectedDelegate GatewayDisconnected;
		public event DeviceCommandExecutedDelegate DeviceCommandExecuted;

		public HybridGatewayCtrl()
		{

		}

		/// <summary>
		/// The channel and client are built synchronously before the task starts, and the port is
		/// fixed. The timeout is in milliseconds and applies to each of the three handshake waits
		/// separately. With the default 3000, a slow gateway can hold the task for about 9000 ms
		/// before it returns Timeout.
		/// </summary>
		public Task<HybridGatewayConnectEnum> Connect(string ip, string pw, int timeout = 3000)
		{
			IpAddress = ip;
			Port = 16888;
			string connID = Guid.NewGuid().ToString();
			// The same connID goes into the interceptor and into the hashed auth key, so the
			// gateway can match the header against the key.
			var interceptor = new AuthorizationHeaderInterceptor(connID);
			var grpcChannel = new Channel(ip, Port, ChannelCredentials.Insecure);
			var callInvoker = grpcChannel.Intercept(interceptor);
			_gRpcClient = new gRpcGatewayServiceClient(callInvoker);
			// This is cleared before the handshake, so callers see false until the task returns
			// Success.
			IsConnected = false;
			var rslts = Task.Run(() =>
			{
				LogWriteLine(nameof(Connect), "Start connect gateway");

				try
				{
					// The call is stored in the field before the handshake so that ProcessRead and
					// Close work on this same stream.
					AsyncDuplexStreamingCall<StreamToGateway, StreamFromGateway> channlResult = _gRpcClient.BiDirStreaming();
					_gRpcCall = channlResult;
					// Wait only stops waiting after the timeout; it returns false instead of
					// throwing. A faulted read throws an AggregateException, which the catch below
					// turns into Unknown.
					if (!channlResult.ResponseStream.MoveNext().Wait(timeout))
					{
						LogWriteLine(nameof(Connect), "Get connect response timeout.");
						return HybridGatewayConnectEnum.Timeout;
					}
					StreamFromGateway rawMsg = channlResult.ResponseStream.Current;

					// The gateway must open with CheckConnection carrying the Connection data
					// case. Any other first message falls through to Unknown.
					if (rawMsg.Command == FromGatewayCommand.CheckConnection.ToString() && rawMsg.DataCase == StreamFromGateway.DataOneofCase.Connection)
					{
						var rand = rawMsg.Connection.Key;
						if (rand == null || rand == "")
						{
							LogWriteLine(nameof(Connect), "Random num empty.");
							return HybridGatewayConnectEnum.Unknown;
						}
						// The reply echoes the gateway's message id so the gateway can pair it
						// with its challenge.
						var msgToGatewayResp = CreateAuthResponseData(connID, rawMsg.GMsgId, rand);
						//Auth
						if (!channlResult.RequestStream.WriteAsync(msgToGatewayResp).Wait(timeout))
						{
							LogWriteLine(nameof(Connect), "Send auth code timeout.");
							return HybridGatewayConnectEnum.Timeout;
						}
						if (!channlResult.ResponseStream.MoveNext().Wait(timeout))
						{
							LogWriteLine(nameof(Connect), "Wait auth response timeout.");
							return HybridGatewayConnectEnum.Timeout;
						}
						rawMsg = channlResult.ResponseStream.Current;
						// Any second message other than ConnectionSuccess is reported as
						// PasswordError, whatever the gateway actually sent.
						if (rawMsg.Command != FromGatewayCommand.ConnectionSuccess.ToString())
						{
							LogWriteLine(nameof(Connect), $"Auth error:{rawMsg.Command},{rawMsg.ConnectionErrorPack}");
							return HybridGatewayConnectEnum.PasswordError;
						}
						// The read loop starts only after authentication succeeds. When it ends,
						// it clears IsConnected, so the flag follows the stream's life.
						Task.Run(() =>
						{
							ProcessRead();
							IsConnected = false;
						});
						LogWriteLine(nameof(Connect), "Connect Success");
						IsConnected = true;
						return HybridGatewayConnectEnum.Success;
					}
					// This point is reached when the first message has the wrong command or data
					// case.
					LogWriteLine(nameof(Connect), $"Connect command error:{rawMsg.Command},{rawMsg.DataCase.ToString()},{rawMsg?.ConnectionErrorPack}");
					return HybridGatewayConnectEnum.Unknown;
				}
				catch (Exception ex)
				{
					LogWriteLine(nameof(Connect), "Connect fail:" + ex.Message);
					return HybridGatewayConnectEnum.Unknown;
				}
			});
			return rslts;
		}

		/// <summary>
		/// Disposing the call ends the stream, which makes ProcessRead's read fail or finish.
		/// ProcessRead also calls this, and the null-conditional lets a second call pass without
		/// error.
		/// </summary>
		public void Close()
		{
			_gRpcCall?.Dispose();
			_gRpcClient = null;
			IsConnected = false;
		}

		/// <summary>
		/// Every outgoing message carries the current UTC time, formatted by DateTime.ToString
		/// under the current culture. It also gets a fresh local id and the gateway's id, so each
		/// reply names the request it answers.
		/// </summary>
		private StreamToGateway CreateBaseResponseData(string gatewayMsgID)
		{
			var data = new StreamToGateway();
			data.CurrTimetag = DateTime.UtcNow.ToString();
			data.LMsgId = Guid.NewGuid().ToString();
			data.GMsgId = gatewayMsgID;
			return data;
		}
		private StreamToGateway CreateAuthResponseData(string connID, string gatewayMsgID, string randomNum)
		{
			//基礎資料
			var data = CreateBaseResponseData(gatewayMsgID);
			data.Command = ToGatewayCommand.CheckConnection_R.ToString();
			// The key is the MD5 of "random*connID". For example, random "123" and connID "abc"
			// hash the text "123*abc". BitConverter renders the 16 bytes as uppercase hex pairs
			// joined by hyphens, 47 characters in all.
			var tempContent = randomNum + "*" + connID;
			string tempMd5 = ToMD5(tempContent);
			data.Connection = new StgCheckConnection
			{
				Key = tempMd5
			};
			return data;
		}

		/// <summary>
		/// The reply bundles the device identity list and the per-device status JSON. Each helper
		/// takes its own ToList snapshot of ProjectorList.
		/// </summary>
		private StreamToGateway CreateExchangeInfoResponseData(StreamFromGateway stream)
		{
			//回傳
			var deviceList = GlobalControl.MainViewModel.ProjectorList.ToList();
			var packData = new StgExchange_Pack();
			packData.ExchangeInfo.Add(GetCurrentDeviceExchangeInfo());
			packData.JsonRslts.AddRange(GetCurrentDeivceStatus());
			var data = CreateBaseResponseData(stream.GMsgId);
			data.Command = ToGatewayCommand.ExchangeInfo_R.ToString();
			data.ExchangeInfoRPack = packData;

			return data;
		}

		/// <summary>
		/// The GM0 reply carries only the status JSON of every current device.
		/// </summary>
		private StreamToGateway CreateGM0ResponseData(StreamFromGateway request)
		{
			//基礎資料

			var data = CreateBaseResponseData(request.GMsgId);
			data.Command = ToGatewayCommand.GM0_Response.ToString();
			data.Gm0Pack = new StgGM0_Pack();
			data.Gm0Pack.JsonRslts.AddRange(GetCurrentDeivceStatus());

			return data;
		}

		/// <summary>
		/// ExecJson is read as a JSON object of string to string, and only its first key is used as
		/// the command name. The device IPs are copied unchanged into the model.
		/// </summary>
		private StreamToGateway CreateExecResponseData(StreamFromGateway request)
		{
			GatewayExecuteCmdModel cmdModel = new GatewayExecuteCmdModel();
			cmdModel.DeviceList = new List<string>(request.ExecPack.DeviceIp);

			var executeCmd = JsonConvert.DeserializeObject<Dictionary<string, string>>(request.ExecPack.ExecJson);
			// DeserializeObject gives null for the JSON literal null. In that case the reply
			// carries IsSuccess false and no results, and no handler is called.
			if (executeCmd == null)
			{
				var dataAbnormal = CreateBaseResponseData(request.GMsgId);
				dataAbnormal.Command = ToGatewayCommand.Exec_Response.ToString();
				dataAbnormal.ExecPack = new StgExec_Pack();
				dataAbnormal.ExecPack.IsSuccess = false;
				return dataAbnormal;
			}
			var cmdName = executeCmd.Keys.First();
			var cmdSetting = executeCmd[cmdName];
			cmdModel.CommandParameter = cmdSetting;

			// For the on/off commands, only "0" selects the off or unmute form; any other text
			// selects the on form. For example, Power "0" gives PowerOFF and Power "1" gives
			// PowerON. An unmatched name leaves CommandType at its default, and the model still
			// goes to the handler.
			if (cmdName == HybridGatewayExecCmdEnum.Power.GetString())
			{
				cmdModel.CommandType = cmdSetting == "0" ? CommandEnum.PowerOFF : CommandEnum.PowerON;
			}
			else if (cmdName == HybridGatewayExecCmdEnum.AVMute.GetString())
			{
				cmdModel.CommandType = cmdSetting == "0" ? CommandEnum.UnBlankscreen : CommandEnum.BlankScreen;
			}
			else if (cmdName == HybridGatewayExecCmdEnum.Mute.GetString())
			{
				cmdModel.CommandType = cmdSetting == "0" ? CommandEnum.UnMuteOnOff : CommandEnum.MuteONOFF;
			}
			else if (cmdName == HybridGatewayExecCmdEnum.VideoMute.GetString())
			{
				// VideoMute maps to the same blank-screen commands as AVMute.
				cmdModel.CommandType = cmdSetting == "0" ? CommandEnum.UnBlankscreen : CommandEnum.BlankScreen;
			}
			else if (cmdName == HybridGatewayExecCmdEnum.InputSource.GetString())
			{
				cmdModel.CommandType = CommandEnum.InputSource;
			}
			else if (cmdName == HybridGatewayExecCmdEnum.CustomSend.GetString())
			{
				cmdModel.CommandType = CommandEnum.CustomSend;
			}
			else if (cmdName == HybridGatewayExecCmdEnum.Broadcast.GetString())
			{
				// An empty parameter clears the broadcast message; any other text is broadcast.
				string somethingStr = cmdModel.CommandParameter;
				cmdModel.CommandType = somethingStr == "" ? CommandEnum.ClearBroadcastMsg : CommandEnum.BroadcastMsg;
			}
			else if (cmdName == HybridGatewayExecCmdEnum.DeleteDevice.GetString())
			{
				cmdModel.CommandType = CommandEnum.DeleteDevice;
			}
			else if (cmdName == HybridGatewayExecCmdEnum.WOL.GetString())
			{
				cmdModel.CommandType = CommandEnum.WOL;
			}

			LogWriteLine("CreateGC1ResponseData", "RaiseDeviceCommandExecuted");
			// With no subscriber the list is empty, so the reply carries no results.
			var cmdRslts = RaiseDeviceCommandExecuted(cmdModel);
			var jsonRslts = new List<StgRsltInfo>();
			foreach (var cmdRslt in cmdRslts)
			{
				// Each result is stamped with the raw parameter before it is serialized, so the
				// gateway sees what was sent to each device.
				cmdRslt.Send = cmdSetting;
				var tempJsonRslt = new StgRsltInfo
				{
					DeviceIp = cmdRslt.DeviceIP,
					JsonRslt = JsonConvert.SerializeObject(cmdRslt)
				};
				jsonRslts.Add(tempJsonRslt);
			}

			//回傳
			var data = CreateBaseResponseData(request.GMsgId);
			data.Command = ToGatewayCommand.Exec_Response.ToString();
			data.ExecPack = new StgExec_Pack();
			data.ExecPack.JsonRslts.AddRange(jsonRslts);
			return data;
		}

		/// <summary>
		/// Without a license pack, the reply holds only the command and the base ids.
		/// </summary>
		private StreamToGateway CreateLicenseInfoResponse(StreamFromGateway request)
		{
			if (request.LicensePack == null)
			{
				var dataNull = CreateBaseResponseData(request.GMsgId);
				dataNull.Command = ToGatewayCommand.GetLicenese_R.ToString();
				return dataNull;
			}
			// Renewal runs synchronously before the reply is built, so the reply carries the token
			// as it stands after any renewal.
			TryRenewRejectedOmscToken(request.LicensePack.RejectedToken);

			var data = CreateBaseResponseData(request.GMsgId);
			data.Command = ToGatewayCommand.GetLicenese_R.ToString();
			data.LicenseInfo = new StgLicenseInfo();
			data.LicenseInfo.JsonRaw = JsonConvert.SerializeObject(OAMControl.CurrentLicenseInformation);
			data.LicenseInfo.OmscToken = GlobalControl.OmscCtrl.OmscToken;
			return data;
		}

		/// <summary>
		/// Renewal happens only when the gateway reports exactly the current token as rejected and
		/// at least 60 seconds have passed since the last attempt. For example, a report 30 seconds
		/// after an attempt is skipped, while one 61 seconds after proceeds.
		/// </summary>
		private void TryRenewRejectedOmscToken(string rejectedToken)
		{
			if (string.IsNullOrEmpty(rejectedToken)) return;
			if (rejectedToken != GlobalControl.OmscCtrl.OmscToken) return;
			if ((DateTime.UtcNow - _lastOmscRenewTime).TotalSeconds < 60)
			{
				LogWriteLine(nameof(TryRenewRejectedOmscToken), "In cooldown, skip.");
				return;
			}
			RenewOmscToken(rejectedToken);
		}

		/// <summary>
		/// The current OAM token is exchanged for a code, and that code is used to log in to OMSC
		/// again. Success is judged only by whether the token changed.
		/// </summary>
		private void RenewOmscToken(string rejectedToken)
		{
			try
			{
				LogWriteLine(nameof(RenewOmscToken), "Token rejected by OMSC, re-login start.");
				var codeInfo = OAMControl.ExchangeToken2Code(OAMControl.OAMToken);
				var model = codeInfo?.ResponseData as OAM.CodeInfo;
				if (model == null || string.IsNullOrEmpty(model.data?.code))
				{
					LogWriteLine(nameof(RenewOmscToken), "Exchange OAM code fail, keep the old token. Http:" + (codeInfo?.HttpResponseMsg?.StatusCode.ToString() ?? "none"));
					return;
				}
				GlobalControl.OmscCtrl.LoginByOAMCode(model.data.code);
				bool changed = GlobalControl.OmscCtrl.OmscToken != rejectedToken;
				LogWriteLine(nameof(RenewOmscToken), changed ? "OK, new token received." : "OMSC login fail, token unchanged.");
			}
			finally
			{
				// The finally block stamps the time even when the exchange fails or throws, so
				// failed attempts also start the cooldown. Any exception still propagates to the
				// caller.
				_lastOmscRenewTime = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Each device yields one entry, with null IP, name and serial replaced by empty strings.
		/// </summary>
		private List<StgExchange_Info> GetCurrentDeviceExchangeInfo()
		{
			var deviceList = GlobalControl.MainViewModel.ProjectorList.ToList();
			var exchangeList = new List<StgExchange_Info>();
			foreach (var dev in deviceList)
			{
				var tempInfo = new StgExchange_Info();
				tempInfo.DeviceIp = dev.IpAddress ?? "";
				tempInfo.DeviceName = dev.Name ?? "";
				tempInfo.DeviceSn = dev.SerialNumber ?? "";
				tempInfo.GrpcDeviceStatus = ConvertDeviceStatus(dev);
				exchangeList.Add(tempInfo);
			}
			return exchangeList;
		}

		private List<StgRsltInfo> GetCurrentDeivceStatus()
		{
			var deviceList = GlobalControl.MainViewModel.ProjectorList.ToList();
			var statusList = new List<StgRsltInfo>();
			foreach (var dev in deviceList)
			{
				var tempInfo = new StgRsltInfo();
				tempInfo.DeviceIp = dev.IpAddress ?? "";
				tempInfo.JsonRslt = GetDeviceStatusJsonString(dev);
				statusList.Add(tempInfo);
			}
			return statusList;
		}

		/// <summary>
		/// Every flag is serialized as the string "1" or "0".
		/// </summary>
		private string GetDeviceStatusJsonString(DeviceVM d)
		{
			var result = "";
			DeviceStatusModel model = new DeviceStatusModel();
			model.IpAddress = d.IpAddress;
			model.DeviceName = d.Name ?? "";
			model.DeviceMac = d.MacAddressText ?? "";
			// A device counts as connected in any state other than Disconnected. Power is "1" only
			// when the state is exactly PowerON, so warmup and cooling report "0".
			model.DeviceConnected = (d.Status == (int)WorkingStates.Disconnected) ? "0" : "1";
			model.PowerOnOff = (d.Status == (int)WorkingStates.PowerON) ? "1" : "0";
			// AVmuteOn sets Mute, VideoMute and AVMute. AmuteOn sets only Mute, and VmuteOn sets
			// only VideoMute.
			model.Mute = d.MuteState == MuteStates.AVmuteOn || d.MuteState == MuteStates.AmuteOn ? "1" : "0";
			model.VideoMute = d.MuteState == MuteStates.AVmuteOn || d.MuteState == MuteStates.VmuteOn ? "1" : "0";
			model.AVMute = d.MuteState == MuteStates.AVmuteOn ? "1" : "0";
			model.CurSource = ConvertInputSourceName(d);
			model.LifeTimeUsageTime = d.Lamp1RuntimeValue.ToString();
			model.OSDSettingLockStatus = (d.IsOSDLocked ?? false) ? "1" : "0";
			model.SystemtempSignal = ConvertStatusLevel(d.TemperatureState);
			model.FanSignal = ConvertStatusLevel(d.FanState);
			model.SoftwareVersion = d.SystemVersion ?? "";
			// This flag is "1" only when neither PJLink nor CGI is in use. JSON-RPC is "1" only
			// when the nullable polling status is true.
			model.IsMivatix = (d.IsUsePJLink || d.IsUseCgi) ? "0" : "1";
			model.IsPJLink = (d.IsUsePJLink) ? "1" : "0";
			model.IsJsonRPC = (d.JsonRpcPortPollingStatus != null) ? (bool)(d.JsonRpcPortPollingStatus) ? "1" : "0" : "0";
			model.RegulatoryName = d.RegulatoryModelName ?? "";
			model.SerialNumber = d.SerialNumber ?? "";
			// For non-projector types, the fan signal is forced to Gray, overriding the converted
			// fan state. A device matching no type is reported as "Empty".
			if (d.IsProjector)
			{
				model.DeviceType = "Projector";
			}
			else if (d.IsIFP)
			{
				model.DeviceType = "IFP";
				model.FanSignal = "Gray";
			}
			else if (d.IsFP)
			{
				model.DeviceType = "FP";
				model.FanSignal = "Gray";
			}
			else if (d.IsAIOLED)
			{
				model.DeviceType = "AIO";
				model.FanSignal = "Gray";
			}
			else
				model.DeviceType = "Empty";

			result = JsonConvert.SerializeObject(model);
			return result;
		}

		/// <summary>
		/// Any state without a case here, Failure included, is reported as None.
		/// </summary>
		private string ConvertDeviceStatus(DeviceVM device)
		{
			var result = GatewayDeviceStatusType.None.ToString();
			switch (device.WorkingStatus)
			{
				case WorkingStates.PowerOFF:
					result = GatewayDeviceStatusType.PowerOFF.ToString();
					break;

				case WorkingStates.PowerON:
					result = GatewayDeviceStatusType.PowerON.ToString();
					break;

				case WorkingStates.PowerCooling:
					result = GatewayDeviceStatusType.PowerCooling.ToString();
					break;

				case WorkingStates.PowerWarmup:
					result = GatewayDeviceStatusType.PowerWarmup.ToString();
					break;

				case WorkingStates.Disconnected:
					result = GatewayDeviceStatusType.Disconnected.ToString();
					break;

				case WorkingStates.OSDCloneExporting:
					result = GatewayDeviceStatusType.OSDCloneExporting.ToString();
					break;

				case WorkingStates.OSDCloneImporting:
					result = GatewayDeviceStatusType.OSDCloneImporting.ToString();
					break;
			}
			return result;
		}

		/// <summary>
		/// The text "N/A" gives an empty source. Every other value is looked up through
		/// FindReadNumber.
		/// </summary>
		private string ConvertInputSourceName(DeviceVM device)
		{
			var result = "";
			if (device.InputSource == "N/A")
			{
				return result;
			}
			result = InputSourceEnumerator.FindReadNumber(device.InputSource);
			return result;
		}

		/// <summary>
		/// Failure and any unlisted state both give an empty string.
		/// </summary>
		public string ConvertStatusLevel(ErrorStates errState)
		{
			var result = "";
			switch (errState)
			{
				case ErrorStates.NoError:
					result = "Green";
					break;

				case ErrorStates.Warning:
					result = "Orange";
					break;

				case ErrorStates.Error:
					result = "Red";
					break;

				case ErrorStates.Unavailable:
					result = "Gray";
					break;

				case ErrorStates.Failure:
					break;
			}
			return result;
		}

		/// <summary>
		/// This loop runs on a background task and answers each message with exactly one write,
		/// waiting 3000 ms. A write timeout is only logged, and the loop keeps reading.
		/// </summary>
		private void ProcessRead()
		{
			try
			{
				while (_gRpcCall.ResponseStream.MoveNext().Result)
				{
					var request = _gRpcCall.ResponseStream.Current;
					LogWriteLine(nameof(ProcessRead), "Read from gateway:" + request.Command);
					var response = ParseMessage(request);
					if (_gRpcCall.RequestStream.WriteAsync(response).Wait(3000))
					{
						LogWriteLine(nameof(ProcessRead), "Send to gateway:" + response.Command);
					}
					else
					{
						LogWriteLine(nameof(ProcessRead), "Send to gateway timeout");
					}
				}
				// A clean end of stream and an exception both raise GatewayDisconnected, and both
				// then close the call.
				RaiseGatewayDisconnected();
			}
			catch (Exception ex)
			{
				// The read goes through .Result, so gRPC errors arrive wrapped and the
				// RpcException is found in InnerException.
				if (ex.InnerException is RpcException rpcEx)
				{
					LogWriteLine(nameof(ProcessRead), rpcEx.Message);
				}
				else
				{
					LogWriteLine(nameof(ProcessRead), ex.Message);
				}
				RaiseGatewayDisconnected();
			}
			Close();
		}

		/// <summary>
		/// An unrecognized command returns an empty StreamToGateway with no command or ids, and
		/// ProcessRead still writes it.
		/// </summary>
		private StreamToGateway ParseMessage(StreamFromGateway request)
		{
			var result = new StreamToGateway();
			if (request.Command == FromGatewayCommand.ExchangeInfo.ToString())
			{
				var deviceEnabledDic = new Dictionary<string, bool>();
				foreach (var d in request.ExchangeInfoPack.Devices)
				{
					// When an IP appears more than once, its first entry wins.
					if (deviceEnabledDic.ContainsKey(d.DeviceIp))
						continue;
					deviceEnabledDic.Add(d.DeviceIp, d.RoutingEnable);
				}
				// The event fires only for a non-empty map, but the exchange reply is built either
				// way.
				if (deviceEnabledDic.Count > 0)
				{
					RaiseDeviceEnabledUpdated(deviceEnabledDic);
				}
				result = CreateExchangeInfoResponseData(request);
			}
			else if (request.Command == FromGatewayCommand.GM0_Request.ToString())
			{
				result = CreateGM0ResponseData(request);
			}
			else if (request.Command == FromGatewayCommand.Exec_Request.ToString())
			{
				result = CreateExecResponseData(request);
			}
			else if (request.Command == FromGatewayCommand.GetLicense.ToString())
			{
				result = CreateLicenseInfoResponse(request);
			}
			return result;
		}

		private string ToMD5(string str)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] inputBytes = Encoding.UTF8.GetBytes(str);
				byte[] hashBytes = md5.ComputeHash(inputBytes);
				string nostr = BitConverter.ToString(hashBytes);
				return nostr;
			}
		}

		private void LogWriteLine(string method, string str)
		{
			// Every log line is prefixed with the gateway address and port.
			SingletonCmd.Instance.BroadcastMsg($"{IpAddress} {Port} <MONITOR> <HybridGatewayCtrl> [{method}]:{str}");
		}

		/// <summary>
		/// Handlers run on the read-loop thread, not on the caller's thread.
		/// </summary>
		private void RaiseDeviceEnabledUpdated(Dictionary<string, bool> deviceEnabledDic)
		{
			if (DeviceEnabledUpdated != null)
			{
				DeviceEnabledUpdated.Invoke(deviceEnabledDic);
			}
		}
		private void RaiseGatewayDisconnected()
		{
			if (GatewayDisconnected != null)
			{
				GatewayDisconnected.Invoke();
			}
		}

		/// <summary>
		/// Whatever list the handler returns is passed on unchanged.
		/// </summary>
		private List<GatewayExecuteCmdResultModel> RaiseDeviceCommandExecuted(GatewayExecuteCmdModel cmdModel)
		{
			var cmdRsltModels = new List<GatewayExecuteCmdResultModel>();
			if (DeviceCommandExecuted != null)
			{
				cmdRsltModels = DeviceCommandExecuted.Invoke(cmdModel);
			}
			return cmdRsltModels;
		}
	}
}
