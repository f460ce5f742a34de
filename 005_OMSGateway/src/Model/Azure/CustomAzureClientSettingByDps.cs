using Mivatix.Utility.Model.Azure;
using OMSGateway.Model.Utility;
using Serilog;

namespace OMSGateway.Model.Azure
{
}
