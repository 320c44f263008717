using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyCompany("Sample Tools Studio")]
[assembly: AssemblyCopyright("Copyright (c) 2011")]
[assembly: AssemblyTrademark("")]

#if (_DEBUG)
[assembly: AssemblyConfiguration("DEBUG")]
#else
[assembly: AssemblyConfiguration("RELEASE")]
#endif

[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
