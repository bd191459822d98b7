/*
 * Runs a WMI query in the given scope for one property of one class, optionally filtered by a
 * where clause. It returns the first non-null value found cast to T, or default(T) when no
 * instance has one.
 */
using System.Management;  

namespace ZenveTor.Utils
{
    public class WMIReader
    {
        public T ReadByWMI<T>(string wmiScope, string wmiObjName, string wmiObjProperty, string condition = null)
        {
            string sql = string.IsNullOrWhiteSpace(condition)
                     ? $"Select {wmiObjProperty} FROM {wmiObjName}"
                     : $"Select {wmiObjProperty} FROM {wmiObjName} where {condition}";
            using (var searcher = new ManagementObjectSearcher(wmiScope, sql))
            using (var wmiResult = searcher.Get())
            {
                foreach (ManagementObject info in wmiResult)
                {
                    object obj = info[wmiObjProperty];
                    info.Dispose();
                    if (obj != null)
                    {
                        // This is an unboxing cast, so for value types T must match the WMI type
                        // exactly: uint works for a UInt32 property, while int throws
                        // InvalidCastException.
                        return (T)obj;
                    }
                }
                return default(T);
            }
        } 
    }
}
