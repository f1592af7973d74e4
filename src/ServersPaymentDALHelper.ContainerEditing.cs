/*
 * Saves an edited container and its dependent rows, all within one SQL transaction. First it
 * strips from the model the values that belong elsewhere: picture URLs, clearance company, and the
 * extension data with Shipments and Plant. Next it checks that the stored row exists, is not
 * finished, and was not changed since the client loaded it. Inside the transaction it rewrites
 * loading photos, the container row, its waybill links and per-link quantities, and the waybill
 * statistics for every affected waybill. It then updates or creates the extension row and rejects
 * any edit that leaves a waybill over-allocated. Finally it writes an operation log and commits.
 */
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
		 #region 修改柜子
        /// <summary>
        /// The method returns true only after Commit succeeds; every failure path throws, so
        /// callers see either true or an exception.
        /// </summary>
        public static bool ModifyContainer(NewContainerModel containerModel, UserSession userSession)
        {
            logger.Info("派送商记录 Servers ModifyContainer:" + containerModel.Deliver + ",Id:" + containerModel.InsideNO);
            bool boolResult = false;
            IDbTransaction tran = null;
            try
            {
                containerModel.ModifierId = userSession.UserId;
                // The ModifyDate the client sent is kept before it is overwritten with the current
                // time, because it is needed for the concurrency check against the stored row.
                string modifydate = containerModel.ModifyDate;
                containerModel.ModifyDate = DateTime.Now.ToString();
                // Blank date strings become null so the generated update binds NULL rather than an
                // empty or whitespace string.
                if (string.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate))
                {
                    containerModel.EstimatedArrivalDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.ExpectedDeliveryDate))
                {
                    containerModel.ExpectedDeliveryDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.StartDate))
                {
                    containerModel.StartDate = null;
                }
                // The container's Trailer is cleared here; the extension row's FTRAILER is written
                // later from ExtendInfo.Trailer instead.
                containerModel.Trailer = null;
                string picUrl = "";
                // The picture list is moved out of the model into picUrl and written to T_BD_FILE
                // after the main update.
                if (!string.IsNullOrWhiteSpace(containerModel.PicUrl))
                {
                    picUrl = containerModel.PicUrl;
                    containerModel.PicUrl = null;
                }
                // Only one particular login company may change EmptyContainerDate and
                // RentFreeDate; for every other company both are nulled.
                if (userSession.LoginCompany != "志通")
                {
                    containerModel.EmptyContainerDate = null;
                    containerModel.RentFreeDate = null;
                }
                //20240627报关槽放到扩展表
                var clearanceCompany = "";
                if (!string.IsNullOrWhiteSpace(containerModel.ClearanceCompany) || containerModel.ClearanceCompany == "")
                {
                    clearanceCompany = containerModel.ClearanceCompany;
                    containerModel.ClearanceCompany = null;
                }

                // ExtendInfo must be non-null, or the next assignment throws. Shipments and Plant
                // are moved into it so they land in the extension row and not in T_SAL_CONTAINER.
                var extendInfo = containerModel.ExtendInfo;
                containerModel.ExtendInfo = null;
                extendInfo.Shipments = containerModel.Shipments;
                extendInfo.Plant = containerModel.Plant;
                containerModel.Shipments = null;
                containerModel.Plant = null;
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(containerModel);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // FMODIFYDATE is converted with style 20 so it can be compared as a string
                    // with the ModifyDate the client sent back.
                    string sqlStr = $@"select FId as Id,FINSIDENO AS InsideNO,FShippingMethodId as ShippingMethodId
                                                                        ,FSTATUS Status,Convert(nvarchar, FMODIFYDATE,20) as ModifyDate from T_SAL_CONTAINER where FID=@Id ";
                    // This read runs before BeginTransaction, so tran is still null and the checks
                    // below use committed data.
                    List<NewContainerModel> data = con.Query<NewContainerModel>(sqlStr, new { Id = containerModel.Id, Status = ContainerStatus.Finish }, tran).ToList();
                    if (data != null && data.Count > 0)
                    {
                        // A finished container is locked against edits, except for one particular
                        // login company.
                        if (data[0].Status == ContainerStatus.Finish && userSession.LoginCompany != "骐盛")
                        {
                            throw new Exception("柜子已完成装柜!不可修改");
                        }
                        // This is an optimistic concurrency check. If the stored ModifyDate
                        // differs from the one the page loaded, another save happened in between.
                        // A null ModifyDate skips the check.
                        if (modifydate != null)
                        {
                            if (modifydate != data[0].ModifyDate)
                                throw new Exception("当前数据已经被其他用户修改，请重新打开页面再修改保存!");
                        }

                    }
                    else
                    {
                        throw new Exception("柜子不存在!不可修改");
                    }
                    // The connection is opened explicitly because BeginTransaction needs an open
                    // connection. Every statement from here on runs in tran, so any exception
                    // before Commit leaves nothing saved.
                    if (con.State == ConnectionState.Closed) con.Open();
                    tran = con.BeginTransaction();
                    List<object> param = new List<object>();
                    // Only the first PhotoCollection entry's ImageList is used. Its URLs replace
                    // this container's loading-type files: a delete, then one insert per URL.
                    if (containerModel.PhotoCollection != null && containerModel.PhotoCollection.Count > 0)
                    {
                        param = new List<object>();
                        foreach (string imgurl in containerModel.PhotoCollection[0].ImageList)
                        {

                            var p = new
                            {
                                WaybillId = containerModel.Id,
                                ImageUri = imgurl,
                                Type = WayBillStatus.ContainerLoading,
                                Fortable = "T_SAL_CONTAINER"
                            };
                            param.Add(p);
                        }
                        sqlStr = string.Format("delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_SAL_CONTAINER' and TYPE = @Type  ;");
                        var rs = con.Execute(sqlStr, new { Number = containerModel.Id, Type = WayBillStatus.ContainerLoading }
                        , tran);

                        sqlStr = string.Format("insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@WaybillId,@ImageUri,@TYPE,@FORTABLE);");
                        // Dapper runs the insert once for each anonymous object in param.
                        rs = con.Execute(sqlStr, param, tran);
                    }
                    //批量修改
                    string mainSQL = string.Format(@"Update T_SAL_CONTAINER set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // The container model itself serves as the parameter object, so the
                    // placeholders in UpdateField bind to its properties.
                    con.Execute(mainSQL, containerModel, tran);
                    if (!string.IsNullOrEmpty(clearanceCompany))
                    {
                        string ZGExtendSQL = "Update T_SAL_CONTAINER_ZG_EXTEND set FCLEARANCECOMPANY = @ClearanceCompany where FCONTAINERID = @ContainerId";
                        con.Execute(ZGExtendSQL, new { ClearanceCompany = clearanceCompany, ContainerId = containerModel.Id }, tran);
                    }

                    List<long> oldwaybills = null;
                    sqlStr = "select FWAYBILLID as Id  from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId ";

                    oldwaybills = con.Query<long>(sqlStr, new { ContainerId = containerModel.Id, Ids = containerModel.WayBillCollection?.Select(i => i.Id) }, tran).ToList();
                    if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                    {
                        //修改柜运单明细表
                        var ids = containerModel.WayBillCollection.Select(s => s.Id.GetValueOrDefault())?.ToList()
                            ?? new List<long> { };
                        // The union keeps each id once. For example, old {1,2} and submitted {2,3}
                        // give {1,2,3}.
                        oldwaybills = oldwaybills.Union(ids).ToList();
                        var deleteSql = "delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId and FID not in @Ids ";
                        // Link rows of this container whose FID is not among the submitted Ids are
                        // deleted. Dapper expands the list into an IN parameter list.
                        con.Execute(deleteSql, new { ContainerId = containerModel.Id, Ids = containerModel.WayBillCollection.Select(i => i.Id).ToList() }, tran);

                    }
                    else if (containerModel.FormNO != null && containerModel.FormNO.ToUpper() == "CONTAINERADD")
                    {
                        string deleteSql = "delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId ";
                        con.Execute(deleteSql, new { ContainerId = containerModel.Id }, tran);
                    }
                    // The check below uses Contains on this comma-joined string, which is a
                    // substring test. Login companies found in it skip the shipping-method match.
                    string movePlanDisPediductsCompanyIds = "扬城,顺意达,菲立扬,大马物流,志通,鑫宏,六象,鑫成";
                    //传入运单的运输方式是否与柜子运输方式相同，不同则不能更新
                    if (containerModel.WayBillCollection != null && containerModel.ShippingMethodId > 0 && !movePlanDisPediductsCompanyIds.Contains(userSession.LoginCompany))
                    {
                        // For example, with a container ShippingMethodId of 3, a waybill with
                        // method 5 is collected and its Number is listed in the error. The throw
                        // undoes the deletes above because Commit is never reached.
                        var srWayBills = containerModel.WayBillCollection.Where(i => i.ShippingMethodId != containerModel.ShippingMethodId).ToList();
                        if (srWayBills.Count > 0)
                        {
                            var shipMethodErrorWaybills = srWayBills.Select(i => i.Number).ToList();
                            throw new Exception(string.Format("传入运单{0}的运输方式和柜子运输方式不同，不可预装柜！", string.Join(",", shipMethodErrorWaybills)));
                        }
                    }
                    if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                    {
                        foreach (ContainerWaybillModel waybillModel in containerModel.WayBillCollection)
                        {
                            // A null or non-positive QTY rejects the whole save, except for one
                            // particular login company.
                            if ((waybillModel.QTY == null || waybillModel.QTY <= 0) && userSession.LoginCompany != "骐盛") throw new Exception("装柜件数不可小于零。");
                            // Each link row is updated by its FID with the submitted quantity,
                            // volume, weight and serial number.
                            var successQtyAndVolume = $@"Update T_SAL_CONTAINER_W set FQTY=@QTY,FVOLUME=@Volume,FWEIGHT=@Weight,FSERIALNUMBER=@SerialNumber where FID=@Id;";
                            con.Execute(successQtyAndVolume, waybillModel, tran);
                        }
                    }
                    //更改运单对应的柜号和预计到仓时间
                    if (oldwaybills != null && oldwaybills.Count > 0)
                    {
                        // For each affected waybill, this sets the largest linked container id. It
                        // also sets every linked InsideNO, joined by commas via FOR XML PATH, with
                        // STUFF removing the leading comma. Finally it sets the ETA of that
                        // largest container. For example, a waybill in containers 5 (A1) and 7
                        // (B2) gets ContainerId 7, InsideNO "A1,B2" and container 7's date.
                        sqlStr = $@"update a set a.FCONTAINERID_MAX=b.ContainerId,a.FINSIDENO=b.InsideNO,a.FEstimatedArrivalDate=c.EstimatedArrivalDate  from T_SAL_WAYBILL_STATISTICS  a left join 
                        (select t3.BillId, max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1
                        left join V_SAL_Container t2 on t1.ContainerId = t2.Id where t1.BillId = t3.BillId group by t2.InsideNO for xml path('')),1,1,'') as InsideNO
                        from V_SAL_ContrainerEntry t3 group by t3.BillId )   b on a.FWAYBILLID =b. BillId 
                        left join(select Id,EstimatedArrivalDate from  V_SAL_Container) c on b.ContainerId=c.Id  
                        where a.FWAYBILLID in @Ids";
                        var row = con.Execute(sqlStr, new { Ids = oldwaybills }, tran);
                    }
                    //更新柜子扩展
                    var extendSQL = "select fid from T_SAL_CONTAINER_ZG_EXTEND where FCONTAINERID = @Id";
                    // QueryFirstOrDefault<long> yields 0 when no row matches, so 0 means this
                    // container has no extension row yet.
                    var extendId = con.QueryFirstOrDefault<long>(extendSQL, new { Id = containerModel.Id }, tran);
                    if (extendId > 0)
                    {
                        var zgExtendSql = @"UPDATE T_SAL_CONTAINER_ZG_EXTEND
                                    SET 
                                        FBOOKINGCOMPANY = @FBOOKINGCOMPANY,
                                        FSONUMBER = @FSONUMBER,
                                        FGOODSVOLUME = @FGOODSVOLUME,
                                        FCONSIGNEES = @FCONSIGNEES,
                                        FCONSIGNEESPHONE = @FCONSIGNEESPHONE,
                                        FBUSINESSCOST = @FBUSINESSCOST,
                                        FCONTAINERLOADINGADDRESS = @FCONTAINERLOADINGADDRESS,
                                        FGOODSNAME = @FGOODSNAME,
                                        FGOODSWEIGHT = @FGOODSWEIGHT,
                                        FGOODSQTY = @FGOODSQTY,
                                        FTRAILER = @FTRAILER,
                                        FDECLARE = @FDECLARE,
                                        FFT = @FFT,
                                        FCONSIGNEEADDRESS = @FCONSIGNEEADDRESS,
                                        FCLEARANCENOTE = @FCLEARANCENOTE,
                                        FDELIVERYNOTE = @FDELIVERYNOTE,
                                        FDELIVERYMETHOD = @FDELIVERYMETHOD,
                                        FDELIVERYDATE = @FDELIVERYDATE,
                                        FDISMANTLINGCOMPANY = @FDISMANTLINGCOMPANY,
                                        FCLEARANCECOMPANY = @FCLEARANCECOMPANY,
                                        FFECOMPANYANDEXPENSES = @FFECOMPANYANDEXPENSES,
                                        FINSURANCECOMPANIESANDFEES = @FINSURANCECOMPANIESANDFEES,
                                        FFILESNOTE = @FFILESNOTE,
                                        FPlant = @FPlant,
                                        FShipments = @FShipments
                                    WHERE FCONTAINERID = @FCONTAINERID";

                        con.Execute(zgExtendSql, new
                        {
                            FCONTAINERID = containerModel.Id,
                            FBOOKINGCOMPANY = extendInfo.BookingCompany,
                            FSONUMBER = extendInfo.SONumber,
                            FGOODSVOLUME = extendInfo.GoodsVolume,
                            FCONSIGNEES = extendInfo.Consignees,
                            FCONSIGNEESPHONE = extendInfo.ConsigneesPhone,
                            FBUSINESSCOST = extendInfo.BusinessCost,
                            FCONTAINERLOADINGADDRESS = extendInfo.ContainerLoadingAddress,
                            FGOODSNAME = extendInfo.GoodsName,
                            FGOODSWEIGHT = extendInfo.GoodsWeight,
                            FGOODSQTY = extendInfo.GoodsQty,
                            FTRAILER = extendInfo.Trailer,
                            FDECLARE = extendInfo.DeclareInfo,
                            FFT = extendInfo.FT,
                            FCONSIGNEEADDRESS = extendInfo.ConsigneeAddress,
                            FCLEARANCENOTE = extendInfo.ClearanceNote,
                            FDELIVERYNOTE = extendInfo.DeliveryNote,
                            FDELIVERYMETHOD = extendInfo.DeliveryMethod,
                            FDELIVERYDATE = extendInfo.DeliveryDate,
                            FDISMANTLINGCOMPANY = extendInfo.DismantlingCompany,
                            FCLEARANCECOMPANY = extendInfo.ClearanceCompany,
                            FFECOMPANYANDEXPENSES = extendInfo.FeCompanyAndExpenses,
                            FINSURANCECOMPANIESANDFEES = extendInfo.InsuranceCompaniesAndFees,
                            FFILESNOTE = extendInfo.FilesNote,
                            FShipments = extendInfo.Shipments,
                            FPlant = extendInfo.Plant
                        }, tran);
                    }
                    else
                    {
                        // Without an extension row, AddContainerExtend creates one from extendInfo
                        // on the same connection and transaction.
                        AddContainerExtend(StringHelper.ToLong(containerModel.Id), extendInfo, con, tran);
                    }
                    // Loading photos are replaced wholesale: existing loading-type files for this
                    // container are removed (unless the photo collection already replaced them
                    // above), then the PicUrl list is written back inside the transaction.
                    if (containerModel.PhotoCollection == null || containerModel.PhotoCollection.Count == 0)
                    {
                        sqlStr = "delete T_BD_FILE where TABLEDATAID=@Id and FORTABLE ='T_SAL_CONTAINER' and TYPE = @Type;";
                        con.Execute(sqlStr, new { Id = containerModel.Id, Type = WayBillStatus.ContainerLoading }, tran);
                    }

                    if (!string.IsNullOrWhiteSpace(picUrl))
                    {
                        var pics = new List<string>();
                        // A comma-separated list becomes one T_BD_FILE row per segment. For
                        // example, "a.jpg,b.jpg" gives two rows. Segments are not trimmed, and
                        // "a,,b" also inserts an empty URL.
                        if (picUrl.LastIndexOf(",") > -1)
                        {
                            pics = picUrl.Split(',').ToList();
                        }
                        else
                        {
                            pics.Add(picUrl);
                        }
                        foreach (var cid in pics)
                        {
                            sqlStr = "insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@Id,@FileUrl,@Type,'T_SAL_CONTAINER');";
                            con.Execute(sqlStr, new { Id = containerModel.Id, FileUrl = cid, Type = WayBillStatus.ContainerLoading }, tran);
                        }
                    }

                    #region 校验运单预装柜的件数是否超出【件数+一定数量（不确定是否是一定数量）】
                    // This is the volume tolerance. Summed linked volume may exceed the waybill's
                    // FVOLUME by up to 0.001 before the save is rejected, while quantity allows no
                    // excess at all.
                    double ExcDouble = 0.001;
                    // The totals include links from every container, so other containers'
                    // allocations count too. For example, FQTY 10 with links of 6 and 5 gives sQTY
                    // -1, which the message reports as 1 piece over.
                    var sqlCheckWaybillqty = $@"select a.FNUMBER as Number,a.FQTY-b.QTY as sQTY, a.FVOLUME-b.Volume as sVolume from T_SAL_WAYBILL a left join  
                                                (select FWAYBILLID, sum(FQTY) as QTY ,sum(FVOLUME) as Volume from T_SAL_CONTAINER_W group by FWAYBILLID) b on a.FID = b.FWAYBILLID
                                                    where ( (b.QTY-a.FQTY) >0 or (b.Volume-a.FVOLUME) > {ExcDouble} )
                                                    and  a.FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId) ";
                    var dynamics = con.Query<dynamic>(sqlCheckWaybillqty, new { ContainerId = containerModel.Id }, tran).ToList();
                    if (dynamics.Count > 0)
                    {
                        // Only the first offending waybill is reported. Because Commit has not
                        // run, the whole edit is rolled back.
                        throw new Exception($@"运单{dynamics[0].Number},件数超出{-dynamics[0].sQTY}件，体积超出{-dynamics[0].sVolume}m³");
                    }
                    #endregion
                    // The log is written in the same transaction, so it is saved or discarded with
                    // the edit. JsonData is serialized after the fields above were nulled or moved
                    // out of the model.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = containerModel.ModifierId,
                        BillId = containerModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改柜子",
                        Contents = string.Format("修改柜子{0}", containerModel.InsideNO),
                        JsonData = JsonConvert.SerializeObject(containerModel)
                    }, con, tran);
                    // Commit is the only point where the changes become permanent; the success log
                    // and true follow it.
                    tran.Commit();
                    logger.Info("修改柜子成功，参数：" + StringUtils.JsonToString(containerModel) + "操作人：" + StringUtils.JsonToString(userSession));
                    boolResult = true;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with the model and session, then rethrown, so callers
                // always get the exception and no false result.
                logger.Info("修改柜子失败，错误信息：" + ex.Message + "，参数：" + StringUtils.JsonToString(containerModel) + "，操作人：" + StringUtils.JsonToString(userSession));
                throw ex;
            }
            return boolResult;
        }
		#endregion
    }
}
