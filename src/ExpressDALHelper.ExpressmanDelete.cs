/*
 * Deletes a courier's arrived express record, or sends a forecast record back to
 * waiting-for-stock. It first resolves the express Id, using the express number when no Id is
 * given, and loads the stored row. Then, in one transaction, it checks the status rule, may mark
 * the linked waybill as arrived, removes or resets the express, and writes an operation log.
 * Waybill totals and volume statistics are refreshed only after the commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
  /// <summary>
  /// 快递通知单SQL动态查询
  /// </summary>
  public partial class ExpressDALHelper
  {
    /// <summary>
    /// 快递员删除到货快递
    /// </summary>
    /// <param name="userSession">当前用户</param>
    /// <param name="expressModel">要删除的快递（Id或快递单号）</param>
    /// <returns>是否删除成功</returns>
    public static bool ExpressmanDeleteExpress(UserSession userSession, ExpressModel expressModel)
    {
      bool result = false;
      IDbTransaction tran = null;
      try
      {
        if (expressModel == null)
          throw new Exception("传入的参数不允许为空！");
        ExpressModel expressModelDb = new ExpressModel();
        // An Id that is null or below 1 counts as missing, so the express number is used to find
        // the record.
        if (expressModel.Id == null || expressModel.Id < 1)
        {
          if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
          {
            var lstExpress = QueryExpress(new ExpressModel { ExpressNO = expressModel.ExpressNO }, null);
            // The Id is taken only when the number matches exactly one record; zero or several
            // matches leave the Id unset, and the check below throws.
            if (lstExpress.Count == 1)
            {
              expressModel.Id = lstExpress[0].Id;
              expressModelDb = lstExpress[0];
            }
          }
        }
        else if (expressModel.Id != null && expressModel.Id > 0)
        {
          // When no stored row is found, the empty model is kept, so its status matches neither
          // Instock test and the full delete branch runs.
          expressModelDb = QueryExpress(new ExpressModel { Id = expressModel.Id }, null).FirstOrDefault() ?? expressModelDb;
        }
        if (expressModel.Id == null || expressModel.Id < 1)
        {
          throw new Exception("传入的参数必须包含Id！");
        }
        using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
        {
          if (conn.State == ConnectionState.Closed) conn.Open();
          tran = conn.BeginTransaction();
          #region 只有待入库且未下单的快递才可以删除
          // This returns a row only when the express is linked to a waybill, so an unlinked
          // express skips the status check.
          string sql = $@"select FID as Id,FEXPRESSNO as ExpressNO,FStatus Status,FISORDER IsOrder from T_SAL_DELIVERYEXPRESS where FID  in (select FEXPRESSID from T_SAL_WAYBILL_E where FEXPRESSID=@Id ) and  FID = @Id ;";

          List<ExpressModel> canBeDelete = conn.Query<ExpressModel>(sql, new { Id = expressModel.Id }, tran).ToList();
          if (canBeDelete != null && canBeDelete.Count > 0)
          {
            // Only the first row is checked; any status other than "待入库", or a row already marked
            // "已下单", stops the deletion before anything is changed.
            if (canBeDelete[0].Status != "待入库" || canBeDelete[0].IsOrder == "已下单")
            {
              throw new Exception($"快递单号：{expressModel.ExpressNO} 不能删除，只有待入库和已入库状态，并且未下单的快递可以删除，请检查！");
            }
          }
          #endregion
          // Lists the distinct status and waybill pairs of the other expresses that share a
          // waybill with this one. For example, two remaining Instock expresses on one waybill
          // give one row.
          sql = $@"select Distinct FStatus as Status, FWAYBILLID as WayBillId from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID where FWAYBILLID in 
                                    (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID=@ExpressId) and a.FId<>@ExpressId ";

          var listOther = conn.Query<dynamic>(sql, new { ExpressId = expressModel.Id }, tran).ToList();
          // When exactly one distinct row remains and it is Instock, the remaining expresses are
          // all in stock. The waybill then moves from NotArrived to Arrived, and a waybill in any
          // other state is left as it is.
          if (listOther != null && listOther.Count == 1 && listOther[0].Status == ExpressStatus.Instock)
          {
            sql = $@"update T_SAL_WAYBILL set FSTATUS=@Status where FId=@WayBillId and FSTATUS=@NotArrived";

            conn.Execute(sql, new { Status = WayBillStatus.Arrived, WayBillId = listOther[0].WayBillId, NotArrived = WayBillStatus.NotArrived }, tran);
          }


          //如果原来是已入库，只是预报件则改为预报未到货状态，否则删除快递及其明细
          if (expressModelDb.Status == ExpressStatus.Instock && expressModelDb.IsForecast == 1)
          {
            // A stored in-stock forecast record is kept and set back to Waitstock instead of being
            // deleted.
            conn.Execute($@"update T_SAL_DELIVERYEXPRESS set FSTATUS=@Status   where FID=@Id;"
             , new
             {
               Id = expressModel.Id,
               Status = ExpressStatus.Waitstock
             }, tran);
          }
          else
          {
            // Deletes the express row and its _P and _V child rows in the same transaction.
            conn.Execute($@"delete T_SAL_DELIVERYEXPRESS  where FID=@Id;delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;
                        delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=@Id;"
              , new
              {
                Id = expressModel.Id
              }, tran);
          }


          OperationLogModel logModel = new OperationLogModel()
          {
            UserId = userSession.UserId,
            BillId = expressModel.Id,
            TableName = DBTableName.DeliveryExpress,
            OperateDate = DateTime.Now.ToString(),
            OperateType = OperationLogType.DelExpress,
            Contents = $"删除到货快递{expressModel.ExpressNO}",
            JsonData = JsonConvert.SerializeObject(expressModel)
          };
          // The log is written on the same connection and transaction, so it is committed together
          // with the delete.
          CommonDALHelper.WriteOperateLog(logModel, conn, tran);
          tran.Commit();

          #region 修改运单汇总

          // Only the first waybill id in the list is refreshed, and only when it is positive.
          if (listOther != null && listOther.Count > 0 && (listOther[0].WayBillId != null) && listOther[0].WayBillId > 0)
          {
            WayBillDALHelper.UpdateWayBillStatistics(Convert.ToInt64(listOther[0].WayBillId));
          }
          #endregion
          result = true;
          // Runs after result is set and after the commit, so an exception here escapes even
          // though the deletion is already saved.
          UpdateExpressVolumeStatistics(Convert.ToInt64(expressModel.Id));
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
