/*
 * Two static environment values: whether the OS major version is above 6, and the current time
 * shifted to UTC+8.
 */
using System;


namespace ZenveTor.Utils
{
    public class EnvironmentHelper
    {
        /// <summary>
        /// 是否uwp环境
        /// </summary>
        public static bool IsUWPEnvironment
        {
            get
            {
                return System.Environment.OSVersion.Version.Major > 6;
            }
        }

        public static DateTime GetBeijingTimeNow
        {
            get
            {
                
                // Adds eight hours to UTC and marks the result Local, so its Date is the UTC+8 day
                // whatever the machine's zone.
                return DateTime.SpecifyKind(DateTime.UtcNow.AddHours(8), DateTimeKind.Local);
            }
        }
    }
}
