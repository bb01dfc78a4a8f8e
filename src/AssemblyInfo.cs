using System.Reflection;

	//
	// General Information about an assembly is controlled through the following 
	// set of attributes. Change these attribute values to modify the information
	// associated with an assembly.
	//
	[assembly: AssemblyTitle(".Net demo application for RTF-to-HTML DLL (www.vendor.example)")]
[assembly: AssemblyDescription(".Net demo application for RTF-to-HTML DLL (www.vendor.example)")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("SautinSoft")]
[assembly: AssemblyProduct("SautinSoft RTF-to-HTML DLL")]
[assembly: AssemblyCopyright("www.vendor.example")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]		

	//
	// Version information for an assembly consists of the following four values:
	//
	//      Major Version
	//      Minor Version 
	//      Build Number
	//      Revision
	//
[assembly: AssemblyVersion("1.0.4598.21180")]
