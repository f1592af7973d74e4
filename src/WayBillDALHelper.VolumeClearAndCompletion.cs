/*
 * Maintains waybill measurement totals and completion flags in SQL Server through Dapper. Deleting
 * one volume line or clearing all of a waybill's lines first checks that the waybill exists, is
 * not shipped and has no locking freight status. It then rebuilds the waybill's quantity, weight
 * and volume totals from the remaining lines in one transaction. After commit it refreshes goods
 * names for some login companies and the related sub-order. Completion either flags waybills
 * directly or, on the API path, turns in-stock express numbers into new completed waybills through
 * AddWayBill. Editing a product-volume line rewrites the waybill's confirmed volume and weight.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.UI.WebControls;
using Newtonsoft.Json.Linq;
using System.IO.Compression;

namespace MIROVIA.Services.LY.DAL

{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 删除体积
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillVolumeModel"></param>
        /// <returns></returns>
        public static bool DeleteWayBillVolume(UserSession userSession,WayBillVolumeModel wayBillVolumeModel)
        {
            // flag stays false unless every step below completes; a failure leaves the method by
            // rethrowing rather than by returning false.
            var flag = false;
            IDbTransaction transaction = null;
            try
            {
                // Both Ids must be positive: the line Id picks the row to delete, and the waybill
                // Id picks the totals to rebuild.
                if (wayBillVolumeModel == null || wayBillVolumeModel.Id == null || wayBillVolumeModel.Id < 1 || wayBillVolumeModel.WayBillId == null || wayBillVolumeModel.WayBillId < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }

                var strSql = "";
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
               

                    // The left join keeps waybills that have no fee row; for them the payment
                    // status comes back null, which the freight check below lets through.
                    strSql = string.Format(@"select t1.FStatus as Status,t2.FPAYMENTSTATUS PaymentStatus from T_SAL_WAYBILL t1 
                                                left join  T_SAL_WAYBILL_FEE t2 on t2.FWAYBILLID=t1.FId
                                                where t1.FID = @Id  ");
                    // The result is dynamic and read inside the transaction; when no waybill
                    // matches it is null, and the null-conditional reads then give null status
                    // strings.
                    var WayBillInfo = conn.QueryFirstOrDefault(strSql, new { Id = wayBillVolumeModel.WayBillId }, transaction);
         
                    //运单状态
                    string WayBillstatus = WayBillInfo?.Status;
                    //运费状态
                    string paymentStatus = WayBillInfo?.PaymentStatus;

                    // A null or blank status means no row was found, so missing and shipped
                    // waybills are rejected with the same message.
                    if (string.IsNullOrWhiteSpace(WayBillstatus) || WayBillstatus == WayBillStatus.Shipped)
                    {
                        throw new Exception($"运单{wayBillVolumeModel.WayBillId}不存在或运单已出货。");
                    }

                    //指定公司不验证运费状态
                    if (userSession.LoginCompany != "远帆")
                    {
                        // Deletion is allowed only when no freight status is set or the status is
                        // one of the two that still permit changes; one named login company skips
                        // this check entirely.
                        if (!string.IsNullOrWhiteSpace(paymentStatus) && paymentStatus != PaymentStatus.updatedFreight && paymentStatus != PaymentStatus.NoPaid)
                        {
                            throw new Exception($"运单{wayBillVolumeModel.WayBillId}已设置运费不可删除体积。");
                        }
                    }


                    strSql = string.Format(@"delete T_SAL_WAYBILL_V  where FID = @Id;");
                    // Removes one volume line by its own FID. The totals are then rebuilt from the
                    // lines that remain rather than adjusted by the deleted values. For the three
                    // named companies, a line flagged FISFULLVOLUME counts as one piece: lines
                    // (FQTY 5, full) and (FQTY 3, not full) give FQTY 4 there but 8 in the other
                    // branch.
                    var flag1 = conn.Execute(strSql, new { Id = wayBillVolumeModel.Id }, transaction);
                    // 更新运单装箱数量。
                    if (userSession.LoginCompany == "星桥" || userSession.LoginCompany == "恒岳" || userSession.LoginCompany == "云舟")
                    {
                        //FQTY计算逻辑变更:整体积的材积只计1件
                        conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                    from T_SAL_WAYBILL t1
                                                    where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    }
                    else
                    {
                        // Totals for all other companies. Each SUM is wrapped in ISNULL, so a
                        // waybill with no lines left gets 0. FWEIGHT and FVOLUME are converted to
                        // three decimal places, while FCUSTOMERVOLUME keeps the unconverted sum.
                        conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                    from T_SAL_WAYBILL t1
                                                    where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    }
                    // Commits before the goods-name and sub-order updates, which receive only the
                    // waybill Id and are not given this connection or transaction.
                    transaction.Commit();


                    //指定公司变更运单会变更商品名称
                    if (userSession.LoginCompany == "青禾" || userSession.LoginCompany == "锦川环球" || userSession.LoginCompany == "朗泰" || userSession.LoginCompany == "千驿" || userSession.LoginCompany == "明昇南洋" || userSession.LoginCompany == "禾岚")
                    {
                        // Runs only for six named login companies, after the volume change has
                        // been committed.
                        UpdateWayBillGoodsName(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    }


                    List<OperationLogModel> operationLogModelList = new List<OperationLogModel>();
                    // Adds a single log entry whose JsonData is the incoming model as serialized
                    // at this point.
                    operationLogModelList.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt64(wayBillVolumeModel.WayBillId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "运单删除材积信息",
                        Contents = $"运单{wayBillVolumeModel.WayBillId}删除材积信息",
                        JsonData = JsonConvert.SerializeObject(wayBillVolumeModel),
                        Remarks = ""
                    });
                    // The log is written with the same connection and transaction object used for
                    // the volume change.
                    CommonDALHelper.WriteOperateLog(operationLogModelList, conn, transaction);

                    // The sub-order update runs for every company, as the last step after the log.
                    UpdateSubOrder(Convert.ToInt64(wayBillVolumeModel.WayBillId), userSession);


                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns true only when the block above finished; otherwise the exception has already
            // left the method.
            return flag;
        }


    
        /// <summary>
        /// 清空运单体积
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillVolumeModel"></param>
        /// <returns></returns> 
        public static bool ClearWayBillVolume(UserSession userSession,WayBillVolumeModel wayBillVolumeModel)
        {
            var flag = false;
            IDbTransaction transaction = null;
            try
            {
                // Only the waybill Id is required, because every volume line of that waybill is
                // removed.
                if (wayBillVolumeModel == null || wayBillVolumeModel.WayBillId == null || wayBillVolumeModel.WayBillId < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }

                var strSql = "";
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
               

                    strSql = string.Format(@"select t1.FStatus as Status,t2.FPAYMENTSTATUS PaymentStatus from T_SAL_WAYBILL t1 
                                                left join  T_SAL_WAYBILL_FEE t2 on t2.FWAYBILLID=t1.FId
                                                where t1.FID = @Id  ");
                    var WayBillInfo = conn.QueryFirstOrDefault(strSql, new { Id = wayBillVolumeModel.WayBillId }, transaction);

                    //运单状态
                    string WayBillstatus = WayBillInfo?.Status;
                    //运费状态
                    string paymentStatus = WayBillInfo?.PaymentStatus;

                    if (string.IsNullOrWhiteSpace(WayBillstatus) || WayBillstatus == WayBillStatus.Shipped)
                    {
                        throw new Exception($"运单{wayBillVolumeModel.WayBillId}不存在或运单已出货。");
                    }

                    // Unlike in DeleteWayBillVolume, this freight-status check applies to every
                    // login company, with no exemption.
                    if (!string.IsNullOrWhiteSpace(paymentStatus) && paymentStatus != PaymentStatus.updatedFreight && paymentStatus != PaymentStatus.NoPaid)
                    {
                        throw new Exception($"运单{wayBillVolumeModel.WayBillId}已设置运费不可删除体积。");
                    }


                    // Deletes by FWayBillId, so all volume lines of the waybill go. A waybill with
                    // no lines simply deletes zero rows and carries on.
                    strSql = string.Format(@"delete T_SAL_WAYBILL_V  where FWayBillId = @Id;");
                    var flag1 = conn.Execute(strSql, new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    // 更新运单装箱数量。
                    if (userSession.LoginCompany == "星桥" || userSession.LoginCompany == "恒岳"  || userSession.LoginCompany == "云舟")
                    {
                        //FQTY计算逻辑变更:整体积的材积只计1件
                        conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                    from T_SAL_WAYBILL t1
                                                    where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    }
                    else
                    {
                        // With no lines left, every subquery returns NULL and ISNULL sets FQTY,
                        // FWEIGHT, FVOLUME and FCUSTOMERVOLUME to 0; the company-specific branch
                        // gives the same zeros.
                        conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                    from T_SAL_WAYBILL t1
                                                    where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    }

                    // Commits before the goods-name and sub-order updates. No operation log entry
                    // is written on this path.
                    transaction.Commit();

                    //指定公司变更运单会变更商品名称
                    if (userSession.LoginCompany == "青禾" || userSession.LoginCompany == "锦川环球" || userSession.LoginCompany == "朗泰" || userSession.LoginCompany == "千驿" || userSession.LoginCompany == "明昇南洋" || userSession.LoginCompany == "禾岚")
                    {
                        UpdateWayBillGoodsName(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    }


                    // Runs for every company after commit and receives only the waybill Id.
                    UpdateSubOrder(Convert.ToInt64(wayBillVolumeModel.WayBillId), userSession);


                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

     
        /// <summary>
        /// 完成运单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool UpdateCompleteWayBill(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            var flag = false;
            try
            {
                // A null model or an empty IdCollection is rejected before any database work.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Sets FISCOMPLETE to whatever Status the caller sends, so the same statement
                    // can set or clear completion, and stamps the modifier and modify date. Dapper
                    // expands @Ids into one parameter per element of the collection.
                    var updateField = $@"Update T_SAL_WAYBILL set FISCOMPLETE=@ForbidStatus
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;";



                    // There is no explicit Open and no transaction: Dapper opens the closed
                    // connection for this one statement and closes it again afterwards.
                    var result = conn.Execute(updateField, new { ForbidderId = userSession.UserId, forbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection }, null);
                    // True when at least one listed waybill was updated; Ids that match no row are
                    // ignored without error.
                    flag = result > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }


        /// <summary>
        /// 接口完成运单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool UpdateCompleteWayBillByApi(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            var flag = false;
            try
            {
                // Here IdCollection holds express numbers, not waybill Ids; they are matched
                // against FEXPRESSNO below.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("运单号不允许为空！");

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Logs the full request and session before any check runs.
                    logger.Info("捷远UpdateCompleteWayBillByApi截单,参数" + JsonConvert.SerializeObject(forbiddenModel) + "，操作人：" + JsonConvert.SerializeObject(userSession));
                    //获取接口过来的所有单号信息
                    var expressInfoListSql = $@" select FId Id, FEXPRESSNO ExpressNo, FCOMPANYID CompanyId,FSTOCKID StockId,FCUSTOMERID CustomerId
                                    ,FMARKS Marks,FSTATUS Status,FISORDER IsOrder,FGOODSNATUREID GoodsNatureId,FREMARKS Remarks
                                        from T_SAL_DELIVERYEXPRESS   where FEXPRESSNO in @Numbers;";
                    // The buffered query (last argument true) loads the whole result into memory
                    // before the checks below.
                    var expressList = conn.Query<ExpressModel>(expressInfoListSql, new { Numbers = forbiddenModel.IdCollection }, null, true).ToList();

                    //单号为0的抛出错误
                    if (expressList == null || expressList.Count <= 0)
                    {
                        throw new Exception("以下单号不存在：" + string.Join(", ", forbiddenModel.IdCollection));
                    }

                    // 获取查询到的单号列表
                    var foundNumbers = expressList.Select(s => s.ExpressNO).ToList();

                    // 过滤出在forbiddenModel.IdCollection中但不在foundNumbers中的单号列表
                    var notfoundNumbers = forbiddenModel.IdCollection.Except(foundNumbers).ToList();

                    //有不存在的单号抛出错误
                    if (notfoundNumbers.Count>0)
                    {
                        // Except compares strings exactly and drops duplicates: requesting A, B
                        // and C when only A and C exist reports B. The earlier zero-rows check
                        // gives the same message when nothing matched at all.
                        throw new Exception("以下单号不存在：" + string.Join(", ", notfoundNumbers));
                    }

                    // Both lists are filled from all found rows before any error is raised, so
                    // each message names every offending number. The already-cut-off error is
                    // reported before the not-in-stock one.
                    List<string> AlreadyForbidExpressList = new List<string>();
                    List<string> notInstockExpressList = new List<string>();
                    //验证单号是不是已经截单了
                    foreach (ExpressModel item in expressList)
                    {
                        // An IsOrder value equal to ApplyforShipment marks a number already used
                        // for a shipment request.
                        if (item.IsOrder == ExpressStatus.ApplyforShipment)
                        {
                            AlreadyForbidExpressList.Add(item.ExpressNO);
                        }


                        //过滤只有已入库的单号操作
                        if (item.Status != ExpressStatus.Instock)
                        {
                            // Any status other than Instock is rejected, whatever that status is.
                            notInstockExpressList.Add(item.ExpressNO);
                        }


                    }


                    if (AlreadyForbidExpressList!=null && AlreadyForbidExpressList.Count>0)
                    {
                        throw new Exception("以下单号已截单：" + string.Join(", ", AlreadyForbidExpressList));
                    }


                    if (notInstockExpressList != null && notInstockExpressList.Count > 0)
                    {
                        throw new Exception("以下单号不是已入库状态：" + string.Join(", ", notInstockExpressList));
                    }




                    //根据客户+仓库分组
                    var list = expressList.GroupBy(p => new { p.CustomerId, p.StockId,p.Remarks })
                                .Select(g => new
                                {
                                    Key = g.Key,
                                    Items = g.ToList()
                                }).ToList();

                    // Rows are grouped by customer, stock and remarks, so one waybill is created
                    // per distinct combination; numbers that differ only in remarks end up on
                    // separate waybills.
                    foreach (var x in list)
                    {
                        WayBillModel WayBill = new WayBillModel();
                        // Header fields come from the group's first item. Customer, stock and
                        // remarks are equal across the group by construction, but company and
                        // goods nature are taken from that item even if other items differ.
                        WayBill.CustomerId = x.Items[0].CustomerId;
                        WayBill.CompanyId = x.Items[0].CompanyId;
                        WayBill.STOCKID = x.Items[0].StockId;
                        WayBill.GoodsNatureId = x.Items[0].GoodsNatureId;
                        WayBill.Marks = x.Items[0].Remarks;
                        // Port and shipping-method Ids are looked up in the support-info cache by
                        // number code, and the shipping channel is a fixed Id.
                        WayBill.PortId = CommonCache.GetSupportInfoBySupportInfoNumber("MY").Id;//物流-马来
                        WayBill.ShippingMethodId = CommonCache.GetSupportInfoBySupportInfoNumber("DB").Id;
                        WayBill.ShippingChannelId = 2;

                        List<WayBillExpressModel> WayBillExpressList = new List<WayBillExpressModel>();
                        foreach (var item in x.Items)
                        {
                            WayBillExpressList.Add(new WayBillExpressModel()
                            {
                                ExpressId = item.Id,
                                ExpressNO = item.ExpressNO
                            });
                        }

                        WayBill.ExpressCollection = WayBillExpressList;
                        // Each new waybill is created already waiting for shipment and already
                        // marked complete.
                        WayBill.Status = "待出货";
                        WayBill.IsComplete = "1";

                        logger.Info("捷远UpdateCompleteWayBillByApi截单添加运单开始" + JsonConvert.SerializeObject(WayBill) + "，操作人：" + JsonConvert.SerializeObject(userSession));
                         // flag is overwritten on each pass, so the method returns the result of
                         // the last group's AddWayBill. AddWayBill is called without this
                         // connection or any transaction.
                         flag = AddWayBill(userSession, WayBill);
                       
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached only when every group was processed without an exception.
            return flag;
        }


        #region "产品体积"

        /// <summary>
		/// 修改运单产品体积
		/// </summary>
		/// <param name="wayBillVolumeModel"></param>
		/// <returns></returns>
		public static bool ModifyWayBillCVolume(WayBillVolumeModel wayBillVolumeModel)
        {
            var flag = false;
            IDbTransaction transaction = null;
            try
            {
                // A positive line Id is required because it identifies the product-volume row to
                // update.
                if (wayBillVolumeModel == null || wayBillVolumeModel.Id == null || wayBillVolumeModel.Id <= 0)
                {
                    throw new Exception(string.Format($"传入的参数不可为空 "));
                }

                if (wayBillVolumeModel.WayBillId == null || wayBillVolumeModel.WayBillId <= 0)
                {
                    throw new Exception(string.Format($"运单号不可为空 "));
                }

                // GetSearchFormate derives from the model the SET list and the primary-key WHERE
                // condition that are spliced into the statement below.
                var enumConverter = CommonFunctionHelper.GetSearchFormate(wayBillVolumeModel);
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();

                    var updateSql =
                                $@"update T_SAL_WAYBILL_CV set {enumConverter.UpdateField}
                                                                where {enumConverter.PKField};";

                    // The model itself is the parameter object, so its property values fill the
                    // placeholders in those fragments.
                    var result = conn.Execute(updateSql, wayBillVolumeModel, transaction);

                    // Recomputes confirmed volume and weight on the waybill from all its
                    // product-volume lines, converted to three decimals, or 0 when there are none.
                    // For example, lines with FVOLUME 1.2 and 0.35 give FCONFIRMVOLUME 1.550.
                    conn.Execute(@"update t1 set FCONFIRMVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_CV e where e.FWAYBILLID=t1.FID),0),
                                        FCONFIRMWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_CV e where e.FWAYBILLID=t1.FID),0)
                                                     from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    // Both updates commit together. flag reports that the block completed, not how
                    // many rows changed.
                    transaction.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        #endregion
    }
}
