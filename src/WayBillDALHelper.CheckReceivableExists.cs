/*
 * Rejects a receivable charge when its waybill already holds a charge of the same expense type,
 * querying existing rows with Dapper inside the caller's optional transaction. With allowSame,
 * only rows of equal amount count as conflicts. A conflict is signalled by throwing; otherwise the
 * method simply returns.
 */
using Dapper;
using System;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 验证应收是否已经存在
        /// </summary>
        /// <param name="oDbTransaction">事务</param>
        /// <returns></returns>
        private static void CheckReceivableExists(ReceivableData receivableInfoModel, SqlConnection oDapper, IDbTransaction oDbTransaction = null, bool allowSame = false)
        {
            // All matching rows are fetched, so every charge of this expense type already on the
            // waybill is compared below. The LEFT JOIN keeps a row even when no expense-type
            // name is found.
            var results = oDapper.Query(@"SELECT
	                            t1.FID AS Id,
                                t1.FAMOUNT AS Amount,
                                t3.FNAME AS ExpenseTypeName
                            FROM
	                            T_AR_RECEIVABLE t1
                                          LEFT JOIN T_BD_SUPPORTINFO t3 ON t1.FExpenseTypeId= t3.FID
                            WHERE
	                            t1.FWAYBILLID=@WayBillId and t1.FEXPENSETYPEID=@ExpenseTypeId", new { receivableInfoModel.WayBillId, receivableInfoModel.ExpenseTypeId }, oDbTransaction);
            // An empty result means no conflict and the method returns normally.
            foreach (dynamic result in results)
            {
                if (allowSame)
                {
                    // A non-zero model Id equal to the row's Id is skipped, so an edited record
                    // never clashes with itself; e.g. model Id 0, amount 50 against an existing 50
                    // throws.
                    if ((StringHelper.ToLong(receivableInfoModel.Id) == 0 || result.Id != receivableInfoModel.Id) && result.Amount == receivableInfoModel.Amount)
                    {
                        // The first conflicting row stops the check; its ExpenseTypeName can be
                        // null through the LEFT JOIN.
                        throw new Exception(string.Format("相同金额的[{0}]已存在", result.ExpenseTypeName));
                    }
                }
                else
                {
                    // Here amount is ignored, so any other row of this type conflicts.
                    if (StringHelper.ToLong(receivableInfoModel.Id) == 0 || result.Id != receivableInfoModel.Id)
                    {
                        throw new Exception(string.Format("[{0}]已存在", result.ExpenseTypeName));
                    }
                }
            }
        }
    }
}
