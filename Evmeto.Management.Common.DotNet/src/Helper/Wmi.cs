/*
 * Reads one property from the instances of a WMI class and returns the first value found as a
 * string, or an empty string if no instance gives one.
 */
using System.Management;

namespace Evmeto.Management.Common.DotNet.Helper
{
    public class Wmi
    {
        public static string GetIdentifier(string wmiClass, string wmiProperty)
        {
            string result = "";
            ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            // Instances whose property read throws are skipped, so an instance that fails does not
            // stop the search. The loop breaks at the first successful read.
            foreach (ManagementObject mo in moc)
            {
                if (result == "")
                {
                    try
                    {
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }
    }
}
