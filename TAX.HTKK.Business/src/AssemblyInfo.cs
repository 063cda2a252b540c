using System.Reflection;

// Information about this assembly is defined by the following attributes. 
// Change them to the values specific to your project.

[assembly: AssemblyTitle("TAX.HTKK.Business")]
[assembly: AssemblyDescription("Tầng xử lý dữ liệu trung tâm")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Software Group")]
[assembly: AssemblyProduct("TAX.HTKK.Business")]
[assembly: AssemblyCopyright("Copyright .NET FrameWork 4.0 © 2018")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// The assembly version has the format "{Major}.{Minor}.{Build}.{Revision}".
// The form "{Major}.{Minor}.*" will automatically update the build and revision,
// and "{Major}.{Minor}.{Build}.*" will update just the revision.

[assembly: AssemblyVersion("1.0.0.0")]
