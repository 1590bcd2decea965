using System.Reflection;

[assembly: AssemblyCompany("TalsaRix")]
[assembly: AssemblyCopyright("Copyright © TalsaRix 2025")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyProduct("Lovecraft's Untold Stories.dll")]
[assembly: AssemblyTitle("Lovecraft's Untold Stories.dll")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyVersion("0.0.0.0")]
