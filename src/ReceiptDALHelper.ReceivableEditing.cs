using Dapper;
using System;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL.WriteOff;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ReceiptDALHelper
    {
        /// <summary>
        /// Updates one receipt row and clears its source links inside a single transaction. It
        /// refuses receipts that are audited or have a nonzero offset id, returns true only after
        /// commit, and reports any failure by throwing rather than by returning false.
        /// </summary>
        public static bool ModifyReceiptReceivable(ReceiptModel receiptModel, UserSession userSession)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                // The result supplies the SET text and the WHERE text spliced into the update
                // below; a null result or a blank key clause stops the method before any
                // connection opens.
                var search = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (search == null)
                    throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(search.PKField))
                    throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    tran = conn.BeginTransaction();

                    // 判断是否可以修改,财务信息中，是否审核，余额核销
                    string sql = "";
                    sql = string.Format(@"select FID,FAuditStatus,FOFFSETID from T_AR_RECEIPT where FId=@Id;");
                    // When no row is found, both checks are skipped and the update still runs
                    // against whatever PKField matches.
                    var receiptInfo = conn.QueryFirstOrDefault<dynamic>(sql, new { Id = receiptModel.Id }, transaction: tran);
                    if (receiptInfo != null)
                    {
                        // An audit status of 1 blocks editing until the receipt is unaudited.
                        if (receiptInfo.FAuditStatus == 1)
                        {
                            logger.Info("ModifyReceipt收款记录已审核不可修改，请反审核后再修改！" + StringUtils.JsonToString(receiptModel));
                            throw new Exception("收款记录已审核不可修改，请反审核后再修改！！");
                        }
                        // An offset id of 0 passes, while an id such as 7 rejects the edit.
                        if (StringHelper.ToLong(receiptInfo.FOFFSETID) > 0)
                        {
                            throw new Exception("余额核销的收款不能修改");
                        }
                    }

                    // 计算差异部分并记录
                    WriteOffRecordHelper.AddReceipt(receiptModel.Id, receiptModel, WriteOffRecordHelper.RecordType.ChangeReceipt, userSession.UserId, conn, tran);

                    sql = string.Format(@"Update T_AR_RECEIPT set {0}
                                                                where  {1};", search.UpdateField, search.PKField);
                    // receiptModel is the parameter object, so the placeholders in UpdateField and
                    // PKField bind to its properties by name.
                    int Line = conn.Execute(sql, receiptModel, transaction: tran);
                    // If no row matched, the link delete and the water save are skipped, yet the
                    // transaction still commits and true is returned.
                    if (Line > 0)
                    {
                        //删除源单关系
                        sql = string.Format(@"delete T_AR_RECEIVABLE_R where FRECEIPTID=@ReceiptId;");
                        // All existing links for this receipt go first; a null or empty WaterList
                        // leaves the receipt with no links.
                        var deleteLine = conn.Execute(sql, new { ReceiptId = receiptModel.Id }, transaction: tran);

                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            try
                            {
                                // Runs inside the same transaction, so a failure here means the
                                // commit below is never reached.
                                SaveAndReviewReceiptModel(receiptModel, userSession, conn, tran);
                            }
                            catch (Exception ex)
                            {

                                throw ex;
                            }
                        }
                    }
                    // Reached only when every earlier step succeeded.
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }
    }
}
