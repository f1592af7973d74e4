/*
 * Extension helpers that turn loosely typed values from database fields, request text or JSON into
 * numbers, dates, objects and tables, and return a default instead of throwing when parsing fails.
 * Most converters go through Text, which maps null and DBNull to an empty string and trims.
 * Decimal and double parsing uses the invariant culture, while date parsing uses the current one.
 * All the rounding helpers round half away from zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.LY.DAL.ToolClass
{
    /// <summary>
    /// 类型转换（扩展方法）：转换失败时取默认值
    /// </summary>
    public static class Transformation
    {
        private static string Text(object obj)
        {
            // The invariant culture writes a value such as 1.5 as '1.5', so the invariant parsers
            // below can read it back.
            if (obj == null || obj == DBNull.Value) return "";
            return Convert.ToString(obj, CultureInfo.InvariantCulture).Trim();
        }

        /// <summary>
        /// 转decimal，失败为0
        /// </summary>
        public static decimal ToDecimal(this object obj)
        {
            // A decimal is returned as it is. Anything else is parsed from text, and on failure
            // the out value stays 0, which is the result.
            if (obj is decimal d) return d;
            // NumberStyles.Any also accepts thousands separators and exponents, so '1,234.5' gives
            // 1234.5.
            decimal.TryParse(Text(obj), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result);
            return result;
        }

        /// <summary>
        /// 转decimal并四舍五入到 digits 位小数
        /// </summary>
        public static decimal ToDecimal(this object obj, int digits)
        {
            return Math.Round(obj.ToDecimal(), digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 转int，失败为0（带小数的取整数部分）
        /// </summary>
        public static int ToInt(this object obj)
        {
            string s = Text(obj);
            if (int.TryParse(s, out int result)) return result;
            // The cast cuts toward zero, so '12.9' gives 12 and '-3.7' gives -3. A value outside
            // the int range gives 0 instead of overflowing.
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d) && d <= int.MaxValue && d >= int.MinValue) return (int)d;
            return 0;
        }

        /// <summary>
        /// 转int，空或失败为null
        /// </summary>
        public static int? ToIntOrNull(this object obj)
        {
            // Unlike ToInt, a value such as '12.5' gives null here, as do null and whitespace.
            if (int.TryParse(Text(obj), out int result)) return result;
            return null;
        }

        /// <summary>
        /// 转double，失败为0
        /// </summary>
        public static double ToDouble(this object obj)
        {
            double.TryParse(Text(obj), NumberStyles.Any, CultureInfo.InvariantCulture, out double result);
            return result;
        }

        /// <summary>
        /// 转double并四舍五入到 digits 位小数
        /// </summary>
        public static double ToDouble(this object obj, int digits)
        {
            return Math.Round(obj.ToDouble(), digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 转日期，失败为 DateTime.MinValue
        /// </summary>
        public static DateTime ToDate(this object obj)
        {
            if (obj is DateTime dt) return dt;
            // Parsed with the current culture. On failure the result stays DateTime.MinValue.
            DateTime.TryParse(Text(obj), out DateTime result);
            return result;
        }

        /// <summary>
        /// 时间字符串转日期：纯数字按 Unix 时间戳（10位秒/13位毫秒，转本地时间），否则按日期文本
        /// </summary>
        public static DateTime ConvertStringToDateTime(string timeStamp)
        {
            string s = (timeStamp ?? "").Trim();
            // Any digit string is read as Unix time: 13 or more digits as milliseconds, fewer as
            // seconds, so '1700000000' is read as seconds. A stamp outside DateTimeOffset's range
            // makes FromUnixTime throw.
            if (s.Length > 0 && long.TryParse(s, out long stamp))
            {
                DateTimeOffset dto = s.Length >= 13 ? DateTimeOffset.FromUnixTimeMilliseconds(stamp) : DateTimeOffset.FromUnixTimeSeconds(stamp);
                // LocalDateTime converts from UTC to the server's time zone.
                return dto.LocalDateTime;
            }
            // Non-numeric text goes through ToDate, so text that cannot be parsed becomes
            // DateTime.MinValue.
            return s.ToDate();
        }

        /// <summary>
        /// 四舍五入到 digits 位小数
        /// </summary>
        public static decimal RoundUp(this decimal value, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 空值按0，四舍五入到 digits 位小数（默认2位）
        /// </summary>
        public static decimal SafeRoundUp(this decimal? value, int digits = 2)
        {
            return RoundUp(value ?? 0m, digits);
        }

        /// <summary>
        /// 四舍五入到 digits 位小数（默认2位）
        /// </summary>
        public static decimal SafeRoundUp(this decimal value, int digits = 2)
        {
            return RoundUp(value, digits);
        }

        /// <summary>
        /// 现金舍入：四舍五入到最近的 0.05
        /// </summary>
        public static decimal RoundToNearestCash(this decimal value)
        {
            // Multiplying by 20 turns 0.05 steps into whole numbers. For example, 1.024 becomes
            // 20.48, rounds to 20 and gives 1.00, while 1.025 becomes 20.5, rounds to 21 and gives
            // 1.05.
            return Math.Round(value * 20m, 0, MidpointRounding.AwayFromZero) / 20m;
        }

        /// <summary>
        /// 去掉末尾的逗号
        /// </summary>
        public static string TrimLastComma(string str)
        {
            // TrimEnd removes every trailing comma, so "a,b,," gives "a,b".
            return string.IsNullOrEmpty(str) ? str : str.TrimEnd(',');
        }

        /// <summary>
        /// URL 解码
        /// </summary>
        public static string ToUrlDecode(this string str)
        {
            return string.IsNullOrEmpty(str) ? str : HttpUtility.UrlDecode(str);
        }

        /// <summary>
        /// 是否为空（null、DBNull 或空白）
        /// </summary>
        public static bool IsEmpty(this object obj)
        {
            return Text(obj).Length == 0;
        }

        /// <summary>
        /// Json 字符串转 JObject
        /// </summary>
        public static JObject ToJObject(this string json)
        {
            // Blank input gives an empty JObject. Malformed JSON, or JSON whose root is not an
            // object, throws from JObject.Parse.
            return string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
        }

        /// <summary>
        /// Json 字符串转对象
        /// </summary>
        public static T ToObject<T>(this string json)
        {
            return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// DataTable 转 Json 数组字符串
        /// </summary>
        public static string ToJson1(this DataTable dt)
        {
            return JsonConvert.SerializeObject(dt);
        }

        /// <summary>
        /// 实体列表转 DataTable（公共属性为列，可空类型取其基础类型）
        /// </summary>
        public static DataTable EntityToDataTable<T>(List<T> list)
        {
            DataTable dt = new DataTable(typeof(T).Name);
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo p in props)
            {
                // DataColumn cannot hold Nullable<T>, so the underlying type is used, and null
                // values are stored as DBNull below.
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            }
            // A null list still yields the table with all its columns and no rows.
            if (list == null) return dt;
            foreach (T item in list)
            {
                DataRow row = dt.NewRow();
                foreach (PropertyInfo p in props)
                {
                    row[p.Name] = p.GetValue(item, null) ?? DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
