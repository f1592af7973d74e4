/*
 * Gives LINQ a natural string order by plugging one shared NaturalComparer into OrderBy and
 * ThenBy. The comparer splits each string into alternating digit and non-digit runs and compares
 * them pair by pair: digit runs by numeric value without parsing, other runs ordinally ignoring
 * case. If all shared runs tie, the count of runs decides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace MIROVIA.Services.LY.DAL.ToolClass
{
    public static class SortExtension
    {
        // 使用静态只读实例，线程安全
        private static readonly IComparer<string> _naturalComparer = new NaturalComparer();

        /// <summary>扩展方法：对字符串集合进行自然排序</summary>
        public static IOrderedEnumerable<string> OrderByNatural(this IEnumerable<string> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // The null check runs when the method is called, but the sort waits until the result
            // is enumerated, like any OrderBy.
            return source.OrderBy(x => x, _naturalComparer);
        }

        /// <summary>按属性键选择器进行自然排序</summary>
        public static IOrderedEnumerable<T> OrderByNatural<T>(this IEnumerable<T> source, Func<T, string> keySelector)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            return source.OrderBy(keySelector, _naturalComparer);
        }

        /// <summary>链式自然排序</summary>
        public static IOrderedEnumerable<T> ThenByNatural<T>(this IOrderedEnumerable<T> source, Func<T, string> keySelector)
        {
            return source.ThenBy(keySelector, _naturalComparer);
        }
    }
    /// <summary>
    /// 自然排序比较器
    /// 
    /// 排序规则：
    /// 1. 数字按数值大小排序（如 "文件2" < "文件10"）
    /// 2. 非数字部分不区分大小写比较
    /// </summary>
    public sealed class NaturalComparer : IComparer<string>
    {
        // 预编译正则表达式，匹配数字和非数字序列
        private static readonly Regex _regex = new Regex(@"\d+|\D+", RegexOptions.Compiled);

        public int Compare(string a, string b)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return -1;
            // Null sorts before every string, and two nulls compare equal through the reference
            // check.
            if (b == null) return 1;

            // 拆分为数字段和非数字段
            var segmentsA = _regex.Matches(a);
            var segmentsB = _regex.Matches(b);

            int minCount = Math.Min(segmentsA.Count, segmentsB.Count);

            for (int i = 0; i < minCount; i++)
            {
                var sA = segmentsA[i].Value;
                var sB = segmentsB[i].Value;

                bool aIsNum = char.IsDigit(sA[0]);
                bool bIsNum = char.IsDigit(sB[0]);

                if (aIsNum && bIsNum)
                {
                    // 数字段：先比较长度，再比较字符串
                    var trimA = sA.TrimStart('0');
                    var trimB = sB.TrimStart('0');

                    // After leading zeros are stripped, the longer digit run is the larger number,
                    // and runs of equal length compare correctly as text. For example, file2
                    // against file10 compares 1 digit with 2, so file2 comes first.
                    var cmp = trimA.Length.CompareTo(trimB.Length);
                    if (cmp != 0) return cmp;

                    cmp = string.Compare(trimA, trimB, StringComparison.Ordinal);
                    // 007 and 7 tie here, so such strings stay equal unless a later run differs.
                    if (cmp != 0) return cmp;
                }
                else
                {
                    // 非数字段：始终按不区分大小写比较
                    var cmp = string.Compare(sA, sB, StringComparison.OrdinalIgnoreCase);
                    if (cmp != 0) return cmp;
                }
            }

            // When all shared runs tie, fewer runs sort first: a1 before a1b.
            return segmentsA.Count.CompareTo(segmentsB.Count);
        }
    }

}
