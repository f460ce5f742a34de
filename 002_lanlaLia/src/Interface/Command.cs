/*
 * Declares a static formatter slot and a device discovery entry point that, as written, returns
 * false and sets its out list to null, so callers must check both before using any devices.
 */
using lanlaLia.Tool;
using System.Collections.Generic;
using static lanlaLia.Interface.StateEnum;

namespace lanlaLia.Interface
{
    public sealed class Command
    {
        public static CommandFormatter Formatter;

        public static bool ExecuteAmxDeviceDiscovery(int BeTarget, ref string error, 
                                                       int timeoutInMs, 
                                                       out IEnumerable<AmxDiscovery.AmxDevice> amxDevices)
        {
            bool isDeviceDiscoverSuccessed = false;
            amxDevices = null;

            return isDeviceDiscoverSuccessed;
        }
    }
}
