/*
 * Adds a receipt row and, in the same transaction, the per-waybill amount links that belong to it,
 * then updates the write-off status of those waybills' fees. The insert column and value lists
 * come from CommonFunctionHelper.GetSearchFormate on the model, and Dapper binds the model's
 * properties as parameters. SCOPE_IDENTITY returns the new key. The link rows and the status
 * update run only when that key is positive and WaterList has entries.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ReceiptDALHelper
    {
        /// <summary>
        /// 新增收款记录，并写入其关联的运单水单（与修改收款记录的新增逻辑相同）
        /// </summary>
        public static bool AddReceipt(ReceiptModel receiptModel, out long id)
        {
            id = 0;
            SearchFormateModel sfModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
            if (sfModel == null || string.IsNullOrWhiteSpace(sfModel.InsertField))
            {
                throw new Exception("插入内容不能为空！");
            }
            using (SqlConnection sqlConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                IDbTransaction tran = sqlConn.BeginTransaction();
                string sqlText = string.Format(@"insert T_AR_RECEIPT {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", sfModel.InsertField, sfModel.InsertValue);
                // The value read is the identity of the row just inserted in this scope, or 0 if
                // no row came back.
                id = sqlConn.QueryFirstOrDefault<int>(sqlText, receiptModel, tran);
                if (id > 0 && receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                {
                    foreach (var water in receiptModel.WaterList)
                    {
                        sqlText = @"insert T_SAL_WAYBILL_R (FWAYBILLID,FRECEIPTID,FAMOUNT)
                                                                values (@WayBillId,@ReceiptId,@Amount);";
                        sqlConn.Execute(sqlText, new { water.WayBillId, water.Amount, ReceiptId = id }, tran);
                    }
                    // Only waybills with a positive amount are switched, and a null WayBillId
                    // becomes 0. Fees that are already Complete keep their status. The customer
                    // filter limits the update to this receipt's customer.
                    var wayBillIds = receiptModel.WaterList.Where(w => w.Amount > 0).Select(i => i.WayBillId.GetValueOrDefault()).ToList();
                    sqlText = @"update T_SAL_WAYBILL_FEE set FWRITEOFFSTATUS=@WaterBill where FWAYBILLID in @Ids and FWRITEOFFSTATUS<>@Complete and FCUstomerId=@CUstomerId";
                    sqlConn.Execute(sqlText, new { Ids = wayBillIds, Complete = WriteOffStatus.Complete, WaterBill = WriteOffStatus.WaterBill, CUstomerId = receiptModel.CustomerId }, tran);
                }
                // Commit happens only after every statement has run. If an exception is thrown
                // first, the connection is disposed without a commit, so none of these writes are
                // kept.
                tran.Commit();
            }
            return id > 0;
        }
    }
}
