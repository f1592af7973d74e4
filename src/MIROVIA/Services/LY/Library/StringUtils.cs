/*
 * Small string helpers: JSON text for logging, null-to-empty conversion, and a non-blank check.
 */
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// 对象转Json字符串（日志用），null 为空字符串
        /// </summary>
        public static string JsonToString(this object obj)
        {
            if (obj == null) return "";
            try
            {
                // ReferenceLoopHandling.Ignore skips self-referencing members instead of throwing.
                // A string input is itself serialized, so "abc" becomes "\"abc\"".
                return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            }
            catch (JsonException)
            {
                // Other serialization failures fall back to the object's ToString.
                return obj.ToString();
            }
        }

        /// <summary>
        /// null 转为空字符串
        /// </summary>
        public static string RemoveNull(object obj)
        {
            return obj == null ? "" : obj.ToString();
        }

        /// <summary>
        /// 是否有非空白内容
        /// </summary>
        public static bool HasText(this string str)
        {
            return !string.IsNullOrWhiteSpace(str);
        }
    }
}
