using System; 

namespace ZenveTor.Utils
{
    /// <summary>
    /// string转换到指定的枚举类型工具类
    /// </summary>
    /// <example>
    /// 假设代码中有定义：private enum TestEnumType{zero = 0,}
    /// var val = "zero".ToEnum<TestEnumType>();
    /// </example>
    public static class Utils
    {
        /// <summary>
        /// string转换到指定的枚举类型
        /// </summary>
        /// <typeparam name="T">指定的枚举类型</typeparam>
        /// <param name="str">string值</param>
        public static T ToEnum<T>(this string str)
        {
            // Matches names case-sensitively and also accepts numeric text. An unknown name throws
            // ArgumentException, and null throws ArgumentNullException.
            return (T)Enum.Parse(typeof(T), str);
        }
    }
}
