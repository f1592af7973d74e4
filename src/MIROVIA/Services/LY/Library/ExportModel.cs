/*
 * Builds export column metadata for type T by reflection. Each readable, non-indexed public
 * property declared directly on T becomes one column, numbered from 0 in the order reflection
 * returns them. The column carries its header text, a merge flag from MergeColumnAttribute, and a
 * getter delegate used to read row values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 按实体类型生成导出列：T 自身声明的公共属性依次成列，列头取 [Description]，无则取属性名
    /// </summary>
    public class ExportModel<T>
    {
        /// <summary>
        /// 导出列
        /// </summary>
        public List<ExportColumnInfo> _columnInfos { get; }

        public ExportModel()
        {
            // DeclaredOnly drops inherited properties, so base-class fields never become columns.
            // Indexes are taken after filtering, so they stay contiguous.
            _columnInfos = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select((p, i) => new ExportColumnInfo
                {
                    ColumnIndex = i,
                    PropertyName = p.Name,
                    Description = p.GetCustomAttribute<DescriptionAttribute>()?.Description ?? p.Name,
                    IsMerge = p.GetCustomAttribute<MergeColumnAttribute>() != null,
                    PropertyGetter = o => p.GetValue(o)
                }).ToList();
        }

        /// <summary>
        /// 需要合并单元格的列序号
        /// </summary>
        public List<int> GetMergeColumnIndexes()
        {
            // Returns the zero-based positions of columns marked with MergeColumnAttribute, in
            // column order.
            return _columnInfos.Where(c => c.IsMerge).Select(c => c.ColumnIndex).ToList();
        }
    }

    /// <summary>
    /// 导出列信息
    /// </summary>
    public class ExportColumnInfo
    {
        public int ColumnIndex { get; set; }
        public string PropertyName { get; set; }
        public string Description { get; set; }
        public bool IsMerge { get; set; }
        /// <summary>
        /// Calls PropertyInfo.GetValue on the row passed in, so the row must be a T (or derived)
        /// instance.
        /// </summary>
        public Func<object, object> PropertyGetter { get; set; }
    }

    /// <summary>
    /// 标在导出实体属性上：相同分组内该列的单元格合并
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MergeColumnAttribute : Attribute
    {
    }
}
