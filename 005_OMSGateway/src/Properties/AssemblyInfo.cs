using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("OMSGateway.Tests")]
