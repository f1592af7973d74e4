/*
 * Deletes one receivable row in T_AR_RECEIVABLE by Id. It first loads the row with its expense
 * type name, then picks a path by what the row is attached to. A waybill receivable passes a
 * waybill lock check first; a container receivable does not. Both paths use a guarded delete that
 * skips rows already linked to a statement, and they raise an error naming the expense type and
 * amount when that link is the cause. An operation log entry is written only when a row is
 * actually removed.
 */
using Dapper;
using NPOI.HPSF;
using NPOI.SS.UserModel;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Web;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {


        /// <summary>
        /// 删除应收
        /// </summary>
        /// <param name="receivableInfoModel">删除参数</param>
        /// <param name="userSession">操作人</param>
        /// <returns>成功或失败[true:成功|false:失败]</returns>
        public static bool DeleteReceivableInfo(ReceivableInfoModel receivableInfoModel, UserSession userSession)
        {

            // Stays false unless a delete removes a row; a receivable whose WayBillId and
            // ContainerId are both not positive reaches neither branch and returns false with
            // nothing deleted.
            bool result = false;

            #region     给参数赋值

            // Rejects a null, zero or negative Id before any connection is opened.
            if (receivableInfoModel.Id == null || receivableInfoModel.Id <= 0)
            {
                throw new Exception(string.Format("请传入需要删除应收的Id"));
            }
            using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {

                string Sql = "";
                if (cn.State == ConnectionState.Closed) cn.Open();

                //根据应收ID
                Sql = @"select a.FId Id,FWAYBILLID WayBillId,a.FCONTAINERID as ContainerId,
                                             b.FNAME ExpenseTypeName,a.FAMOUNT Amount from T_AR_RECEIVABLE a
                        left join T_BD_SUPPORTINFO b on a.FExpenseTypeId=b.FID where  a.FID=@Id  ";

                // The lookup decides the branch through WayBillId and ContainerId, and supplies
                // the expense type name and amount for the error message and the log;
                // QueryFirstOrDefault yields null when no row matches, which is reported as not
                // found or already deleted.
                dynamic Receivable = cn.QueryFirstOrDefault(Sql, new { Id = receivableInfoModel.Id });
                if (Receivable == null)
                {
                    throw new Exception(string.Format("所传入的应收未找到或已删除"));
                }


                if (receivableInfoModel.Id != null && receivableInfoModel.Id > 0)
                {

                    // The waybill path is tested first, so a receivable with both a positive
                    // waybill id and a positive container id is handled here. The lock check runs
                    // on the same open connection before anything is deleted.
                    if (StringHelper.ToLong(Receivable.WayBillId) > 0)
                {
                    CheckWayBillIsLock(StringHelper.ToStr(Receivable.WayBillId), cn);
                    // The not exists guard lets one statement both test for a statement link in
                    // T_AR_STATEMENTRECEIVABLE and delete, so a linked receivable is left
                    // untouched and zero rows are reported.
                    Sql = $@"delete T_AR_RECEIVABLE
                                        where FID=@Id
                                        and not exists (
                                            select 1 from T_AR_STATEMENTRECEIVABLE
                                            where FRECEIVABLEID=@Id
                                        );";
                    // Dapper binds @Id from the Id property of the passed model.
                    var iResult = cn.Execute(Sql, receivableInfoModel);
                    if (iResult <= 0)
                    {
                        // Zero affected rows can also mean the row disappeared after the lookup;
                        // only a statement link turns it into an error, and otherwise the method
                        // just returns false. The amount prints with two decimals, so 12.5 shows
                        // as 12.50.
                        if (IsReceivableLinkedToStatement(cn, receivableInfoModel.Id))
                        {
                            throw new Exception($"费用类型[{Receivable.ExpenseTypeName}]、金额[{Receivable.Amount:0.00}]已生成对账单，不能删除");
                        }
                    }
                    result = iResult > 0;

                    if (result)
                    {
                            #region 写操作日志
                            // The log entry is built only after a successful delete and written
                            // through the same connection; BillId comes from the looked-up row,
                            // not from the input.
                            OperationLogModel workReportOnlineOperationLogModel = new OperationLogModel();
                            workReportOnlineOperationLogModel.UserId = userSession.UserId;
                            workReportOnlineOperationLogModel.BillId = Receivable.Id;
                            workReportOnlineOperationLogModel.TableName = DBTableName.RECEIVABLE;
                            workReportOnlineOperationLogModel.OperateDate = DateTime.Now.ToString();
                            workReportOnlineOperationLogModel.OperateType = "删除运单应收";
                            workReportOnlineOperationLogModel.Contents = string.Format("删除运单{0}应收{1}", Receivable.WayBillId, Receivable.ExpenseTypeName);
                            workReportOnlineOperationLogModel.JsonData = JsonConvert.SerializeObject(receivableInfoModel);
                            CommonDALHelper.WriteOperateLog(workReportOnlineOperationLogModel, cn);
                            #endregion 写操作日志
                            logger.Info($"运单{receivableInfoModel.WayBillId}添加应收成功。参数：{StringUtils.JsonToString(receivableInfoModel)}");
                    }
                }
                else
                {
                    // The container path has no lock check and is reached only when the waybill id
                    // is not positive.
                    if (StringHelper.ToLong(Receivable.ContainerId) > 0)
                    {

                        Sql = $@"delete T_AR_RECEIVABLE
                                        where FID=@Id
                                        and not exists (
                                            select 1 from T_AR_STATEMENTRECEIVABLE
                                            where FRECEIVABLEID=@Id
                                        );";
                        // Same guarded delete and statement-link error as the waybill path, keyed
                        // on the input Id.
                        var iResult = cn.Execute(Sql, receivableInfoModel);
                        if (iResult <= 0)
                        {
                            if (IsReceivableLinkedToStatement(cn, receivableInfoModel.Id))
                            {
                                throw new Exception($"费用类型[{Receivable.ExpenseTypeName}]、金额[{Receivable.Amount:0.00}]已生成对账单，不能删除");
                            }
                        }
                        result = iResult > 0;

                                long containerId = StringHelper.ToLong(Receivable.ContainerId);
                                Sql = @"select count(1) from T_AR_RECEIVABLE  where  FCONTAINERID=@ContainerId;";
                                var isWayBillReceivable = cn.QueryFirstOrDefault<int>(Sql, new { ContainerId = containerId });
                                
                        if (result)
                        {
                            #region 写操作日志
                            // The container log entry is written only when the delete removed a
                            // row, and it uses the same connection as the delete.
                            OperationLogModel workReportOnlineOperationLogModel = new OperationLogModel();
                            workReportOnlineOperationLogModel.UserId = userSession.UserId;
                            workReportOnlineOperationLogModel.BillId = Receivable.Id;
                            workReportOnlineOperationLogModel.TableName = DBTableName.RECEIVABLE;
                            workReportOnlineOperationLogModel.OperateDate = DateTime.Now.ToString();
                            workReportOnlineOperationLogModel.OperateType = "删除柜子应收";
                            workReportOnlineOperationLogModel.Contents = string.Format("删除柜子{0}应收", Receivable.WayBillId, Receivable.ExpenseTypeName);
                            workReportOnlineOperationLogModel.JsonData = JsonConvert.SerializeObject(receivableInfoModel);

                            workReportOnlineOperationLogModel.Remarks = "";
                            CommonDALHelper.WriteOperateLog(workReportOnlineOperationLogModel, cn);
                            #endregion 写操作日志
                        }
                    }
                }
                    }

                #endregion 给参数赋值

            }
            
            // True only when one of the two delete paths removed the row.
            return result;
        }
    }
}
