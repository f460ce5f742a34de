using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("OMSGateway.Tests")]
[assembly: InternalsVisibleTo("lanlaLia.Tests")]
