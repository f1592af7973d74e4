/*
 * Changes express-parcel records in the database: it returns a parcel to in-stock state and
 * unlinks it from its waybills, links a parcel to a customer, picks settings by company name,
 * raises a parcel's piece count from its volume rows, and counts records that share a primary id.
 * ReturnTraditionExpress and ExpresssRelateCustomer each open their own connection and run their
 * lookups, updates and operation-log write on one transaction, which they commit before returning.
 * ReturnTraditionExpress then refreshes waybill statistics after the commit. Failures are rethrown
 * to the caller rather than reported through the bool result.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 退回传统快递
        /// </summary>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static bool ReturnTraditionExpress(UserSession userSession, ExpressModel expressModel)
        {
            // Stays false until the commit succeeds, but every failure throws, so a caller that
            // gets a value back always gets true.
            bool isSucceed = false;
            IDbTransaction dbTran = null;
            try
            {
                if (expressModel == null)
                    throw new Exception("传入的参数不允许为空！");
                // Id is nullable, so null and values below 1 are both rejected before any
                // connection is opened.
                if (expressModel.Id == null || expressModel.Id < 1)
                {
                    throw new Exception("传入的参数必须包含Id！");
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    // One transaction covers the sibling query, the waybill update, the reset and
                    // the log row, so they commit or roll back together.
                    dbTran = connection.BeginTransaction();
                    // Returns the distinct status and waybill pairs of the other parcels that
                    // share a waybill with this parcel through T_SAL_WAYBILL_E. The
                    // a.FId<>@ExpressId filter leaves the parcel being returned out of the result.
                    string QueryString = string.Format(@"select Distinct FStatus as Status, FWAYBILLID as WayBillId from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID where FWAYBILLID in 
                                (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID=@ExpressId) and a.FId<>@ExpressId ");
                    var dynamicInfos = connection.Query<dynamic>(QueryString, new { ExpressId = expressModel.Id }, dbTran).ToList();
                    long wayBillId = 0; long statisticsWayBillId = 0;
                    if (dynamicInfos != null && dynamicInfos.Count > 0)
                    {
                        // The waybill taken from the first row is used after the commit to refresh
                        // statistics. It stays 0 when no other parcel shares a waybill, and then
                        // no refresh runs.
                        statisticsWayBillId = Convert.ToInt64(dynamicInfos[0].WayBillId);
                    }
                    // Because of Distinct, parcels with the same status on the same waybill
                    // collapse into one row. Example: two other parcels on waybill 500, both
                    // Instock, give one row (Instock, 500), so that waybill is updated. If one of
                    // them has another status, there are two rows and no update runs.
                    if (dynamicInfos.Count == 1 && dynamicInfos[0].Status == ExpressStatus.Instock)
                    {
                        wayBillId = Convert.ToInt64(dynamicInfos[0].WayBillId);
                        // The FSTATUS=@NotArrived condition limits the change to waybills that are
                        // still NotArrived, so a waybill already in a later status is left alone.
                        QueryString = string.Format(@"update T_SAL_WAYBILL set FSTATUS=@Status where FId=@WayBillId and FSTATUS=@NotArrived");
                        connection.Execute(QueryString, new { Status = WayBillStatus.Arrived, WayBillId = dynamicInfos[0].WayBillId, NotArrived = WayBillStatus.NotArrived }, dbTran);

                    }
                    // This runs after the sibling query because it deletes the same link rows that
                    // the query reads. It also clears FISORDER and sets the parcel back to
                    // Instock.
                    connection.Execute("update T_SAL_DELIVERYEXPRESS set FISORDER='',FStatus=@Status where FID=@Id; delete T_SAL_WAYBILL_E where FEXPRESSID=@Id;",
                        new { Id = expressModel.Id, Status = ExpressStatus.Instock }, dbTran);
                    //operationLog
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = expressModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = string.Format("退回到货快递{0}", expressModel.ExpressNO),
                        JsonData = JsonConvert.SerializeObject(expressModel)
                    }, connection, dbTran);
                    logger.Info("退回快递成功，参数：" + JsonConvert.SerializeObject(expressModel) + "运单信息：" + JsonConvert.SerializeObject(dynamicInfos));
                    // The commit comes before the statistics refresh, which takes only the waybill
                    // id and so runs outside this transaction. If the refresh throws, the return
                    // is already saved but the caller still gets the exception.
                    dbTran.Commit();
                    //如果有运单，更新运单统计信息
                    if (statisticsWayBillId > 0)
                    {
                        WayBillDALHelper.UpdateWayBillStatistics(statisticsWayBillId);
                    }
                    isSucceed = true;
                }
            }
            catch (Exception ee)
            {
                // Rethrows to the caller. Disposing the connection with an uncommitted transaction
                // rolls that transaction back.
                throw ee;
            }
            return isSucceed;
        }
       
        /// <summary>
        /// Links a parcel to an active customer, copies that customer's company onto the parcel,
        /// stamps the modifier and time, and can also set a shelf number. The change and its log
        /// row share one transaction.
        /// </summary>
        public static bool ExpresssRelateCustomer(UserSession userSession, ExpressModel expressModel)
        {
            bool isSucceed = false;
            IDbTransaction dbTran = null;
            try
            {
                // CustomerId is checked first, so a model missing both ids reports the customer
                // error.
                if (expressModel == null || expressModel.CustomerId == null || expressModel.CustomerId <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，客户编码必填! "));
                }
                if (expressModel == null || expressModel.Id == null || expressModel.Id <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，快递号必填! "));
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    dbTran = connection.BeginTransaction();
                    // Because of FFORBIDSTATUS=0, a forbidden customer is treated as missing and
                    // triggers the exception below.
                    string QueryString = string.Format(@"select FID as Id,FSALEERID as SaleerId,FCompany Company,FNAME as Name from T_BD_CUSTOMER where FID=@CustomerId and FFORBIDSTATUS=0;");
                    CustomerModel customerModel = connection.QueryFirstOrDefault<CustomerModel>(QueryString, new { CustomerId = expressModel.CustomerId }, dbTran);
                    if (customerModel == null)
                    {
                        throw new Exception(string.Format("客户{0}不存在，请检查！", expressModel.CustomerId));
                    }
                   
                    // The shelf column is added only when ShelfNO is not blank, so a blank shelf
                    // keeps the stored FSHELFNO. Example: ShelfNO "A1" puts ",FSHELFNO=@ShelfNO"
                    // after GETDATE() and before the where clause.
                    string paraSet = "";
                    if (!string.IsNullOrWhiteSpace(expressModel.ShelfNO))
                    {
                        paraSet += ",FSHELFNO=@ShelfNO";
                    }
                    QueryString = string.Format(@"update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@CustomerId,FCOMPANYID=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE(){0}
                                                        where FID = @Id; ", paraSet);
                    // The customer id written comes from the row just read, and the company comes
                    // from that customer, not from the model.
                    int updatedCount = connection.Execute(QueryString, new
                    {
                        CustomerId = customerModel.Id,
                        Id = expressModel.Id,
                        Company = customerModel.Company,
                        ModifierId = userSession.UserId,
                        ShelfNO = expressModel.ShelfNO
                    }, dbTran);
                    // When no parcel has this Id, nothing is logged, but the transaction still
                    // commits and the method returns true.
                    if (updatedCount > 0)
                    {
                        string operateContent = string.Format("快递{0}关联客户，客户名称是{1}",  expressModel.ExpressNO, expressModel.CustomerId);
                        string actionMessage = String.Empty;
                        // The shelf suffix is added to both Contents and OperateType, so the log
                        // type tells a plain link apart from a link with shelving.
                        if (!string.IsNullOrWhiteSpace(expressModel.ShelfNO))
                        {
                            operateContent += string.Format("并上架到{0}", expressModel.ShelfNO);
                            actionMessage += string.Format("并上架到{0}", expressModel.ShelfNO);
                        }
                        //写入操作日志
                        List<OperationLogModel> operations = new List<OperationLogModel>();
                        operations.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = expressModel.Id,
                            TableName = DBTableName.DeliveryExpress,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = OperationLogType.RelateCustomer + actionMessage,//绑定客户并上架
                            Contents = operateContent,
                            JsonData = JsonConvert.SerializeObject(expressModel),
                            Remarks = "",
                        });
                        // Writing the log on the same connection and transaction means it is
                        // rolled back together with the update if anything fails before the
                        // commit.
                        CommonDALHelper.WriteOperateLog(operations, connection, dbTran);

                    }
                    dbTran.Commit();
                    isSucceed = true;
                }
            }
            catch (Exception ee)
            {
                throw ee;
            }
            return isSucceed;
        }
        /// <summary>
        /// Exact, case-sensitive matches against a fixed list of five names. Null or any other name
        /// returns false.
        /// </summary>
        private static bool isAllSet2LargeParcel(string LoginCompany)
        {
            //这些公司启用了包功能：同一通道的品名分割给不同的票，每个票号有自己的实收重量和体积，但统一使用最大的那一套包
            if (LoginCompany == "集豹" || LoginCompany == "鑫宏" || LoginCompany == "鑫成" || LoginCompany == "603" || LoginCompany=="ETA")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns 2 decimal places for one company and 3 for any other name, null included.
        /// </summary>
        private static int isAllSetReservedDigits(string LoginCompany)
        {
            //体积统计保留的小数位数，2位小数~3位小数，整体误差在可接受的范围
            if (LoginCompany == "蓝翼")
            {
                return 2;
            }
            return 3;
        }
        /// <summary>
        /// Raises expressModel.PCS to the sum of the volume rows' QTY values when that sum is
        /// larger. It never lowers PCS. PCS is taken from the model or, when null, from the stored
        /// record; volume rows are taken from the model or, when it has none, from the stored
        /// record.
        /// </summary>
        private static void renewExpressQtyFromVolume(ExpressModel expressModel)
        {
            int pcsInDB = 0;
            ExpressModel expressInDB = null;
            //先读取PCS
            if (expressModel.PCS == null)
            {
                // A failed lookup is swallowed, and the known piece count then stays 0.
                try
                {
                    expressInDB = QueryExpressById(expressModel.Id, null);
                }
                catch (Exception)
                {
                }
                if (expressInDB != null && expressInDB.PCS != null)
                {
                    pcsInDB = expressInDB.PCS.Value;
                }
            }
            else
            {
                pcsInDB = expressModel.PCS.Value;
            }
            // Rows with a null QTY add nothing to the sum.
            int sumVolume = 0;
            if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
            {
                for (int i = 0; i < expressModel.VolumeCollection.Count; i++)
                {
                    if (expressModel.VolumeCollection[i].QTY == null)
                    {
                        continue;
                    }
                    else
                    {
                        sumVolume += expressModel.VolumeCollection[i].QTY.Value;
                    }
                }
            }
            else
            {
                // Stored volume rows are read only when no record was loaded above, which means
                // the model carried PCS. When PCS was null and the record was already loaded, this
                // block is skipped and sumVolume stays 0.
                if (expressInDB == null)
                {
                    try
                    {
                        expressInDB = QueryExpressById(expressModel.Id, null);
                    }
                    catch (Exception)
                    {
                    }
                    if (expressInDB != null && expressInDB.VolumeCollection != null && expressInDB.VolumeCollection.Count > 0)
                    {
                        for (int i = 0; i < expressInDB.VolumeCollection.Count; i++)
                        {
                            if (expressInDB.VolumeCollection[i].QTY == null)
                            {
                                continue;
                            }
                            else
                            {
                                sumVolume += expressInDB.VolumeCollection[i].QTY.Value;
                            }
                        }
                    }
                }
            }
            // Example: PCS 3 and QTYs 2, null and 4 give a sum of 6, so PCS becomes 6. A sum of 3
            // or less leaves PCS unchanged.
            if (sumVolume > pcsInDB)
            {
                expressModel.PCS = sumVolume;//直接覆盖数量
            }
        }
        /// <summary>
        /// Counts the parcel rows whose FPRIMARYID equals PrimaryId. The count is 0 when none
        /// match.
        /// </summary>
        public static long QueryExpresssSplitTimes(long PrimaryId)
        {
            long pieces = 0;
            try
            {
                // The connection is never opened explicitly, because Dapper opens a closed
                // connection for the query and closes it again.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string QueryString = string.Format(@"select Count(FId) from T_SAL_DELIVERYEXPRESS
                                                where FPRIMARYID=@PrimaryId ;");
                    pieces = connection.Query<long>(QueryString, new { PrimaryId = PrimaryId }).FirstOrDefault();
                }
            }
            catch (Exception ee)
            {
                // Any database error goes back to the caller, so 0 means no matching rows, never a
                // failed query.
                throw ee;
            }
            return pieces;
        }
    }
}
