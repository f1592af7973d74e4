/*
 * Static Dapper data-access methods for group-shipping records (T_SAL_GROUP) and the waybills,
 * parcels and logs tied to them. ModifyGroup rewrites one group after an overlap check on its
 * channel and dates. ModifyGroupStatus moves a batch of groups through their status sequence; on
 * truncation it turns each group's in-stock parcels into one waybill per customer, and
 * UpdateGroupWaybillInfo links the parcels, marks them as ordered, copies their product lines and
 * logs each link. JoinWaybillGroup merges a customer's parcels into the waybill for an open group,
 * or creates one. DelGroup removes a group owned by its creator together with its in-group
 * waybills; ModifyGroup, ModifyGroupStatus and DelGroup each commit one transaction only after
 * every step succeeds.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单连接类
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 修改拼团信息
        /// </summary>
        /// <param name="groupModel"></param>
        /// <returns></returns>
        public static bool ModifyGroup(GroupModel groupModel)
        {
            // Result flag; it ends up true whenever the commit is reached, so callers learn about
            // failures only through exceptions.
            bool flag = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                if (groupModel == null)
                {
                    throw new Exception($"传入的参数不可为空 ");
                }
                // The returned UpdateField and PKField are spliced into the UPDATE below as its
                // SET list and WHERE condition, and groupModel supplies their parameter values.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(groupModel);
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A newly constructed connection is closed, so this opens it before the
                    // transaction can start.
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    // Every later command passes this transaction, so the overlap check, the group
                    // update and the waybill update commit together or not at all.
                    oDbTransaction = oDapper.BeginTransaction();
                    // Counts other groups (FID <> @Id) on the same channel that are still
                    // untruncated and whose period contains the new BegDate or the new EndDate,
                    // or lies inside the new period.
                    // For example, an existing group running 1–10 blocks a new period of 5–15,
                    // because 5 falls inside it. The channel is read from the stored row, not from
                    // groupModel.
                    string strSqlWhere = $@"select count(1) from T_SAL_GROUP   where FSTATUS='{GroupStatus.Untruncated}' and 
                    FSHIPPINGCHANNELID=(select FSHIPPINGCHANNELID from T_SAL_GROUP where FID=@Id) 
                    and((FBEGDATE<=@BegDate and FENDDATE>=@BegDate) or  (FBEGDATE<=@EndDate and FENDDATE>=@EndDate) or (FBEGDATE>=@BegDate and FENDDATE<=@EndDate)) and FID <>@Id ";
                    var num = oDapper.QueryFirstOrDefault<long>(strSqlWhere, new { Id = groupModel.Id, BegDate = groupModel.BegDate, EndDate = groupModel.EndDate }, transaction: oDbTransaction);
                    // Any single overlapping group rejects the whole change before anything is
                    // written.
                    if (num > 0)
                    {
                        throw new Exception($"在{groupModel.BegDate}到{groupModel.EndDate}这个期间，该渠道还有未结束的拼团！");
                    }

                    var strsql = $@"Update T_SAL_GROUP set {searchFormateModel.UpdateField}
                                                                where  {searchFormateModel.PKField};";
                    // groupModel is the parameter object, so its properties fill the parameters
                    // named in the SET and WHERE fragments.
                    var result = oDapper.Execute(strsql, groupModel, oDbTransaction);
                    flag = result > 0;
                    if (flag)
                    {
                        // Only a change to the finished status cascades. Waybills of this group
                        // whose status equals GroupStatus.InGroup are moved to NotArrived, and
                        // other waybills are left as they are.
                        if (groupModel.Status == GroupStatus.GroupFinish)
                        {

                            strsql = $@"Update T_SAL_WAYBILL set FSTATUS=@Status where FGROUPID = @Id and FSTATUS=@InGroup";
                            oDapper.Execute(strsql, new { Status = WayBillStatus.NotArrived, Id = groupModel.Id, InGroup = GroupStatus.InGroup }, oDbTransaction);
                        }
                    }
                    // Commit happens even when the update matched no row, and flag is then forced
                    // to true regardless of the update count.
                    oDbTransaction.Commit();
                    flag = true;
                }


            }
            catch (Exception ex)
            {
                // Rethrows to the caller; the connection is disposed by the using block without a
                // commit, so nothing from this call is saved.
                throw ex;
            }
            return flag;
        }
        /// <summary>
        /// 拼团截团
        /// </summary>
        /// <param name="groupModel"></param>
        /// <returns></returns>
        public static bool ModifyGroupStatus(GroupModel groupModel)
        {
            // Unlike ModifyGroup there is no try/catch, so every validation exception propagates
            // directly and the uncommitted transaction is dropped with the connection.
            bool flag = false;
            IDbTransaction oDbTransaction = null;
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                oDbTransaction = oDapper.BeginTransaction();
                string strSqlWhere = "";
                // Groups are read before the status update, so group.Status in the loop holds the
                // old status that the transition checks below compare against.
                strSqlWhere = string.Format(@"select * from V_SAL_GROUP where Id in @Ids");
                // Dapper expands the IdCollection list into the IN clause; the list is buffered so
                // the same transaction can run further commands while iterating.
                var groups = oDapper.Query<GroupModel>(strSqlWhere, new { Ids = groupModel.IdCollection }, transaction: oDbTransaction, buffered: true).ToList();
                var strsql = $@"update T_SAL_GROUP set FSTATUS=@Status where FID in @Ids;";
                // The new status is written to all requested groups first; a failed check on any
                // one group later throws before Commit, discarding the whole batch.
                var result = oDapper.Execute(strsql, new { Status = groupModel.Status, Ids = groupModel.IdCollection }, oDbTransaction);
                // If no group row was updated, the per-group work is skipped but the method still
                // commits and returns true.
                if (result > 0)
                {
                    for (int i = 0; i < groups.Count; i++)
                    {
                        GroupModel group = groups[i];
                        // Truncation is allowed only from Untruncated, so an already truncated
                        // group in the batch blocks the whole request.
                        if (groupModel.Status == GroupStatus.Truncated)
                        {
                            if (group.Status != GroupStatus.Untruncated)
                            {
                                throw new Exception($"拼团{group.Name}已截团不可重复截团");
                            }
                            // One waybill template per group: address, channel and port come from
                            // the group, and only the customer-specific fields are swapped as the
                            // parcel loop moves from customer to customer.
                            WayBillModel waybillModel = new WayBillModel();
                            waybillModel.ShippingChannelId = group.ShippingChannelId;
                            waybillModel.ChannelSupplierId = group.ChannelSupplierId;
                            waybillModel.Consignees = group.Contact;
                            waybillModel.Tel = group.Tel;
                            waybillModel.Address = group.Addr;
                            waybillModel.Postcode = group.Postcode;
                            waybillModel.PortId = group.PortId;
                            waybillModel.GroupId = group.Id;
                            waybillModel.State = group.State;
                            waybillModel.City = group.City;
                            waybillModel.Area = group.Area;
                            waybillModel.ShippingMethodId = group.ShippingMethodId;
                            waybillModel.Status = WayBillStatus.Arrived;
                            waybillModel.OrderType = "拼团运单";
                            waybillModel.CreaterId = groupModel.CreaterId;
                            waybillModel.StorageDate = DateTime.Now.ToString();
                            waybillModel.CreateDate = DateTime.Now.ToString();
                            #region 快递和物流的判断 
                            // Parcels are ordered by customer id so that each customer's parcels
                            // are adjacent; the grouping loop below depends on this order.
                            strsql = $@"select a.FID as Id,a.FStatus Status,a.FCustomerId CustomerId,a.FIsOrder IsOrder,b.FCOMPANY as CompanyId,FSALEERID as SaleerId,b.FNumber as Marks from T_SAL_DeliveryExpress a
                                                        left join T_BD_CUSTOMER b on b.FId=a.FCustomerId
                                                        where FGROUPID=@GroupId order by a.FCustomerId";
                            var groupExpresses = oDapper.Query<ExpressModel>(strsql, new { GroupId = group.Id },transaction: oDbTransaction, buffered: true).ToList();
                            #region 快递延滞
                            // Parcels still waiting for stock and not yet applied for shipment are
                            // only flagged as delayed; they get no waybill in this truncation.
                            var delayExpress = groupExpresses.Where(item => item.Status == ExpressStatus.Waitstock && item.IsOrder != ExpressStatus.ApplyforShipment).ToList();
                            if (delayExpress != null && delayExpress.Count > 0)
                            {
                                // A null parcel id becomes 0 here.
                                var Ids = delayExpress.Select(e => e.Id.GetValueOrDefault()).ToList();
                                strsql = $"update T_SAL_DeliveryExpress set FISDelay=1 where FID in @Ids";
                                oDapper.Execute(strsql, new { Ids = Ids }, oDbTransaction);
                            }

                            #endregion  
                            // Only in-stock parcels not yet applied for shipment become waybill
                            // contents.
                            var express = groupExpresses.Where(item => item.Status == ExpressStatus.Instock  && item.IsOrder != ExpressStatus.ApplyforShipment).ToList();
                            // With no eligible parcel, the group cannot be truncated: the inputs
                            // are logged and the exception aborts the whole batch.
                            if (express != null && express.Count > 0)
                            {
                                var lstWaybillExpress = new List<WayBillExpressModel>();
                                var waybillExpressModel = new WayBillExpressModel();
                                // The first customer's waybill is built from the first eligible
                                // parcel; marks are trimmed and upper-cased before storage.
                                waybillModel.CustomerId = express[0].CustomerId;
                                waybillModel.Marks = express[0].Marks.Trim().ToUpper();
                                waybillModel.SalerId = express[0].SaleerId;
                                waybillModel.CompanyId = express[0].CompanyId;
                                // The insert and SELECT SCOPE_IDENTITY() run as one batch,
                                // returning the new waybill's identity as wResult.
                                strsql = $@"insert into T_SAL_WAYBILL (FCUSTOMERID,FSHIPPINGCHANNELID,FConsignees,FTel,FAddress,FPostcode,FPortId,FGroupId,FState,FCity,FArea,FShippingMethodId
                                                        ,FStatus,FOrderType,FCreaterId,FStorageDate,FCreateDate,FSalerId,FCompanyId,FMARKS,FChannelSupplierId)
                                                            values (@CustomerId,@ShippingChannelId,@Consignees,@Tel,@Address,@Postcode,@PortId,@GroupId,@State,@City,@Area,@ShippingMethodId
                                                                    ,@Status,@OrderType,@CreaterId,@StorageDate,@CreateDate,@SalerId,@CompanyId,@Marks,@ChannelSupplierId);SELECT SCOPE_IDENTITY();";
                                var wResult = oDapper.QueryFirstOrDefault<int>(strsql, waybillModel, transaction: oDbTransaction);
                                flag = result > 0;
                                // Fees are added and FNUMBER is set to the new FID only when an id
                                // came back; parcels are still linked to wResult either way.
                                if (wResult > 0)
                                {
                                    waybillModel.Id = wResult;
                                    AddWaybillFee(waybillModel, oDbTransaction, oDapper);
                                    oDapper.Execute($@"Update T_SAL_WAYBILL set FNUMBER=FID  where FID=@Id ;", new { Id = wResult }, oDbTransaction);
                                }
                                // Walks the sorted parcels, collecting each customer's parcels and
                                // flushing them when the customer changes or the list ends.
                                // Example: customers A, A, B give j=0 and j=1 added to A's list;
                                // j=2 flushes both to A's waybill, inserts B's waybill, starts B's
                                // list and, being last, flushes it.
                                for (int j = 0; j < express.Count; j++)
                                {
                                    ExpressModel expressInfo = express[j];
                                    if (expressInfo.CustomerId == waybillModel.CustomerId)
                                    {
                                        // Only parcels whose IsOrder is blank are linked; other
                                        // parcels that passed the filter still decide which
                                        // customer is current.
                                        if(expressInfo.Status == ExpressStatus.Instock && string.IsNullOrWhiteSpace(expressInfo.IsOrder))
                                        lstWaybillExpress.Add(new WayBillExpressModel() { ExpressId = expressInfo.Id, WayBillId = wResult});
                                        // The last parcel ends the walk, so the pending list for
                                        // the current customer is written here.
                                        if (j == express.Count -1 ) UpdateGroupWaybillInfo(oDapper, waybillModel, lstWaybillExpress, expressInfo, wResult, oDbTransaction);
                                    }
                                    else if (express[j].CustomerId != waybillModel.CustomerId)
                                    {
                                        // The flush uses the previous customer's model and waybill
                                        // id, because the model is switched to the new customer
                                        // only after this call.
                                        UpdateGroupWaybillInfo(oDapper, waybillModel, lstWaybillExpress, expressInfo, wResult, oDbTransaction); 
                                        waybillModel.CustomerId = expressInfo.CustomerId;
                                        waybillModel.Marks = expressInfo.Marks.Trim().ToUpper();
                                        waybillModel.SalerId = expressInfo.SaleerId;
                                        waybillModel.CompanyId = expressInfo.CompanyId;
                                        strsql = $@"insert into T_SAL_WAYBILL (FCUSTOMERID,FSHIPPINGCHANNELID,FConsignees,FTel,FAddress,FPostcode,FPortId,FGroupId,FState,FCity,FArea,FShippingMethodId
                                                        ,FStatus,FOrderType,FCreaterId,FStorageDate,FCreateDate,FSalerId,FCompanyId,FMARKS,FChannelSupplierId)
                                                            values (@CustomerId,@ShippingChannelId,@Consignees,@Tel,@Address,@Postcode,@PortId,@GroupId,@State,@City,@Area,@ShippingMethodId
                                                                    ,@Status,@OrderType,@CreaterId,@StorageDate,@CreateDate,@SalerId,@CompanyId,@Marks,@ChannelSupplierId);SELECT SCOPE_IDENTITY();";
                                        // wResult now holds the new customer's waybill id, which
                                        // later links in this loop use.
                                        wResult = oDapper.QueryFirstOrDefault<int>(strsql, waybillModel, transaction: oDbTransaction);
                                        if (wResult > 0)
                                        {
                                            waybillModel.Id = wResult;
                                            AddWaybillFee(waybillModel, oDbTransaction, oDapper);
                                            oDapper.Execute($@"Update T_SAL_WAYBILL set FNUMBER=FID  where FID=@Id ;", new { Id = wResult }, oDbTransaction);
                                        }
                                        // A fresh list for the new customer, so the previous
                                        // customer's links are not written twice.
                                        lstWaybillExpress = new List<WayBillExpressModel>();
                                        if(expressInfo.Status == ExpressStatus.Instock && string.IsNullOrWhiteSpace(expressInfo.IsOrder))
                                        lstWaybillExpress.Add(new WayBillExpressModel() { ExpressId = expressInfo.Id, WayBillId = wResult });
                                        if (j == express.Count - 1) UpdateGroupWaybillInfo(oDapper, waybillModel, lstWaybillExpress, expressInfo, wResult, oDbTransaction);
                                    }
                                }
                               
                            }
                            else
                            {
                                // Logs the request, every parcel in the group and the eligible
                                // subset before refusing the truncation.
                                logger.Error("拼团修改状态失败！传入的拼团信息：" + JsonConvert.SerializeObject(groupModel) + "\n 加入拼团快递信息："+JsonConvert.SerializeObject(groupExpresses) + "\n 可以加入拼团的快递信息 "+ JsonConvert.SerializeObject(express));
                                throw new Exception("拼团的快递都未入库或者拼团未加入快递，不可截团");
                            }
                                // Reached only after the waybills for this group were created.
                                logger.Info("拼团修改状态成功！拼团参数：" + JsonConvert.SerializeObject(groupModel) + "\n 加入拼团快递信息：" + JsonConvert.SerializeObject(groupExpresses) + "\n 可以加入拼团的快递信息 " + JsonConvert.SerializeObject(express));
                            #endregion
                        }
                        else if (groupModel.Status == GroupStatus.OutOfWarehouse)
                        {
                            // OutOfWarehouse is allowed only from Truncated; apart from the status
                            // update above, nothing else changes.
                            if(group.Status != GroupStatus.Truncated)
                            {
                                throw new Exception($"拼团{group.Name}未截团不可改状态为已出仓");
                            }
                            //do nothing
                        }
                        else if (groupModel.Status == GroupStatus.SignedIn)
                        {
                            // SignedIn is allowed only from OutOfWarehouse. Statuses other than
                            // the three handled here pass with no transition check.
                            if(group.Status !=GroupStatus.OutOfWarehouse)
                            {
                                throw new Exception($"拼团{group.Name}未截团不可改状态为已签收");
                            }
                            //do nothing
                        }
                    }
                }
                // A single commit covers every group in the batch, its delay flags, waybills,
                // fees, links and detail lines.
                oDbTransaction.Commit();
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Writes everything that ties one waybill (wResult) to the parcels in lstWaybillExpress,
        /// all on the caller's connection and transaction.
        /// </summary>
        private static void UpdateGroupWaybillInfo(SqlConnection oDapper,WayBillModel wayBillModel, List<WayBillExpressModel> lstWaybillExpress, ExpressModel express, int wResult, IDbTransaction oDbTransaction)
        {
            // Given a list, Dapper runs the insert once per element, so each parcel gets one link
            // row; an empty list inserts nothing.
            oDapper.Execute($@"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID)
                                                            values(@WayBillId,@ExpressId)", lstWaybillExpress, transaction: oDbTransaction);
            var ids = lstWaybillExpress.Select(Exp => Exp.ExpressId.GetValueOrDefault()).ToList();

            // Marking the parcels as applied for shipment keeps the filters in ModifyGroupStatus
            // from putting them on another waybill later.
            oDapper.Execute($@"update T_SAL_DELIVERYEXPRESS set FISORDER=@Status where FID in @Ids;", new { Status = ExpressStatus.ApplyforShipment, Ids = ids }, oDbTransaction);

            // Copies product lines of every parcel linked to this waybill into waybill detail
            // lines. The amount is unit price × quantity (for example 3 × 2.5 = 7.5), the currency
            // is the T_BD_CURRENCY row named '人民币', the exchange rate is 1, the English declared
            // name is 'others' and the out quantity is 1.
            oDapper.Execute($@"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY) 
                                            select b.FWAYBILLID,a.FPRODUCTNAME,a.FQTY,a.FUNITPRICE,(a.FUNITPRICE*a.FQTY)as FAmount,c.FId as  FCURRENCYID,1 as FEXCHANGERATE,
                                            'others' as FDeclareEnName ,1 as FOutQTY
                                            from T_BD_CURRENCY c, T_SAL_DELIVERYEXPRESS_P a 
                                            left join T_SAL_WAYBILL_E b on b.FEXPRESSID=A.FEXPRESSID
                                                WHERE b.FWAYBILLID=@Id and c.FNAME='人民币'
                                                            ", new { Id = wResult }, transaction: oDbTransaction);
       
            // One operation-log entry per linked parcel, with the waybill model serialized as JSON
            // data.
            foreach (var waybillEx in lstWaybillExpress)
            {
               // The list is rebuilt on each pass, so each write call below gets exactly one
               // entry.
               var operationLogModels = new List<OperationLogModel>();
                operationLogModels.Add(new OperationLogModel()
                {
                    UserId = wayBillModel.CreaterId,
                    BillId = waybillEx.ExpressId,
                    TableName = DBTableName.DeliveryExpress,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = OperationLogType.OrderPlaced,
                    Contents = $"UpdateGroupWaybillInfo快递下单到运单{waybillEx.WayBillId}",
                    JsonData = JsonConvert.SerializeObject(wayBillModel),
                    Remarks = "", //可有可无,
                });
                // Statistics are recomputed from the waybill id alone, not the open connection or
                // transaction, and once for every parcel, so a waybill with three parcels is
                // recomputed three times.
                UpdateWayBillStatistics(Convert.ToInt64(waybillEx.WayBillId));
                CommonDALHelper.WriteOperateLog_E(operationLogModels, oDapper);
                logger.Info(JsonConvert.SerializeObject(operationLogModels));
            }
        }

        /// <summary>
        ///输入拼团中的拼团号
        ///1.新建运单（不要以拼团吊关键词） 2.把“拼团中”运单里的数据给放到新建运单 3 并且删除拼团中运单之前的老数据 4 把拼团中运单的状态改成拼团运单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillGroupModel"></param>
        /// <returns></returns>
        public static bool JoinWaybillGroup(UserSession userSession, GroupModel wayBillGroupModel)
        {
            // Runs without a transaction: each query and the final add or modify stand on their
            // own.
            bool flag = false;
            string strSqlWhere = "";
            // The connection is never opened here; Dapper opens a closed connection for each call
            // and closes it again, and the finally block disposes it.
            SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue());
            try
            {
                // Only groups not in the '完成拼团' status can be joined.
                strSqlWhere = $@"select * from V_SAL_WAYBILL_G  where Id=@Id and Status<>'完成拼团';";
                var waybillGroup = oDapper.Query<GroupModel>(strSqlWhere, new { Id = wayBillGroupModel.Id }, buffered: true).ToList();
                if (waybillGroup == null || waybillGroup.Count <= 0)
                {
                    throw new Exception($"您输入的团号{wayBillGroupModel.Id}未找到或已完成拼团！！");
                }
                // Stays 0 when no customer is given; becomes null if the customer has no waybill
                // in this group.
                long? waybillId = 0;
                // With a positive CustomerId, the customer's existing waybill in this group and
                // its parcels are found so they can be merged into the new parcel list.
                if (wayBillGroupModel.CustomerId != null && wayBillGroupModel.CustomerId > 0)
                {
                    strSqlWhere = $@"select * from V_BD_CUSTOMER where  Id=@CustomerId;";
                    var messageModel = oDapper.Query<CustomerModel>(strSqlWhere, new { CustomerId = wayBillGroupModel.CustomerId }, buffered: true).FirstOrDefault();



                    strSqlWhere = $@"select Id from V_SAL_WAYBILL  where GroupId=@GroupId and CustomerId=@CustomerId;";
                    waybillId = oDapper.Query<long?>(strSqlWhere, new { GroupId = wayBillGroupModel.Id, CustomerId = wayBillGroupModel.CustomerId }, buffered: true).FirstOrDefault();

                    // Each linked parcel is returned with its shelf number, prefixed with '大' for
                    // big items. For example, type '大件货' with shelf 'A3' gives '大A3', and any
                    // other type gives 'A3'.
                    strSqlWhere = $@"select t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId ,t4.FNUMBER as ShippingMarksNumber 
                                                        from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                                        left join T_BD_SHIPPINGMARKS t4 on t3.FSHIPPINGMARKSID=t4.Fid 
                                                        where t1.FID=@Id;";

                    // When waybillId is null the condition matches nothing and expressInfo is
                    // empty.
                    var expressInfo = oDapper.Query<WayBillExpressModel>(strSqlWhere, new { Id = waybillId }, buffered: true).ToList();

                    waybillGroup[0].WayBillId = waybillId;
                    // The request's parcels come first, followed by those already on the
                    // customer's waybill, so the saved waybill keeps both.
                    waybillGroup[0].ExpressCollection = wayBillGroupModel.ExpressCollection.Concat(expressInfo).ToList();
                    // The salesperson is taken from the customer record, overriding any value sent
                    // by the caller.
                    wayBillGroupModel.SalerId = messageModel.SaleerId;
                }

                WayBillModel wayBillModel = new WayBillModel();
                wayBillModel.CustomerId = wayBillGroupModel.CustomerId;
                wayBillModel.PortId = waybillGroup[0].PortId;
                wayBillModel.Address = waybillGroup[0].Addr;
                wayBillModel.Consignees = waybillGroup[0].Contact;
                wayBillModel.Tel = waybillGroup[0].Tel;
                wayBillModel.QTY = wayBillGroupModel.QTY;
                wayBillModel.Weight = wayBillGroupModel.Weight;
                wayBillModel.Volume = wayBillGroupModel.Volume;
                wayBillModel.ShippingChannelId = waybillGroup[0].ShippingChannelId;
                // Without a customer id this is whatever the group view row supplies, not the
                // request's ExpressCollection.
                wayBillModel.ExpressCollection = waybillGroup[0].ExpressCollection;
                wayBillModel.Status = "拼团中";
                // Falls back to 0 when neither the caller nor the customer lookup gave a
                // salesperson.
                if (wayBillGroupModel.SalerId != null)
                {
                    wayBillModel.SalerId = wayBillGroupModel.SalerId;
                }
                else
                {
                    wayBillModel.SalerId = 0;
                }

                wayBillModel.GroupId = wayBillGroupModel.Id;
                wayBillModel.GoodsNatureId = 4;
                // A null waybillId makes this comparison false, so a customer without a waybill in
                // the group gets a new one.
                if (waybillId > 0)
                {
                    wayBillModel.Id = waybillId;
                    flag = ModifyWayBill(wayBillModel);
                }
                else
                {
                    flag = AddWayBill(userSession, wayBillModel);
                }
            }
            finally
            {
                oDapper.Dispose();
            }
            return flag;
        }
        /// <summary>
        /// 删除拼团
        /// </summary>
        /// <param name="wayBillGroupModel"></param>
        /// <returns></returns>
        public static bool DelGroup(GroupModel wayBillGroupModel)
        {
            // Requires the group id and the creator's id; only the creator's own group can be
            // deleted.
            bool flag = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                if (wayBillGroupModel == null)
                {
                    throw new Exception($"传入的参数不可为空 ");
                }
                if (wayBillGroupModel.Id == null || wayBillGroupModel.Id <= 0)
                {
                    throw new Exception($"删除拼团时，Id必须传入");
                }
                if (wayBillGroupModel.CreaterId == null || wayBillGroupModel.CreaterId <= 0)
                {
                    throw new Exception($"删除拼团时，必须传入删除者Id");
                }
                string strSqlWhere = "";
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    // Fetches the group with WayBillNumbers, the comma-joined FNumber of all its
                    // waybills; STUFF removes the leading comma, so waybills 101 and 102 give
                    // "101,102".
                    strSqlWhere = $@"select a.FID as Id,a.FCreaterId as FCreaterId,a.FSTATUS as Status,WayBillNumbers from  T_SAL_GROUP a
                                            left join (select t3.FID,  STUFF((select ',' + t1.FNumber from T_SAL_WAYBILL t1
                                                where t1.FGroupID = t3.FId for xml path('')),1,1,'') as WayBillNumbers
                                                from T_SAL_GROUP t3 group by t3.FID ) b on a.FID = b.FID 
                                                                where  a.FID=@Id and a.FCreaterId=@CreaterId;";
                    // wayBillGroupModel supplies @Id and @CreaterId directly.
                    var waybillGroup = oDapper.Query<GroupModel>(strSqlWhere, wayBillGroupModel, transaction: oDbTransaction, buffered: true).FirstOrDefault();
                    // Null means the group does not exist or was created by someone else.
                    if (waybillGroup == null)
                    {
                        throw new Exception($"没有找到相应的拼团信息！");
                    }

                    if (waybillGroup.Status == GroupStatus.GroupFinish)
                    {
                        throw new Exception($"已完成拼团不可删除");
                    };
                    // The delete repeats the creator condition, matching the lookup above.
                    strSqlWhere = $@"delete T_SAL_GROUP where  FID=@Id and FCreaterId=@CreaterId;";
                    var result = oDapper.Execute(strSqlWhere, wayBillGroupModel, transaction: oDbTransaction);
                    flag = result > 0;
                    if (flag)
                    {
                        var message = $"拼团{wayBillGroupModel.Id}删除成功";
                        // Waybills are deleted only when the group had any, and only those still
                        // with in-group status; the message still lists every number found by the
                        // lookup.
                        if(!string.IsNullOrWhiteSpace(waybillGroup.WayBillNumbers))
                        {
                            strSqlWhere = $@"delete T_SAL_WAYBILL where FGROUPID = @Id and FSTATUS=@InGroup";
                            oDapper.Execute(strSqlWhere, new { Id = wayBillGroupModel.Id, InGroup = GroupStatus.InGroup }, oDbTransaction);
                            message = $"拼团{wayBillGroupModel.Id}删除成功，并删除相关拼团运单：{waybillGroup.WayBillNumbers}";
                        }
                        // The log uses the same connection and transaction, so it is saved only if
                        // the deletion commits.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId =wayBillGroupModel.CreaterId,
                            BillId = wayBillGroupModel.Id,
                            TableName = DBTableName.WAYBILL_G,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "删除拼团",
                            Contents = message,
                            JsonData = JsonConvert.SerializeObject(wayBillGroupModel),
                        },oDapper, oDbTransaction);
                    }
                    // Commit covers the group delete, the waybill delete and the log entry
                    // together.
                    oDbTransaction.Commit();
                    flag = true;
                }
              
            }
            catch (Exception ex)
            {
                // Rethrows after the using block has disposed the connection without committing,
                // so nothing from this call is saved.
                throw ex;
            }
            return flag;
        }
    }
}
