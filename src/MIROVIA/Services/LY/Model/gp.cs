/*
 * Three-part key compared by value, so Distinct and grouping treat instances with equal parts as
 * one.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 唛头、柜号、开单公司三元组（按值比较，用于 Distinct 去重分组）
    /// </summary>
    public class gp<T1, T2, T3>
    {
        public gp(T1 marks, T2 insideNO, T3 companyId)
        {
            Marks = marks;
            InsideNO = insideNO;
            CompanyId = companyId;
        }

        /// <summary>
        /// 唛头
        /// </summary>
        public T1 Marks { get; }

        /// <summary>
        /// 柜号
        /// </summary>
        public T2 InsideNO { get; }

        /// <summary>
        /// 开单公司ID
        /// </summary>
        public T3 CompanyId { get; }

        /// <summary>
        /// Matches only a gp of the same type arguments whose three parts are equal under the
        /// default comparer; two null parts count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is gp<T1, T2, T3> o && EqualityComparer<T1>.Default.Equals(Marks, o.Marks)
                && EqualityComparer<T2>.Default.Equals(InsideNO, o.InsideNO) && EqualityComparer<T3>.Default.Equals(CompanyId, o.CompanyId);
        }

        public override int GetHashCode()
        {
            // Multiplies by 397 and XORs in order, with null parts hashing to 0; hashes 1, 2, 3
            // give 397 XOR 2 = 399, 399*397 = 158403, 158403 XOR 3 = 158400.
            return (EqualityComparer<T1>.Default.GetHashCode(Marks) * 397 ^ EqualityComparer<T2>.Default.GetHashCode(InsideNO)) * 397
                ^ EqualityComparer<T3>.Default.GetHashCode(CompanyId);
        }
    }
}
