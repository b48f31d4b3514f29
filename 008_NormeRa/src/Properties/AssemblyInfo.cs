using System.Reflection;
using System.Runtime.InteropServices;

// Read by IOHelper.GetUIConfigFolder: %LocalAppData%\<Company>\<Title>\UIData\<Guid>
[assembly: AssemblyTitle("NormeRa")]
[assembly: AssemblyCompany("DB-Manager")]
[assembly: AssemblyProduct("NormeRa")]
[assembly: Guid("c530fff4-5a77-4ece-bfaf-b973ad5cc342")]
[assembly: AssemblyVersion("4.9.2.0")]
[assembly: AssemblyFileVersion("4.9.2.0")]
[assembly: ComVisible(false)]
