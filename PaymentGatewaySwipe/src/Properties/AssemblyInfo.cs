using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("SwIPe")]
[assembly: AssemblyDescription("Card payments through a payment gateway")]
[assembly: AssemblyCompany("Gateway Services")]
[assembly: AssemblyProduct("Payment Gateway Swipe")]
[assembly: ComVisible(false)]
[assembly: Guid("5b0c8a0e-3f4d-4b7e-9a61-2d8e4c7f1a93")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SwIPe.Tests")]
