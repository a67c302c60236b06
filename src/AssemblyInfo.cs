using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

// Information about this assembly is defined by the following attributes.
// Change them to the values specific to your project.

[assembly: AssemblyTitle("ChatPointX.Android")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Copyright ©  2016")]
[assembly: AssemblyTrademark("")]
[assembly: ComVisible(false)]
[assembly: CLSCompliant(false)]

[assembly:AssemblyVersion("3.15.6.0")]
[assembly: AssemblyFileVersion("3.15.6.0")]

[assembly: Android.Runtime.ResourceDesignerAttribute("ChatPointX.Android.Resource", IsApplication=true)]
