/*
 * Turns a model object's set public properties into SQL fragments for key, WHERE, INSERT and
 * UPDATE clauses via reflection. Both entry points call Build. They differ only in the alias
 * prefixed to WHERE fields. Null-valued properties are left out of every fragment. Default-valued
 * ones still go into INSERT/UPDATE but not into the WHERE clause.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 由实体的已赋值属性生成SQL片段：表字段为 F+属性名，视图字段为属性名，参数为 @属性名
    /// </summary>
    public static class CommonFunctionHelper
    {
        /// <summary>
        /// 生成主键、查询、插入、更新片段
        /// </summary>
        public static SearchFormateModel GetSearchFormate<T>(this T model)
        {
            return Build(model, "");
        }

        /// <summary>
        /// 同 GetSearchFormate，查询条件的字段带别名 a.
        /// </summary>
        public static SearchFormateModel GetSearchFormateF<T>(T model)
        {
            return Build(model, "a.");
        }

        private static bool IsColumnType(Type type)
        {
            // Unwraps Nullable<T>, so int? and DateTime? count as columns. Nested models and
            // collections do not.
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid);
        }

        private static SearchFormateModel Build(object model, string alias)
        {
            SearchFormateModel result = new SearchFormateModel { PKField = "", QueryField = "", InsertField = "", InsertValue = "", UpdateField = "" };
            // A null model returns all five fragments as empty strings, never null.
            if (model == null) return result;
            List<string> query = new List<string>();
            List<string> insertFields = new List<string>();
            List<string> insertValues = new List<string>();
            List<string> update = new List<string>();
            foreach (PropertyInfo p in model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // 分页、关键字等查询用的公共属性不是表字段
                if (p.DeclaringType == typeof(BaseModel) || !p.CanRead || p.GetIndexParameters().Length > 0 || !IsColumnType(p.PropertyType)) continue;
                object value = p.GetValue(model, null);
                if (value == null) continue;
                // The match ignores case, but the parameter keeps the property's spelling, so a
                // property "ID" yields "FID=@ID". The key never goes into the INSERT or UPDATE
                // lists.
                if (p.Name.Equals("Id", StringComparison.OrdinalIgnoreCase))
                {
                    // An Id of 0 or an empty string leaves PKField empty.
                    if (Convert.ToString(value) != "0" && Convert.ToString(value) != "") result.PKField = "FID=@" + p.Name;
                    continue;
                }
                insertFields.Add("F" + p.Name);
                insertValues.Add("@" + p.Name);
                update.Add("F" + p.Name + "=@" + p.Name);
                // 空字符串与非可空值类型的默认值（如 int 的 0）不作为查询条件
                bool unset = value is string s ? string.IsNullOrWhiteSpace(s)
                    : p.PropertyType.IsValueType && Nullable.GetUnderlyingType(p.PropertyType) == null && value.Equals(Activator.CreateInstance(p.PropertyType));
                // A nullable property holding its default (int? = 0) is not treated as unset, so
                // it does become a condition. A plain int holding 0 does not.
                if (!unset) query.Add(alias + p.Name + "=@" + p.Name);
            }
            result.QueryField = string.Join(" and ", query);
            // With no qualifying properties, InsertField and InsertValue stay empty rather than
            // "()".
            if (insertFields.Count > 0)
            {
                result.InsertField = "(" + string.Join(",", insertFields) + ")";
                result.InsertValue = "(" + string.Join(",", insertValues) + ")";
            }
            result.UpdateField = string.Join(",", update);
            return result;
        }
    }
}
