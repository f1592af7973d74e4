/*
 * Converts arbitrary objects to string, int, long, decimal and DateTime without letting conversion
 * exceptions escape: null, DBNull on the numeric paths, and failed conversions give a fallback of
 * empty string, zero or DateTime.MinValue. ToInt32, ToLong and ToDecimall handle null, then
 * delegate to InnerToInt32, ToInt64 and ToDecimal, which wrap System.Convert in try/catch.
 * ToDateTime parses the ToStr result, and DeepCopyJson clones through a Newtonsoft.Json round
 * trip.
 */
using Newtonsoft.Json;
using System;

namespace MIROVIA.Services.LY.DAL
{
    public static class StringHelper
    {
        /// <summary>
        /// 若值为Null或只有空格则返回默认值。
        /// </summary>
        /// <param name="defaultValue">默认值</param>
        public static string ToStr(this object obj, string defaultValue = "")
        {
            if (obj == null)
            {
                return defaultValue;
            }
            else
            {
                var str = obj.ToString();
                // A value whose ToString gives "   " also gets defaultValue, not the spaces.
                if (string.IsNullOrWhiteSpace(str))
                {
                    return defaultValue;
                }
                return str;
            }
        }

        public static int ToInt32(this object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            return StringHelper.InnerToInt32(obj);
        }

        public static long ToLong(this object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            return StringHelper.ToInt64(obj);
        }

        public static decimal ToDecimall(this object obj)
        {
            if (obj == null)
            {
                return decimal.Zero;
            }
            return StringHelper.ToDecimal(obj);
        }

        public static DateTime ToDateTime(this object obj)
        {
            if (obj == null)
            {
                return DateTime.MinValue;
            }
            else
            {
                try
                {
                    // DBNull or blank text becomes "", which Convert rejects, so the catch returns
                    // MinValue.
                    return Convert.ToDateTime(obj.ToStr());
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }
            }
        }

        public static int InnerToInt32(object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
                return 0;
            try
            {
                // A double such as 12.5 rounds to even (12), while the string "12.5" throws and
                // yields 0; values beyond int range overflow to 0 as well.
                return Convert.ToInt32(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static long ToInt64(object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
                return 0;
            try
            {
                return Convert.ToInt64(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static decimal ToDecimal(object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
                return 0;
            try
            {
                return Convert.ToDecimal(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static T DeepCopyJson<T>(this T obj)
        {
            // Only what the serializer writes is copied; a null obj serializes to "null" and comes
            // back as default(T).
            var str = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject<T>(str);
        }
    }
}
