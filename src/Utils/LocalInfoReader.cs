/*
 * Takes a one-time snapshot of machine facts: brand and model, memory, screen size, OS version,
 * culture, time-zone offset, IP and MAC address, and several identifiers. Most of these come from
 * WMI queries, with the rest from network interfaces, the registry and a file in the temp folder.
 * Instance creates the single object on first access and calls ReadInfo. ReadInfo gathers
 * everything into locals through ReadByWMI and the Get* helpers, then copies them into the
 * properties. Most lookups catch their own failures, so a value that cannot be read is left null,
 * zero or empty instead of throwing.
 */
using System;
using System.IO;
using System.Management;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Globalization;

namespace ZenveTor.Utils
{
    /// <summary>
    /// 系统信息获取
    /// </summary>
    public class LocalInfoReader
    {
        /// <summary>
        /// Cached instance; it stays null until Instance is first read.
        /// </summary>
        static LocalInfoReader localInfoReader;
        /// <summary>
        /// 设备MAC地址
        /// </summary>
        public string MACAddress { get; private set; }
        /// <summary>
        /// IP地址
        /// </summary>
        public string IPAddress { get; private set; }
        /// <summary>
        /// 时区偏移
        /// </summary>
        public string TimeZone { get; private set; }
        /// <summary>
        /// 语言
        /// </summary>
        public string Language { get; private set; }
        /// <summary>
        /// 国家
        /// </summary>
        public string Country { get; private set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public long UpdateTime { get; private set; }
        public long InstallTime { get; private set; }
        public string Category
        {
            get
            {
                return "desk";
            }
        }
        public string OS
        {
            get
            {
                return "Windows";
            }
        }
        public string OSVersion { get; private set; }
        public string DeviceBrand { get; private set; }
        public string DeviceModels { get; private set; }
        public string PhysicalMemory { get; private set; }
        public int ScreenHeight { get; private set; }
        public int ScreenWidth { get; private set; }
        public string ScreenResolution { get; private set; }
        public string Guid { get; private set; }
        public string Uuid { get; private set; }
        public string MachineGUID { get; private set; }
        public string CpuId { get; set; }
        /// <summary>
        /// 单例
        /// </summary>
        public static LocalInfoReader Instance
        {
            get
            {
                // Two first calls at once can each build and read a separate instance; it is kept
                // only once read, so no caller sees it half filled.
                if(localInfoReader == null)
                {
                    var reader = new LocalInfoReader();
                    reader.ReadInfo();
                    localInfoReader = reader;
                }
                return localInfoReader;
            }
        }

        private LocalInfoReader()
        { }
        /// <summary>
        /// Builds a query of the form "Select P FROM O [where C]" and returns the first non-null
        /// value of P among the results. If there are no rows or every value is null, it returns
        /// default(T).
        /// </summary>
        private T ReadByWMI<T>(string wmiScope, string wmiObjName, string wmiObjProperty, string condition = null)
        {
            string query = string.IsNullOrWhiteSpace(condition) ? $"Select {wmiObjProperty} FROM {wmiObjName}" : $"Select {wmiObjProperty} FROM {wmiObjName} where {condition}";
            try
            {
                using (ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(wmiScope, query))
                {
                    using (ManagementObjectCollection allResults = objSearcher.Get())
                    {
                        var result = default(T);
                        foreach (ManagementObject queryResultObj in allResults)
                        {
                            var v = queryResultObj[wmiObjProperty];
                            queryResultObj.Dispose();
                            if (v != null)
                            {
                                // This is an unboxing cast, so T must match the WMI type exactly,
                                // as with ulong for TotalPhysicalMemory. A mismatch is caught
                                // below and gives default(T).
                                result = (T)v;
                                break;
                            }
                        }
                        return result;
                    }
                }
            }
            catch (ManagementException)
            {
                // A failed query is written to the console and reported as default(T), not thrown.
                Console.WriteLine("查询失败");
                return default(T);
            }
            catch (InvalidCastException)
            {
                Console.WriteLine("转换值失败");
                return default(T);
            }
        }

        private void ReadInfo()
        {
            string manufacturer = ReadByWMI<string>(@"root\cimv2", "Win32_Computersystem", "Manufacturer");
            string model = ReadByWMI<string>(@"root\cimv2", "Win32_Computersystem", "Model");
            ulong physicalMemory = ReadByWMI<ulong>(@"root\cimv2", "Win32_Computersystem", "TotalPhysicalMemory");
            // The screen size comes from the first monitor entry with a value; with no entry, both
            // sizes end up as 0.
            UInt32 screenHeight = ReadByWMI<UInt32>(@"root\cimv2", "Win32_DesktopMonitor", "ScreenHeight");
            UInt32 screenWidth = ReadByWMI<UInt32>(@"root\cimv2", "Win32_DesktopMonitor", "ScreenWidth");
            var country = CultureInfo.CurrentUICulture.Name;
            var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // BaseUtcOffset ignores daylight saving. TimeSpan.ToString gives "08:00:00" for UTC+8
            // and "-05:00:00" for UTC-5.
            var timeZone = System.TimeZoneInfo.Local.BaseUtcOffset.ToString();
            var osVersion = ReadByWMI<string>(@"root\cimv2", "Win32_OperatingSystem", "Version");
            var osArch = ReadByWMI<string>(@"root\cimv2", "Win32_OperatingSystem", "OSArchitecture");
            ReadByWMI<string>(@"root\cimv2", "Win32_NetworkAdapterConfiguration", "MacAddress", "IPEnabled  = true and MacAddress is not null");
            // WMI returns IPAddress as an array; only its first entry is kept, further down.
            var ips = ReadByWMI<string[]>(@"root\cimv2", "Win32_NetworkAdapterConfiguration ", "IPAddress", "IPEnabled  = true and MacAddress is not null");
            MACAddress = GetMacByNetworkInterface();
            //GetGUID
            if (File.Exists(Path.Combine(Path.GetTempPath(), "Guid.xml")))
            {
                try
                {
                    // Guid is the raw text of the temp-folder file. If the file is absent or
                    // cannot be read, Guid stays null.
                    Guid = File.ReadAllText(Path.Combine(Path.GetTempPath(), "Guid.xml"));
                }
                catch (Exception)
                { }
            }
            try
            {
                using (var searcher = new ManagementObjectSearcher(new SelectQuery("select * from Win32_ComputerSystemProduct")))
                {
                    foreach (var obj in searcher.Get())
                    {
                        using (obj)
                        {
                            // A null UUID makes ToString throw; the empty catch below then leaves
                            // Uuid null.
                            Uuid = obj["UUID"].ToString();
                            break;
                        }
                    }
                }

            }
            catch (Exception)
            { }
            MachineGUID = GetMachineGUID();
            CpuId = GetCPUId();

            // If both values are present, OSVersion reads "<Version>-<OSArchitecture>". If either
            // is missing, it stays null.
            if (ips != null && ips.Length >= 1)
                IPAddress = ips[0];
            if (osVersion != null && osArch != null)
                OSVersion = osVersion + "-" + osArch;
            TimeZone = timeZone;
            Language = language;
            Country = country;
            ScreenHeight = (int)screenHeight;
            ScreenWidth = (int)screenWidth;
            // The first two divisions are whole-number divisions that give whole MiB, and the last
            // divides by a double to give GiB. The result is then rounded up. Example:
            // 17,079,869,440 bytes gives 16,288 MiB, then 15.906, then "16GB". Zero bytes gives
            // "0GB".
            PhysicalMemory = Math.Ceiling(physicalMemory / 1024 / 1024 / 1024d) + "GB";
            DeviceModels = model;
            DeviceBrand = manufacturer;
        }
        /// <summary>
        /// 获取CPUID
        /// </summary>
        /// <returns></returns>
        public string GetCPUId()
        {
            try
            {
                // Returns the ProcessorId of the first processor instance. If there is no
                // instance, or ProcessorId is null and ToString throws, the result is "".
                using (ManagementClass mc = new ManagementClass("Win32_Processor"))
                using (ManagementObjectCollection instances = mc.GetInstances())
                {
                    foreach (var mo in instances)
                    {
                        return mo.Properties["ProcessorId"].Value.ToString();
                    }
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 获取MachineGUID
        /// </summary>
        /// <returns></returns>
        public string GetMachineGUID()
        {
            try
            {
                // Reads MachineGuid from both the 64-bit and 32-bit registry views and prefers the
                // 64-bit value. If the subkey is missing, OpenSubKey returns null, and the
                // resulting exception is caught and turned into "".
                RegistryKey localMachine_64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey localMachine_32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey cryptographyKey64 = localMachine_64.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", RegistryKeyPermissionCheck.ReadSubTree);
                RegistryKey cryptographyKey32 = localMachine_32.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", RegistryKeyPermissionCheck.ReadSubTree);
                object value64 = cryptographyKey64.GetValue("MachineGuid", "default");
                object value32 = cryptographyKey32.GetValue("MachineGuid", "default");
                cryptographyKey64.Close();
                cryptographyKey32.Close();
                localMachine_64.Close();
                localMachine_32.Close();
                cryptographyKey64.Dispose();
                cryptographyKey32.Dispose();
                localMachine_64.Dispose();
                localMachine_32.Dispose();
                cryptographyKey64 = null;
                cryptographyKey32 = null;
                localMachine_32 = null;
                // "default" is the fallback passed to GetValue, so a stored value that is
                // literally "default" also counts as missing.
                if (value64 != null && value64.ToString() != "default")
                    return value64.ToString();
                if (value32 != null && value32.ToString() != "default")
                    return value32.ToString();
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 获取MAC地址
        /// </summary>
        /// <returns></returns>
        public string GetMacByNetworkInterface()
        {
            // Walks the interfaces in order and keeps the first one that is up and has a non-empty
            // address whose first six hex digits are not in filterMacs. The address is formatted
            // like "AA:BB:CC:DD:EE:FF".
            string macAddress = string.Empty;
            try
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                var filterMacs = new string[] { "000569", "000C29", "005056", "001C14", "001C42", "0003FF", "000F4B", "00163E", "080027" };
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    { //这里可以过滤VM的虚拟mac地址
                        // BitConverter.ToString gives uppercase hex pairs joined by hyphens, which
                        // become colons. An interface with no address gives "" and is skipped.
                        macAddress = BitConverter.ToString(networkInterface.GetPhysicalAddress().GetAddressBytes()).Replace("-", ":");
                        if (!string.IsNullOrEmpty(macAddress))
                        {
                            var mac = macAddress.Replace(":", "").Substring(0, 6);
                            if (!filterMacs.Contains(mac))
                            {
                                break;
                            }
                            // The address is cleared so that, if the loop ends without a match, a
                            // filtered address is not returned.
                            macAddress = string.Empty;
                        }
                    }
                }
                // If no usable interface is found, the product UUID is used instead, so MACAddress
                // may hold a UUID rather than a MAC.
                if (string.IsNullOrEmpty(macAddress))
                {
                    using (var searcher = new ManagementObjectSearcher(new SelectQuery("select * from Win32_ComputerSystemProduct")))
                    {
                        foreach (var obj in searcher.Get())
                        {
                            using (obj)
                            {
                                macAddress = obj["UUID"].ToString();
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
            // This is "" if both the interface search and the UUID fallback fail.
            return macAddress;
        }
    }


}
