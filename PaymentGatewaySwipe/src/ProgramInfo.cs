/*
 * Exposes identity values for the program's assemblies through reflection. Two properties read the
 * entry assembly, the executable the process started from, and AssemblyGuidExe reads the assembly
 * that contains this class.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace PaymentGatewaySwipe
{
    public static class ProgramInfo
    {
        /// <summary>
        /// Returns the entry assembly's GuidAttribute value, or an empty string if it has none.
        /// </summary>
        public static string AssemblyGuid
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((GuidAttribute)attributes[0]).Value;
            }
        }
        public static string AssemblyName
        {
            get
            {
                return Assembly.GetEntryAssembly().FullName;
            }
        }

        /// <summary>
        /// Like AssemblyGuid, but reads the executing assembly.
        /// </summary>
        public static string AssemblyGuidExe
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((GuidAttribute)attributes[0]).Value;
            }
        }
    }
}
