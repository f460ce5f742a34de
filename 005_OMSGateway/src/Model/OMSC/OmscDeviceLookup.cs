/*
 * Indexes a device list by sn so callers can ask whether a device is known and whether it was
 * added from OMSC. Build fills two case-insensitive sets in one pass, and Exists and IsBound only
 * read them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OMSGateway.Model.OMSC
{
    internal class OmscDeviceLookup
    {
        private readonly HashSet<string> _allSn;
        private readonly HashSet<string> _boundSn;

        private OmscDeviceLookup() {
            this._allSn = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this._boundSn = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a new lookup on each call, so no instance is shared between callers.
        /// </summary>
        public static OmscDeviceLookup Empty
        {
            get
            {
                return new OmscDeviceLookup();
            }
        }

        public static OmscDeviceLookup Build(IEnumerable<DeviceQueryData> devices)
        {
            var lookup = new OmscDeviceLookup();
            if (devices == null)
            {
                return lookup;
            }

            foreach (var device in devices)
            {
                // Entries with no device or an empty sn are skipped, and a repeated sn is stored
                // once.
                if (device == null || string.IsNullOrEmpty(device.sn))
                {
                    continue;
                }

                lookup._allSn.Add(device.sn);
                // Example: sn "ab1" with addFrom "omsc" goes into both sets, so IsBound("AB1") is
                // true; sn "ab2" with any other addFrom only makes Exists("ab2") true.
                if (IsAddedFromOmsc(device))
                {
                    lookup._boundSn.Add(device.sn);
                }
            }

            return lookup;
        }

        public bool Exists(string serialNumber)
        {
            // Null or empty input returns false without consulting the set.
            return !string.IsNullOrEmpty(serialNumber) && _allSn.Contains(serialNumber);
        }

        public bool IsBound(string serialNumber)
        {
            return !string.IsNullOrEmpty(serialNumber) && _boundSn.Contains(serialNumber);
        }

        private static bool IsAddedFromOmsc(DeviceQueryData device)
        {
            return device.addFrom != null && device.addFrom.ToUpper() == "OMSC";
        }
    }
}
