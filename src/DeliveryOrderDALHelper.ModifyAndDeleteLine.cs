/*
 * Updates and deletes delivery line records in T_SAL_DELIVERLINE. Each write checks the line's
 * current row first, then commits together with an operation-log entry in one SQL transaction.
 * ModifyDeliveryLine stamps the modifier and time, recomputes total expenses, and builds its
 * UPDATE from the model. It refuses the change if the line is signed for, or if the caller's
 * modify date no longer matches the stored one. DeleteDeliveryLine allows removal only in three
 * statuses, and only while no row in T_SAL_DELIVER_LINE references the line. Failures are rethrown
 * to the caller; only the modify path logs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;
using System.Data;
using MIROVIA.Services.LY.Model;
using log4net;
using System.Net.NetworkInformation;
using log4net.Repository.Hierarchy;
using System.Runtime.CompilerServices;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 订单
    /// </summary>
    public partial class DeliveryOrderDALHelper
    {
        #region 修改路线信息
        /// <summary>
        /// 修改路线信息
        /// </summary>
        /// <param name="deliveryLineModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ModifyDeliveryLine(DeliveryLineModel deliveryLineModel, UserSession userSession)
        {
            bool res = false;
            IDbTransaction tran = null;
            try
            {
                deliveryLineModel.ModifierId = userSession.UserId;
                // Keep the caller's ModifyDate before it is overwritten with the current time; it
                // is compared with the stored modify date below, and a null value skips that
                // comparison.
                string MODIFYDATE = deliveryLineModel.ModifyDate;
                deliveryLineModel.ModifyDate = DateTime.Now.ToString();
                // A duplicate number aborts before any connection is opened, so nothing is
                // written.
                if (CommonDALHelper.JudgeDeliveryLineRepeat(deliveryLineModel.Number, deliveryLineModel.Id))
                    throw new Exception(string.Format("总单号:{0}重复，请核查！", deliveryLineModel.Number));

                // Missing price, expenses or volume count as zero. For example, price 12.5, volume
                // 3.333 and other expenses 10 give 41.6625 + 10 = 51.6625, stored as 51.66.
                decimal unitPrice = deliveryLineModel.UnitPrice == null ? 0 : deliveryLineModel.UnitPrice.Value;
                decimal otherExpenses = deliveryLineModel.OtherExpenses == null ? 0 : deliveryLineModel.OtherExpenses.Value;
                decimal volume = deliveryLineModel.Volume == null ? 0 : deliveryLineModel.Volume.Value;
                decimal totalExpenses = Math.Round(unitPrice * volume + otherExpenses, 2);
                deliveryLineModel.TotalExpenses = totalExpenses;
                // The helper turns the model into SET and WHERE clause text. Without it, or
                // without a key clause, the update cannot be built.
                SearchFormateModel model = CommonFunctionHelper.GetSearchFormate<DeliveryLineModel>(deliveryLineModel);
                if (model == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(model.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This read runs before the transaction exists (tran is still null), on a
                    // connection Dapper opens and closes by itself.
                    List<DeliveryLineModel> deliveryLines = conn.Query<DeliveryLineModel>(@"select FId as Id,FNUMBER AS Number
                                                                        ,FSTATUS Status,Convert(nvarchar, FMODIFYDATE,20) as ModifyDate from T_SAL_DELIVERLINE where FID=@Id ", new { Id = deliveryLineModel.Id }, transaction: tran).ToList();
                    if (deliveryLines != null && deliveryLines.Count > 0)
                    {
                        // A signed-for line is final and cannot be edited.
                        if (deliveryLines[0].Status == DeliveryStatus.SignFor)//已完成总单不能修改
                        {
                            throw new Exception("总单在已签收!不可修改");
                        }
                        else if (MODIFYDATE != null && MODIFYDATE != deliveryLines[0].ModifyDate)//总单数据被其他人修改
                        {
                            // The stored date is formatted with SQL style 20 (yyyy-mm-dd
                            // hh:mi:ss), so the caller must send back exactly that text for the
                            // save to pass.
                            throw new Exception("当前数据已经被其他用户修改，请重新打开页面再修改保存!");
                        }
                    }
                    else
                    {
                        throw new Exception("订单不存在!");
                    }
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // The transaction covers the update and the operation log below.
                    tran = conn.BeginTransaction();
                    // Dapper binds the clause parameters from deliveryLineModel's properties, so
                    // the generated parameter names must match them.
                    string sql = string.Format(@"Update T_SAL_DELIVERLINE set {0}
                                                                where  {1};", model.UpdateField, model.PKField);
                    conn.Execute(sql, deliveryLineModel, tran);
                    logger.Info("修改订单成功，参数：" + deliveryLineModel.JsonToString() + "操作人：" + userSession.JsonToString());
                    // res is set before the log write and the commit. If either throws, the catch
                    // rethrows, so true is only returned after a successful commit.
                    res = true;
                    List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                    // The log text uses the number read from the database, not the number in the
                    // incoming model.
                    operationLogModels.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = deliveryLineModel.Id,
                        TableName = DBTableName.Line,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改路线",
                        Contents = $"修改路线{deliveryLines[0].Number}",
                        JsonData = "",
                        Remarks = ""
                    });
                    logger.Info("修改路线成功,参数：" + deliveryLineModel.JsonToString() + "路线信息" + deliveryLines.JsonToString());
                    CommonDALHelper.WriteOperateLog_D(operationLogModels, conn, tran);
                    // Until this commit nothing is durable. An exception before it leaves the
                    // transaction uncommitted, and disposing the connection discards it.
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Info level with the full model and session, then passed
                // on to the caller.
                logger.Info("修改订单失败，错误信息：" + ex.Message + "，参数：" + deliveryLineModel.JsonToString() + "，操作人：" + userSession.JsonToString());
                throw ex;
            }
            return res;
        }
        #endregion

        #region 删除路线信息
        /// <summary>
        /// 删除路线信息
        /// </summary>
        /// <param name="deliveryLineModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool DeleteDeliveryLine(DeliveryLineModel deliveryLineModel, UserSession userSession)
        {
            bool res = false;
            IDbTransaction tran = null;
            try
            {
                // A missing model, missing id or id below 1 is rejected before any database
                // access. userSession is not checked here.
                if (deliveryLineModel == null || deliveryLineModel.Id == null || deliveryLineModel.Id < 1)
                    throw new Exception("删除内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // Here the transaction starts before the status read, so the check and the
                    // delete share it.
                    tran = conn.BeginTransaction();
                    // The subquery keeps the highest FID per FLINEID from T_SAL_DELIVER_LINE.
                    // After the left join, DeliveryId is null only when no delivery row points at
                    // this line.
                    List<V_DeliveryLineModel> deliveryLines = conn.Query<V_DeliveryLineModel>(@"select a.FId as Id,a.FNUMBER AS Number,b.Id DeliveryId
                        ,a.FSTATUS Status,Convert(nvarchar, a.FMODIFYDATE,20) as ModifyDate 
                        from T_SAL_DELIVERLINE a left join (select FLINEID,Max(FID) Id from  T_SAL_DELIVER_LINE group by FLINEID) b on a.FID=b.FLINEID where FID=@Id", new { Id = deliveryLineModel.Id }, tran).ToList();
                    if (deliveryLines != null && deliveryLines.Count > 0)
                    {
                        // Only the RouteArranged, DriverArranged and Delivery statuses allow
                        // deletion; every other status throws.
                        if (deliveryLines[0].Status != DeliveryStatus.RouteArranged && deliveryLines[0].Status != DeliveryStatus.DriverArranged
                            && deliveryLines[0].Status != DeliveryStatus.Delivery)
                        {
                            throw new Exception("总单不可删除");
                        }
                        else if (deliveryLines[0].DeliveryId != null && deliveryLines[0].DeliveryId > 0)
                        {
                            // Any linked delivery row blocks deletion, so those deliveries must be
                            // removed first.
                            throw new Exception("总单关联的派送订单未删除完!不可删除总单");
                        }
                    }
                    else
                    {
                        throw new Exception("总单不存在!");
                    }
                    string sql = string.Format(@"delete T_SAL_DELIVERLINE  where FID = @Id;");
                    int ret = conn.Execute(sql, new { Id = deliveryLineModel.Id }, tran);
                    List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                    operationLogModels.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = deliveryLineModel.Id,
                        TableName = DBTableName.Line,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除路线",
                        Contents = $"删除路线{deliveryLines[0].Number}",
                        JsonData = "",
                        Remarks = ""
                    });
                    // This message is logged before the log write and the commit, so it can appear
                    // even when the delete is later rolled back.
                    logger.Info("删除路线成功,参数：" + deliveryLineModel.JsonToString() + "路线信息" + deliveryLines.JsonToString());
                    // The log is written in the same transaction, so the delete and its log entry
                    // commit together.
                    CommonDALHelper.WriteOperateLog_D(operationLogModels, conn, tran);
                    tran.Commit();
                    // Unlike the modify path, res becomes true only after the commit succeeds.
                    res = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are passed on without being logged here.
                throw ex;
            }
            return res;
        }
        #endregion
    }
}
