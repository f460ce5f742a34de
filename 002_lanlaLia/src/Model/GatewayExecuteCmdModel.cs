/*
 * Describes a command for the gateway to run: which command, its parameter text and the target
 * device strings, with the device list starting empty.
 */
using lanlaLia.Interface;
using System.Collections.Generic;

namespace lanlaLia.Model
{
    public class GatewayExecuteCmdModel
    {

        public GatewayExecuteCmdModel()
        {
            DeviceList = new List<string>();
        }

        public CommandFromEnumerator.CommandEnum CommandType { get; set; }
        public string CommandParameter { get; set; }
        public List<string> DeviceList { get; set; } 
        
    }
}
