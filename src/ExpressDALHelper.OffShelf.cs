/*
 * Takes a PDA batch of express numbers plus a remark and reads the matching rows from the
 * delivery-express view, refusing the whole batch if any row is unshelved or tied to an order
 * number. Otherwise, in one transaction, it writes one operation log per row, then clears the
 * shelf and resets the status of every listed express number. The outcome goes back in an
 * HttpResponseModel: code 0 on success, 1 with a message otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;


namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        #region 快递批量下架（PDA）

        /// <summary>
        /// 快递批量下架
        /// </summary>
        /// <returns></returns>
        public static HttpResponseModel ExpressOffShelf(BatchExpressModel batchExpressModel,UserSession userSession)
        {
            SqlConnection conn = null;
            HttpResponseModel responseModel = new HttpResponseModel();
            // Code starts as 1 (failure) and becomes 0 only after Commit, so every early return
            // and the catch report failure.
            responseModel.code = 1;

            try
            {

                // Both inputs are required; Remarks is written into every updated row. A null
                // collection throws here and lands in the catch.
                if (batchExpressModel.ExpressCollection.Count <= 0 || string.IsNullOrEmpty(batchExpressModel.Remarks))
                {
                    responseModel.msg = "快递号或者备注信息为空";
                    return responseModel;
                }
                using (conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands the list property ExpressCollection into an IN list, binding
                    // by property name from batchExpressModel.
                    string sqlRead = string.Format(@"select  Id, ExpressNO, Status,OrderNumber,ShelfNO from V_SAL_DELIVERYEXPRESS where ExpressNO IN @ExpressCollection");
                    List<ExpressModel> list = conn.Query<ExpressModel>(sqlRead,batchExpressModel).ToList();

                    if(!(list.Count>0))
                    {
                        responseModel.msg = "未搜索到快递单号，请联系管理员";
                        return responseModel;
                    }

                    // One bad row blocks all: a shelf number of exactly "" or any order number
                    // other than "" rejects the batch, e.g. one of three rows with OrderNumber
                    // "X1".
                    List<ExpressModel> expresslist = list.FindAll(x => x.ShelfNO == "" ||x.OrderNumber!="");

                    if(expresslist.Count >0)
                    {
                        responseModel.msg = "快递关联了运单,或者非上架的快递是不能下架哦。";
                        return responseModel;
                    }



                    // Query leaves the connection closed, and BeginTransaction needs it open.
                    if (conn.State == System.Data.ConnectionState.Closed)
                    {
                        conn.Open();
                    }

                    var trans = conn.BeginTransaction();


                    List<OperationLogModel> opeloglist = new List<OperationLogModel>();
                    // Each log keeps the pre-update shelf number and a JSON snapshot of the row.
                    for (int i = 0; i < list.Count; i++)
                    {
                        //操作信息
                        OperationLogModel operationlog = new OperationLogModel();
                        operationlog.UserId = userSession.UserId;
                        operationlog.BillId = list[i].Id;
                        operationlog.TableName = DBTableName.DeliveryExpress;
                        operationlog.OperateDate = DateTime.Now.ToString();
                        operationlog.OperateType = OperationLogType.ExpressOffShelf;
                        operationlog.Contents = string.Format("快递‘{0}’从货架号‘{1}’下架", list[i].ExpressNO, list[i].ShelfNO);
                        operationlog.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(list[i]);
                        operationlog.Remarks = "";
                        opeloglist.Add(operationlog);
                    }


                    // Logs and update share trans, so they commit together; a throw before Commit
                    // skips both.
                    CommonDALHelper.WriteOperateLog_E(opeloglist,conn,trans);

                    sqlRead = string.Format(@"update T_SAL_DELIVERYEXPRESS set FSTATUS='已入库',FSHELFNO='',FREMARKS=@Remarks where FEXPRESSNO IN @ExpressCollection");
                    int excnt = conn.Execute(sqlRead, batchExpressModel, trans);

                    trans.Commit();
                    responseModel.msg = "下架成功";
                    responseModel.code = 0;
                    return responseModel;

                }
            }
            catch (Exception e)
            {
                // Any exception gives code 1 with this generic message; the exception detail is
                // not returned.
                responseModel.msg = "数据库出现错误";
                return responseModel;
            }

            
        }
        #endregion
    }
}
