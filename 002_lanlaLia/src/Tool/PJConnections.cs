using lanlaLia.Interface;
using lanlaLia.View.Control;
using Serilog;
using System.Collections.Concurrent;

namespace lanlaLia.Tool
{
    public class PJConnections
    {
        public PJConnections()
        {
        }
    }
}
