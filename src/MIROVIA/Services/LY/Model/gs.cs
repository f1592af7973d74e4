/*
 * Single-value wrapper compared by value, so Distinct keeps one instance per Marks value.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 单个唛头（按值比较，用于 Distinct 去重）
    /// </summary>
    public class gs<T>
    {
        public gs(T marks)
        {
            Marks = marks;
        }

        /// <summary>
        /// 唛头
        /// </summary>
        public T Marks { get; }

        /// <summary>
        /// Equality and hash both defer to the default comparer on Marks, keeping equal values in
        /// the same hash bucket.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is gs<T> o && EqualityComparer<T>.Default.Equals(Marks, o.Marks);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T>.Default.GetHashCode(Marks);
        }
    }
}
