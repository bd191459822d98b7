// Stand-in for Windows' WMI service (System.Management) off Windows: it answers the WQL queries
// that ZenveTor sends from this machine's own files and network interfaces. Only the members that
// ZenveTor calls are here.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString) { QueryString = queryString; }
        public string QueryString { get; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryString) : base(queryString) { }
    }

    public class PropertyData
    {
        internal PropertyData(object value) { Value = value; }
        public object Value { get; }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> values;
        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
        }
        public PropertyData this[string propertyName]
        {
            get
            {
                if (!values.TryGetValue(propertyName, out var value))
                    throw new ManagementException("Not found: " + propertyName);
                return new PropertyData(value);
            }
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal ManagementBaseObject(Dictionary<string, object> values) { Properties = new PropertyDataCollection(values); }
        public PropertyDataCollection Properties { get; }
        public object this[string propertyName] => Properties[propertyName].Value;
        /// <summary>
        /// Dispose does nothing in this stub, while the real ManagementBaseObject releases the
        /// underlying WMI object.
        /// </summary>
        public void Dispose() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> values) : base(values) { }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> objects;
        internal ManagementObjectCollection(IEnumerable<Dictionary<string, object>> instances)
        {
            objects = instances.Select(v => new ManagementObject(v)).ToList();
        }
        public IEnumerator<ManagementObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }

        /// <summary>
        /// The instances of a WMI class, read from this machine. An unknown class throws, as WMI
        /// does for an invalid class.
        /// </summary>
        internal static ManagementObjectCollection Of(string className)
        {
            switch (className.Trim().ToLowerInvariant())
            {
                case "win32_computersystem":
                    return One(new Dictionary<string, object>
                    {
                        ["Manufacturer"] = ReadLine("/sys/class/dmi/id/sys_vendor"),
                        ["Model"] = ReadLine("/sys/class/dmi/id/product_name"),
                        ["TotalPhysicalMemory"] = MemTotal(),
                    });
                case "win32_operatingsystem":
                    return One(new Dictionary<string, object>
                    {
                        ["Version"] = Environment.OSVersion.Version.ToString(),
                        ["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit",
                    });
                case "win32_networkadapterconfiguration":
                    return new ManagementObjectCollection(NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                            && n.GetPhysicalAddress().GetAddressBytes().Length > 0)
                        .Select(n => new Dictionary<string, object>
                        {
                            ["MacAddress"] = BitConverter.ToString(n.GetPhysicalAddress().GetAddressBytes()).Replace("-", ":"),
                            ["IPAddress"] = n.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString()).ToArray(),
                        }));
                case "win32_computersystemproduct":
                    var machineId = ReadLine("/etc/machine-id");
                    return One(new Dictionary<string, object>
                    {
                        ["UUID"] = (ReadLine("/sys/class/dmi/id/product_uuid")
                            ?? (machineId == null ? null : Guid.ParseExact(machineId, "N").ToString()))?.ToUpperInvariant(),
                    });
                case "win32_processor":
                case "win32_desktopmonitor":
                    // Win32_Processor and Win32_DesktopMonitor yield no instances here, whereas
                    // WMI on Windows lists the machine's processors and monitors.
                    return new ManagementObjectCollection(Enumerable.Empty<Dictionary<string, object>>());
                default:
                    throw new ManagementException("Invalid class: " + className);
            }
        }

        private static ManagementObjectCollection One(Dictionary<string, object> values)
        {
            return new ManagementObjectCollection(new[] { values });
        }

        private static string ReadLine(string path)
        {
            try
            {
                return File.ReadAllText(path).Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static object MemTotal()
        {
            var line = ReadLine("/proc/meminfo")?.Split('\n').FirstOrDefault(v => v.StartsWith("MemTotal:"));
            if (line == null)
                return null;
            return ulong.Parse(Regex.Match(line, @"\d+").Value) * 1024;
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// Only the class after FROM is taken; the property list and any WHERE clause are ignored,
        /// so every property is returned, while real WQL returns only the selected properties.
        /// </summary>
        private static readonly Regex Wql = new Regex(@"^\s*select\s+.+?\s+from\s+(\S+)", RegexOptions.IgnoreCase);
        private readonly string query;

        /// <summary>
        /// The scope argument is ignored here; the real constructor runs the query in that WMI
        /// namespace.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString) { query = queryString; }
        public ManagementObjectSearcher(ObjectQuery query) { this.query = query.QueryString; }

        /// <summary>
        /// Every instance of the class named after FROM. The adapters given are those that are up
        /// and have a MAC address, which is what the project's own where clause asks for.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var match = Wql.Match(query);
            if (!match.Success)
                throw new ManagementException("Invalid query: " + query);
            return ManagementObjectCollection.Of(match.Groups[1].Value);
        }

        public void Dispose() { }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string className;
        /// <summary>
        /// The whole path is used as the class name, whereas the real ManagementClass parses a
        /// management path that may also carry a server and namespace.
        /// </summary>
        public ManagementClass(string path) { className = path; }
        public ManagementObjectCollection GetInstances() => ManagementObjectCollection.Of(className);
        public void Dispose() { }
    }
}
