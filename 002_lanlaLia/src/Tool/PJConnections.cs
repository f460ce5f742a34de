/*
 * Declares a connection holder class with an empty constructor and no state.
 */
using lanlaLia.Interface;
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
