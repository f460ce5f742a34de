/*
 * Collects command history from several sources and exposes it to the rest of the program.
 * HistoryManager keeps seven lazily built history controllers, each tied to its own JSON file
 * under the History folder. It sends newly sent commands to the device, group or map controller
 * based on the parsed command type. It merges every source into one list of HistoryComplexLogVM
 * rows. IPAddressExtensions holds IPv4 helpers for subnet math, address ranges, MAC lookup through
 * the Windows ARP API, and a reachability probe for outside sites.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using lanlaLia.Interface;

namespace lanlaLia.Tool
{
    public class HistoryManager
    {
        /// <summary>
        /// Relative folder name that each history file path is combined with; the path is not made
        /// absolute here, so where it lands depends on how the controllers open it.
        /// </summary>
        public const string DefaultFolder = "History";
        /// <summary>
        /// File names for the seven history controllers below, one per controller, all placed under
        /// DefaultFolder.
        /// </summary>
        public const string DefaultDeviceHistoryFileName = "DeviceCommands.json";
        public const string DefaultGroupHistoryFileName = "GroupCommands.json";
        public const string DefaultMapHistoryFileName = "MapCommands.json";
        public const string DefaultScheduleHistoryFileName = "ScheduleCommands.json";
        public const string DefaultOSDLockHistoryFileName = "OSDLockCommands.json";
        public const string DefaultAdvBroadcastHistoryFileName = "AdvBroadcastCommand.json";
        public const string DefaultVIOSOHistoryFileName = "ViosoCommand.json";
        /// <summary>
        /// Used only by GetComplexLogList, so two callers building the merged log cannot run their
        /// reads at the same time.
        /// </summary>
        private static readonly object _lockComplexLogListObj = new object();

        /// <summary>
        /// Each controller is built on first access through Lazy&lt;T&gt;, whose default mode
        /// builds the instance at most once even when several threads race for it; later accesses
        /// return that same instance.
        /// </summary>
        private static Lazy<DeviceCommandHistoryCtrl> _lazyDeviceCommand =
            new Lazy<DeviceCommandHistoryCtrl>(() => new DeviceCommandHistoryCtrl(Path.Combine(DefaultFolder, DefaultDeviceHistoryFileName)));
        private static Lazy<GroupCommandHistoryCtrl> _lazyGroupCommand =
            new Lazy<GroupCommandHistoryCtrl>(() => new GroupCommandHistoryCtrl(Path.Combine(DefaultFolder, DefaultGroupHistoryFileName)));
        private static Lazy<MapCommandHistoryCtrl> _lazyMapCommand =
            new Lazy<MapCommandHistoryCtrl>(() => new MapCommandHistoryCtrl(Path.Combine(DefaultFolder, DefaultMapHistoryFileName)));
        private static Lazy<ScheduleCommandHistoryCtrl> _lazyScheduleCommand =
            new Lazy<ScheduleCommandHistoryCtrl>(() => new ScheduleCommandHistoryCtrl(Path.Combine(DefaultFolder, DefaultScheduleHistoryFileName)));
        private static Lazy<OSDLockCommandHistoryCtrl> _lazyOSDLockCommand =
            new Lazy<OSDLockCommandHistoryCtrl>(() => new OSDLockCommandHistoryCtrl(Path.Combine(DefaultFolder, DefaultOSDLockHistoryFileName)));
        private static Lazy<AdvBroadcastCommandHistoryCtrl> _lazyAdvBroadcastCommand =
            new Lazy<AdvBroadcastCommandHistoryCtrl>(() => new AdvBroadcastCommandHistoryCtrl(Path.Combine(DefaultFolder, DefaultAdvBroadcastHistoryFileName)));
        private static Lazy<ViosoCommandHistoryCtrl> _lazyViosoCommand =
            new Lazy<ViosoCommandHistoryCtrl>(() => new ViosoCommandHistoryCtrl(Path.Combine(DefaultFolder, DefaultVIOSOHistoryFileName)));

        /// <summary>
        /// Returns the shared device-view controller, building it on the first call.
        /// </summary>
        public static DeviceCommandHistoryCtrl DeviceCommandHistory
        {
            get
            {
                return _lazyDeviceCommand.Value;
            }
        }

        /// <summary>
        /// Unlike the other accessors, this calls GetHistoryList on the group controller and
        /// discards the result before returning it, so whatever that call does happens on every
        /// access.
        /// </summary>
        public static GroupCommandHistoryCtrl GroupCommandHistory
        {
            get
            {
                _lazyGroupCommand.Value.GetHistoryList();
                return _lazyGroupCommand.Value;
            }
        }

        public static MapCommandHistoryCtrl MapCommandHistory
        {
            get
            {
                return _lazyMapCommand.Value;
            }
        }

        public static ScheduleCommandHistoryCtrl ScheduleCommandHistory
        {
            get
            {
                return _lazyScheduleCommand.Value;
            }
        }
        public static OSDLockCommandHistoryCtrl OSDLockCommandHistory
        {
            get
            {
                return _lazyOSDLockCommand.Value;
            }
        }
        public static AdvBroadcastCommandHistoryCtrl AdvBroadcastCommandHistory
        {
            get
            {
                return _lazyAdvBroadcastCommand.Value;
            }
        }

        public static ViosoCommandHistoryCtrl ViosoCommandHistory
        {
            get
            {
                return _lazyViosoCommand.Value;
            }
        }


        /// <summary>
        /// Records one sent command, but only when cmd_type parses to the Menu type; every other
        /// type is dropped without notice.
        /// </summary>
        public static void InsertHistory(string cmd_type, ViewModel.DeviceVM device, string rawCmd, DateTime sendTime, DateTime responseTime, bool? result)
        {
            // The same cmd_type string is parsed three ways: into a type, into a source view, and,
            // wrapped in angle brackets, into a parameter string passed on to the group and map
            // controllers.
            CommandFromEnumerator.TypeEnum type = CommandFromEnumerator.ParseTypeEnum(cmd_type);
            CommandFromEnumerator.ViewEnum fromView = CommandFromEnumerator.ParseViewEnum(cmd_type);
            string parameter = CommandFromEnumerator.ParseParameter($"<{cmd_type}>");
            // Only the device, group and map views are routed; Unknown and any view with no case
            // here (schedule, OSD lock and the rest) record nothing.
            if (type == CommandFromEnumerator.TypeEnum.Menu)
            {
                switch (fromView)
                {
                    case CommandFromEnumerator.ViewEnum.Unknown:
                        break;
                    case CommandFromEnumerator.ViewEnum.DeviceView:
                        // The device controller receives no parameter, while the group and map
                        // calls below pass the parsed parameter as an extra argument.
                        HistoryManager.DeviceCommandHistory.InsertHistory(device, rawCmd, sendTime, responseTime, result);
                        break;
                    case CommandFromEnumerator.ViewEnum.Groupview:
                        HistoryManager.GroupCommandHistory.InsertHistory(device, rawCmd, parameter, sendTime, responseTime, result);
                        break;
                    case CommandFromEnumerator.ViewEnum.MapView:
                        HistoryManager.MapCommandHistory.InsertHistory(device, rawCmd, parameter, sendTime, responseTime, result);
                        break;
                }
            }
        }

        /// <summary>
        /// Wake-on-LAN counterpart of InsertHistory, with the same Menu-only filter and view
        /// routing; it stores the MAC address and send time instead of a raw command and response.
        /// </summary>
        public static void InsertWOLHistory(string cmd_type, ViewModel.DeviceVM device, string macAddr, DateTime sendTime)
        {
            CommandFromEnumerator.TypeEnum type = CommandFromEnumerator.ParseTypeEnum(cmd_type);
            CommandFromEnumerator.ViewEnum fromView = CommandFromEnumerator.ParseViewEnum(cmd_type);
            string parameter = CommandFromEnumerator.ParseParameter($"<{cmd_type}>");
            if (type == CommandFromEnumerator.TypeEnum.Menu)
            {
                switch (fromView)
                {
                    case CommandFromEnumerator.ViewEnum.Unknown:
                        break;
                    case CommandFromEnumerator.ViewEnum.DeviceView:
                        HistoryManager.DeviceCommandHistory.InsertWOLHistory(device, macAddr, sendTime);
                        break;
                    case CommandFromEnumerator.ViewEnum.Groupview:
                        HistoryManager.GroupCommandHistory.InsertWOLHistory(device, macAddr, parameter, sendTime);
                        break;
                    case CommandFromEnumerator.ViewEnum.MapView:
                        HistoryManager.MapCommandHistory.InsertWOLHistory(device, macAddr, parameter, sendTime);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a new list on each call by appending the nine sources in a fixed order: device,
        /// group, map, schedule, advanced broadcast, smart calibration, OSD clone, OSD lock and
        /// Vioso. No sorting is applied, so callers see that grouping unless they sort.
        /// </summary>
        public static System.Collections.Generic.List<ViewModel.HistoryComplexLogVM> GetComplexLogList()
        {
            List<ViewModel.HistoryComplexLogVM> historyComplexLogVMs = new List<ViewModel.HistoryComplexLogVM>();
            // The lock covers all nine reads, so one caller's merged list is not mixed with
            // another caller's reads partway through.
            lock (_lockComplexLogListObj)
            {
                historyComplexLogVMs.AddRange(ConvertDevcieViewLog());
                historyComplexLogVMs.AddRange(ConvertGroupViewLog());
                historyComplexLogVMs.AddRange(ConvertMapViewLog());
                historyComplexLogVMs.AddRange(ConvertScheduleLog());
                historyComplexLogVMs.AddRange(ConvertAdvanceBroadcastLog());
                historyComplexLogVMs.AddRange(ConvertSmartCalibrationLog());
                historyComplexLogVMs.AddRange(ConvertOSDCloneLog());
                historyComplexLogVMs.AddRange(ConvertOSDLockLog());
                historyComplexLogVMs.AddRange(ConvertViosoViewLog());

            }
            return historyComplexLogVMs;
        }

        /// <summary>
        /// Wraps each device-view model in a CommandHistoryVM, tags the row as DeviceView, and
        /// names it after the device before ParseFrom copies in the remaining fields.
        /// </summary>
        private static List<ViewModel.HistoryComplexLogVM> ConvertDevcieViewLog()
        {
            List<ViewModel.HistoryComplexLogVM> historyComplexLogVMs = new List<ViewModel.HistoryComplexLogVM>();
            List<Model.DeviceCommandHistoryModel> deviceCommandHistoryModels = HistoryManager.DeviceCommandHistory.GetHistoryList();
            foreach (Model.DeviceCommandHistoryModel model in deviceCommandHistoryModels)
            {
                ViewModel.HistoryComplexLogVM historyComplexLogVM = new ViewModel.HistoryComplexLogVM();
                ViewModel.CommandHistoryVM commandHistoryVM = new ViewModel.CommandHistoryVM(model);
                historyComplexLogVM.ComeFromType = CommandFromEnumerator.ViewEnum.DeviceView;
                // Device rows are named by DeviceName, while the group and map converters below
                // use BatchName.
                historyComplexLogVM.ComeFromName = model.DeviceName;
                historyComplexLogVM.ParseFrom(commandHistoryVM);
                historyComplexLogVMs.Add(historyComplexLogVM);
            }
            return historyComplexLogVMs;
        }


        /// <summary>
        /// Same shape as the device converter, but it reads the group controller, which also
        /// triggers the extra GetHistoryList call in the GroupCommandHistory accessor.
        /// </summary>
        private static List<ViewModel.HistoryComplexLogVM> ConvertGroupViewLog()
        {
            List<ViewModel.HistoryComplexLogVM> historyComplexLogVMs = new List<ViewModel.HistoryComplexLogVM>();
            List<Model.DeviceCommandHistoryModel> deviceCommandHistoryModels = HistoryManager.GroupCommandHistory.GetHistoryList();
            foreach (Model.DeviceCommandHistoryModel model in deviceCommandHistoryModels)
            {
                ViewModel.HistoryComplexLogVM historyComplexLogVM = new ViewModel.HistoryComplexLogVM();
                ViewModel.CommandHistoryVM commandHistoryVM = new ViewModel.CommandHistoryVM(model);
                historyComplexLogVM.ComeFromType = CommandFromEnumerator.ViewEnum.Groupview;
                historyComplexLogVM.ComeFromName = model.BatchName;
                historyComplexLogVM.ParseFrom(commandHistoryVM);
                historyComplexLogVMs.Add(historyComplexLogVM);
            }
            return historyComplexLogVMs;
        }

        /// <summary>
        /// Map-view rows also use DeviceCommandHistoryModel, named by BatchName and tagged MapView.
        /// </summary>
        private static List<ViewModel.HistoryComplexLogVM> ConvertMapViewLog()
        {
            List<ViewModel.HistoryComplexLogVM> historyComplexLogVMs = new List<ViewModel.HistoryComplexLogVM>();
            List<Model.DeviceCommandHistoryModel> deviceCommandHistoryModels = HistoryManager.MapCommandHistory.GetHistoryList();
            foreach (Model.DeviceCommandHistoryModel model in deviceCommandHistoryModels)
            {
                ViewModel.HistoryComplexLogVM historyComplexLogVM = new ViewModel.HistoryComplexLogVM();
                ViewModel.CommandHistoryVM commandHistoryVM = new ViewModel.CommandHistoryVM(model);
                historyComplexLogVM.ComeFromType = CommandFromEnumerator.ViewEnum.MapView;
                historyComplexLogVM.ComeFromName = model.BatchName;
                historyComplexLogVM.ParseFrom(commandHistoryVM);
                historyComplexLogVMs.Add(historyComplexLogVM);
            }
            return historyComplexLogVMs;
        }

        /// <summary>
        /// The schedule name is read from the view model built from the record, not from the model
        /// itself.
        /// </summary>
        private static List<ViewModel.HistoryComplexLogVM> ConvertScheduleLog()
        {
            List<ViewModel.HistoryComplexLogVM> historyComplexLogVMs = new List<ViewModel.HistoryComplexLogVM>();
            List<Model.ScheduleCommandHistoryModel> scheduleCommandHistoryModels = HistoryManager.ScheduleCommandHistory.GetHistoryList();
            foreach (Model.ScheduleCommandHistoryModel model in scheduleCommandHistoryModels)
            {
                ViewModel.HistoryComplexLogVM historyComplexLogVM = new ViewModel.HistoryComplexLogVM();
                ViewModel.ScheduleCommandHistoryVM scheduleCommandHistoryVM = new ViewModel.ScheduleCommandHistoryVM(model);
                historyComplexLogVM.ComeFromType = CommandFromEnumerator.ViewEnum.ScheduleView;
                historyComplexLogVM.ComeFromName = scheduleCommandHistoryVM.ScheduleName;
                historyComplexLogVM.ParseFrom(scheduleCommandHistoryVM);
                historyComplexLogVMs.Add(historyComplexLogVM);
            }
            return historyComplexLogVMs;
        }

        /// <summary>
        /// Advanced broadcast records are named by the model's DeviceName and parsed from their own
        /// view-model type.
        /// </summary>
        private static List<ViewModel.HistoryComplexLogVM> ConvertAdvanceBroadcastLog()
        {
            List<ViewModel.HistoryComplexLogVM> historyComplexLogVMs = new List<ViewModel.HistoryComplexLogVM>();
            List<Model.AdvBroadcastCommandHistoryModel> advBroadcastCommandHistoryModels = HistoryManager.AdvBroadcastCommandHistory.GetHistoryList();
            foreach (Model.AdvBroadcastCommandHistoryModel model in advBroadcastCommandHistoryModels)
            {
                ViewModel.HistoryComplexLogVM historyComplexLogVM = new ViewModel.HistoryComplexLogVM();
                ViewModel.AdvBroadcastCommandHistoryVM advBroadcastCommandHistoryVM = new ViewModel.AdvBroadcastCommandHistoryVM(model);
                historyComplexLogVM.ComeFromType = CommandFromEnumerator.ViewEnum.AdvanceBroadcast;
                historyComplexLogVM.ComeFromName = model.DeviceName;
                historyComplexLogVM.ParseFrom(advBroadcastCommandHistoryVM);
                historyComplexLogVMs.Add(historyComplexLogVM);
            }
            return historyComplexLogVMs;
        }

        /// <summary>
        /// OSD lock records are converted the same way as advanced broadcast records, using the OSD
        /// lock view model and the OSDLock tag.
        /// </summary>
        private static List<ViewModel.HistoryComplexLogVM> ConvertOSDLockLog()
        {
            List<ViewModel.HistoryComplexLogVM> historyComplexLogVMs = new List<ViewModel.HistoryComplexLogVM>();
            List<Model.OSDLockCommandHistoryModel> advBroadcastCommandHistoryModels = HistoryManager.OSDLockCommandHistory.GetHistoryList();
            foreach (Model.OSDLockCommandHistoryModel model in advBroadcastCommandHistoryModels)
            {
                ViewModel.HistoryComplexLogVM historyComplexLogVM = new ViewModel.HistoryComplexLogVM();
                ViewModel.OSDLockCommandHistoryVM advBroadcastCommandHistoryVM = new ViewModel.OSDLockCommandHistoryVM(model);
                historyComplexLogVM.ComeFromType = CommandFromEnumerator.ViewEnum.OSDLock;
                historyComplexLogVM.ComeFromName = model.DeviceName;
                historyComplexLogVM.ParseFrom(advBroadcastCommandHistoryVM);
                historyComplexLogVMs.Add(historyComplexLogVM);
            }
            return historyComplexLogVMs;
        }

        /// <summary>
        /// OSD clone entries come from OSDFileHelper already as view models, so ParseFrom receives
        /// each entry directly with no wrapping.
        /// </summary>
        private static List<ViewModel.HistoryComplexLogVM> ConvertOSDCloneLog()
        {
            List<ViewModel.HistoryComplexLogVM> historyComplexLogVMs = new List<ViewModel.HistoryComplexLogVM>();
            List<ViewModel.OSDLogVM> osdCommandHistoryModels = OSDFileHelper.Instance.GetLogList();
            foreach (ViewModel.OSDLogVM model in osdCommandHistoryModels)
            {
                ViewModel.HistoryComplexLogVM historyComplexLogVM = new ViewModel.HistoryComplexLogVM();
                historyComplexLogVM.ComeFromType = CommandFromEnumerator.ViewEnum.OSDClone;
                historyComplexLogVM.ComeFromName = model.DeviceName;
                historyComplexLogVM.ParseFrom(model);
                historyComplexLogVMs.Add(historyComplexLogVM);
            }
            return historyComplexLogVMs;
        }

        /// <summary>
        /// Smart calibration logs come from SmartCalibrationFileHelper rather than a history
        /// controller.
        /// </summary>
        private static List<ViewModel.HistoryComplexLogVM> ConvertSmartCalibrationLog()
        {
            List<ViewModel.HistoryComplexLogVM> historyComplexLogVMs = new List<ViewModel.HistoryComplexLogVM>();
            List<Model.SmartCalibrationLogModel> smartCalibrationCommandHistoryModels = SmartCalibrationFileHelper.Instance.GetLogList();
            foreach (Model.SmartCalibrationLogModel model in smartCalibrationCommandHistoryModels)
            {
                ViewModel.HistoryComplexLogVM historyComplexLogVM = new ViewModel.HistoryComplexLogVM();
                ViewModel.SmartCalibrationLogVM logVM = new ViewModel.SmartCalibrationLogVM(model);
                // LoadLogData runs before DeviceName is read and before ParseFrom, so both see
                // whatever data it loads into the view model.
                logVM.LoadLogData();
                historyComplexLogVM.ComeFromType = CommandFromEnumerator.ViewEnum.SmartCalibration;
                historyComplexLogVM.ComeFromName = logVM.DeviceName;
                historyComplexLogVM.ParseFrom(logVM);
                historyComplexLogVMs.Add(historyComplexLogVM);
            }
            return historyComplexLogVMs;
        }

        /// <summary>
        /// Vioso records share the device model type, so after ParseFrom the row's history type and
        /// display text are overwritten to mark it as Vioso.
        /// </summary>
        private static List<ViewModel.HistoryComplexLogVM> ConvertViosoViewLog()
        {
            List<ViewModel.HistoryComplexLogVM> historyComplexLogVMs = new List<ViewModel.HistoryComplexLogVM>();
            List<Model.DeviceCommandHistoryModel> deviceCommandHistoryModels = HistoryManager.ViosoCommandHistory.GetHistoryList();
            foreach (Model.DeviceCommandHistoryModel model in deviceCommandHistoryModels)
            {
                ViewModel.HistoryComplexLogVM historyComplexLogVM = new ViewModel.HistoryComplexLogVM();
                ViewModel.CommandHistoryVM commandHistoryVM = new ViewModel.CommandHistoryVM(model);
                historyComplexLogVM.ComeFromType = CommandFromEnumerator.ViewEnum.ViosoView;
                historyComplexLogVM.ComeFromName = model.DeviceName;
                historyComplexLogVM.ParseFrom(commandHistoryVM);
                // These two assignments come after ParseFrom, so they replace any type or text
                // that ParseFrom set from the CommandHistoryVM.
                historyComplexLogVM.HistoryType = Interface.HistoryTypeEnum.Vioso;
                // Looks up a string resource through the running WPF application; FindResource
                // throws if the key is not found, and this needs Application.Current to exist.
                historyComplexLogVM.HistoryTypeText = (string)Application.Current.FindResource("str_Nano6");
                historyComplexLogVMs.Add(historyComplexLogVM);
            }
            return historyComplexLogVMs;
        }

    }

    /// <summary>
    /// IPv4 helpers; the Split-based parsers treat an address as dotted text, and the integer forms
    /// put the first octet in the most significant byte.
    /// </summary>
    public static class IPAddressExtensions
    {
        /// <summary>
        /// Windows IP Helper call that resolves a destination IPv4 address to a hardware address
        /// through ARP; it returns 0 on success and writes the actual address length back into
        /// phyAddrLen.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(Int32 destIP, Int32 srcIP, byte[] pMacAddr, ref UInt32 phyAddrLen);

        /// <summary>
        /// 回傳本機所有IPv4位置
        /// </summary>
        /// <returns></returns>
        public static List<IPAddress> GetAllAddressList()
        {
            List<IPAddress> list = new List<IPAddress>();
            // Resolves the machine's own host name through DNS and keeps only InterNetwork (IPv4)
            // entries, so IPv6 addresses are dropped.
            IPHostEntry ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var address in ipHostEntry.AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    list.Add(address);
                }
            }
            return list;
        }

        /// <summary>
        /// 取得該IP的SubnetMask
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static IPAddress GetSubnetMask(this IPAddress address)
        {
            // Walks every adapter's unicast addresses and returns the IPv4 mask of the first one
            // equal to the given address; returns null when no adapter holds it.
            foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            return unicastIPAddressInformation.IPv4Mask;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 取得廣播IP
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static IPAddress GetBroadcastAddress(this IPAddress address)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            // GetSubnetMask can return null, and GetAddressBytes is called on its result directly.
            byte[] subnetMaskBytes = address.GetSubnetMask().GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                // 0 | 1 = 1
                // 1 | 1 = 1
                // 1 | 0 = 1
                // 0 | 0 = 0
                // (IP | !sub)
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// 取得區網IP
        /// </summary>
        /// <param name="address"></param>
        /// <param name="subnetMask"></param>
        /// <returns></returns>
        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                // 0 & 1 = 0
                // 1 & 1 = 1
                // 1 & 0 = 0
                // 0 & 0 = 0
                // (IP & sub)
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(broadcastAddress);
        }

        public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            IPAddress network1 = address.GetNetworkAddress(subnetMask);
            IPAddress network2 = address2.GetNetworkAddress(subnetMask);

            return network1.Equals(network2);
        }

        /// <summary>
        /// Returns true only when endIP is strictly greater than startIP, comparing octets left to
        /// right. Equal addresses return false, and so does any input with fewer than four dot
        /// parts or a non-numeric part, because the exception is caught.
        /// </summary>
        public static bool ValidateStartAndEnd(string startIP,string endIP)
        {
            var splitStart = startIP.Split('.');
            var splitEnd = endIP.Split('.');
            int[] startIPBytes = new int[4];
            int[] endIPBytes = new int[4];
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    startIPBytes[i] = int.Parse(splitStart[i]);
                    endIPBytes[i] = int.Parse(splitEnd[i]);
                }
            }
            catch (Exception)
            {
                return false;
            }
            if (endIPBytes[0] > startIPBytes[0]) return true;
            else if (endIPBytes[0] == startIPBytes[0] && endIPBytes[1] > startIPBytes[1]) return true;
            else if (endIPBytes[0] == startIPBytes[0] && endIPBytes[1] == startIPBytes[1] && endIPBytes[2] > startIPBytes[2]) return true;
            else if (endIPBytes[0] == startIPBytes[0] && endIPBytes[1] == startIPBytes[1] && endIPBytes[2] == startIPBytes[2] && endIPBytes[3] > startIPBytes[3]) return true;
            return false;
        }

        /// <summary>
        /// Convert IP string to UInt
        /// </summary>
        public static UInt32 IPString2UInt(this string ip)
        {
            var bytes = ip.Split('.').Select(s => byte.Parse(s)).ToArray();
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Convert UInt to IP string
        /// </summary>
        public static string UInt2IPString(UInt32 ip)
        {
            // Inverse of IPString2UInt: the reversal puts the high byte first again, so 3232235876
            // becomes 192.168.1.100.
            var bytes = BitConverter.GetBytes(ip);
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return string.Join(".", bytes.Select(n => n.ToString()));
        }

        /// <summary>
        /// ip範圍內所有網段
        /// </summary>
        public static List<string> GetAllIPsInRange(string startIP, string endIP)
        {
            var ret = new List<string>();

            var s = IPString2UInt(startIP);
            var e = IPString2UInt(endIP);
            for (var i = s; i <= e; i++)
            {
                ret.Add(UInt2IPString(i));
            }
            return ret;
        }

        /// <summary>
        /// 本機子網掩碼範圍內所有網段
        /// </summary>
        public static List<string> GetAllIPsBySubnetMask(IPAddress ip)
        {
            List<string> allIP = new List<string>();

            //假設ip=192.168.1.100 netmask=255.255.255.0
            var ipNum = IPString2UInt(ip.ToString());
            // The mask goes through a string round trip so the same octet-order conversion applies
            // to both numbers before the bitwise operations.
            var netmask = IPString2UInt(GetSubnetMask(ip).ToString());

            // 取ip網段用於判斷
            var netWorkNum = ipNum & netmask;//192.168.1.0
            //取得廣播地址
            var broadcastNum = ipNum | (~netmask);//192.168.1.255
            //獲取區網網段頭
            var startIP = UInt2IPString(netWorkNum + 1);//192.168.1.1
            //獲取區網網段尾
            var endIP = UInt2IPString(broadcastNum - 1);//192.168.1.254
            //取得區網可用所有網段
            allIP.AddRange(GetAllIPsInRange(startIP, endIP));
            return allIP;
        }

        /// <summary>
        /// 取得指定IP的MAC
        /// </summary>
        public static string GetMacAddress(string ipAddr)
        {
            // Null or empty input returns an empty string; any other text goes to IPAddress.Parse,
            // which throws if the text is not an address.
            if (string.IsNullOrEmpty(ipAddr))
            {
                return "";
            }
            IPAddress address = IPAddress.Parse(ipAddr);
            byte[] macAddr = new byte[6];
            uint len = (uint)macAddr.Length;
            // GetAddressBytes is in network order, and ToInt32 on a little-endian host keeps those
            // bytes in memory order, which is the form SendARP takes. A source of 0 leaves the
            // choice of interface to the system, and any nonzero return is reported as an empty
            // string.
            if (IPAddressExtensions.SendARP(BitConverter.ToInt32(address.GetAddressBytes(), 0), 0, macAddr, ref len) != 0)
            {
                return "";
            }

            // The array is sized from the length SendARP wrote back, not from the 6-byte buffer.
            string[] str = new string[(int)len];
            for (int i = 0; i < len; i++)
            {
                str[i] = macAddr[i].ToString("x2");
            }
            // Each byte is written as two lowercase hex digits, joined with colons, then
            // uppercased; for example, bytes 0x00 and 0x1a give 00:1A.
            return string.Join(":", str).ToUpper();
        }

        /// <summary>
        /// 外網連線測試
        /// </summary>
        /// <returns></returns>
        public static bool CheckInternetConnection()
        {
            // Fixed list of three public URLs, tried in order; reaching any one of them counts as
            // connected.
            List<string> urlList = new List<string>()
            {
                "http://www.gstatic.com/generate_204",
                "http://www.baidu.com",
                "http://www.aparat.com",
            };
            // Each attempt waits up to 5000 ms for a response, so when every site fails the call
            // can block for about 15 seconds.
            for (int i = 0; i < urlList.Count; i++)
            {
                try
                {
                    var url = urlList[i];
                    var webRequest = (HttpWebRequest)WebRequest.Create(url);
                    webRequest.KeepAlive = false;
                    webRequest.Timeout = 5000;
                    // The first response that GetResponse returns ends the method with true; the
                    // using block releases the response and connection on the way out.
                    using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                    {
                        return true;
                    }
                }
                catch { }
            }
            // Reached only when all three attempts threw.
            return false;
        }


    }
}
