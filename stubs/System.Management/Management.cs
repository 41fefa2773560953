// Stand-in for System.Management (Windows WMI), which cannot work off Windows: only the members 007's Helper/Wmi.cs calls.
// The one query the code makes, Win32_ComputerSystemProduct.UUID, answers with this machine's id
// (/sys/class/dmi/id/product_uuid, else /etc/machine-id); any other class has no instances.
using System.Collections;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Any class other than Win32_ComputerSystemProduct gives an empty collection here, where
        /// WMI on Windows throws ManagementException when an unknown class is enumerated.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementObject>();
            if (string.Equals(_path, "Win32_ComputerSystemProduct", StringComparison.OrdinalIgnoreCase))
            {
                var uuid = ReadMachineId();
                if (uuid != null)
                {
                    instances.Add(new ManagementObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["UUID"] = uuid }));
                }
            }
            return new ManagementObjectCollection(instances);
        }

        private static string? ReadMachineId()
        {
            foreach (var file in new[] { "/sys/class/dmi/id/product_uuid", "/etc/machine-id" })
            {
                try
                {
                    var id = File.ReadAllText(file).Trim();
                    if (id.Length > 0)
                    {
                        // WMI gives the UUID in upper-case hyphenated form.
                        return Guid.TryParse(id, out var guid) ? guid.ToString("D").ToUpperInvariant() : id;
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return null;
        }
    }

    public class ManagementObject
    {
        private readonly IDictionary<string, object> _properties;

        internal ManagementObject(IDictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// An unknown property name throws KeyNotFoundException from the dictionary here, where
        /// System.Management throws ManagementException.
        /// </summary>
        public object this[string propertyName] => _properties[propertyName];
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        private readonly IReadOnlyList<ManagementObject> _objects;

        internal ManagementObjectCollection(IReadOnlyList<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
