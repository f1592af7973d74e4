/*
 * Saves edits to an existing container record, refusing the change if the stored row is missing,
 * already finished (except for one login company) or changed since the caller loaded it. It then
 * rebuilds the container's update statement, and in one database transaction it replaces loading
 * photos, updates the container row, upserts its extension row, unbinds waybills dropped from the
 * request and updates the remaining binding rows. It also checks that no bound waybill is
 * over-allocated across containers and writes an operation log. After the commit, statistics are
 * refreshed for every waybill that was bound before or after the edit, in batches. The method
 * returns true or throws; every failure is logged and rethrown.
 */
using Dapper;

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
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 修改柜子
        /// </summary>
        /// <returns></returns>
        public static bool ModifyContainer(ContainerModel containerModel, UserSession userSession)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {

                containerModel.ModifierId = userSession.UserId;
                // The caller's ModifyDate is the version it loaded. It is compared further down
                // with the stored FMODIFYDATE, formatted by SQL style 20 as yyyy-mm-dd hh:mi:ss,
                // so both must use that text form to match.
                var tempModifyDate = containerModel.ModifyDate;//记录传过来的时间

                // The new modification time uses DateTime.Now.ToString(), which follows the
                // current culture's format rather than the style-20 form used in the comparison.
                containerModel.ModifyDate = DateTime.Now.ToString();

                // These flags mark dates that arrived as exactly empty strings, before the checks
                // below turn empty, whitespace and missing values alike into null. Only exact
                // empties later add an explicit column=NULL to the SET list.
                bool flagEAD = containerModel.EstimatedArrivalDate == string.Empty;
                bool flagEDD = containerModel.ExpectedDeliveryDate == string.Empty;
                bool flagSD = containerModel.StartDate == string.Empty;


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

                // For any other login company, these four dates are nulled before the update field
                // list is built from the model.
                if (userSession.LoginCompany != "志通")
                {
                    containerModel.EmptyContainerDate = null;
                    containerModel.RentFreeDate = null;
                    containerModel.ArrivalWarehouseDate = null;
                    containerModel.UnpackingDate = null;
                }

                // GetSearchFormate builds the SET list (UpdateField) and the WHERE condition
                // (PKField) from the model's properties. A null result is treated as nothing to
                // update.
                var searchModel = CommonFunctionHelper.GetSearchFormate<ContainerModel>(containerModel);
                if (searchModel == null)
                    throw new Exception("更新内容不能为空！");

                // Each clause starts with a comma because it is appended to the generated SET
                // list.
                if (flagEAD)
                {
                    searchModel.UpdateField += ",FESTIMATEDARRIVALDATE=NULL";
                }
                if (flagEDD)
                {
                    searchModel.UpdateField += ",FEXPECTEDDELIVERYDATE=NULL";
                }
                if (flagSD)
                {
                    searchModel.UpdateField += ",FSTARTDATE=NULL";
                }
                // PKField becomes the whole WHERE clause of the container update, so it must not
                // be blank.
                if (string.IsNullOrWhiteSpace(searchModel.PKField))
                    throw new Exception("更新时不能没有主键！");

                #region sqlconn
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "select FId as Id,FINSIDENO AS InsideNO,FShippingMethodId as ShippingMethodId\r\n                                                                        ,FSTATUS Status,Convert(nvarchar, FMODIFYDATE,20) as ModifyDate from T_SAL_CONTAINER where FID=@Id ";
                    // The current row is read before any write to check status and version. The
                    // Status value passed here is not referenced by the SQL text.
                    var containers = conn.Query<ContainerModel>(sql, new { Id = containerModel.Id, Status = ContainerStatus.Finish }).ToList();
                    if (containers != null && containers.Count > 0)
                    {
                        // A finished container blocks the edit unless the login is that one
                        // company. The version check in the else branch runs only when the edit is
                        // allowed.
                        if (containers[0].Status == ContainerStatus.Finish && userSession.LoginCompany != "骐盛")
                        {
                            throw new Exception("柜子已完成装柜!不可修改");
                        }
                        else
                        {
                            // A null version from the caller skips the concurrency check entirely.
                            if (tempModifyDate != null)
                            {
                                if (tempModifyDate != containers[0].ModifyDate)
                                {
                                    throw new Exception("当前数据已经被其他用户修改，请重新打开页面再修改保存!");
                                }
                            }

                        }
                    }
                    else
                    {
                        // No row for the Id means nothing can be modified, so the request fails
                        // before any write.
                        throw new Exception("柜子不存在!不可修改");
                    }

                    // Dapper opens and closes a closed connection around each query by itself, so
                    // it is opened explicitly here because BeginTransaction needs an open
                    // connection.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // Everything from the loading photos to the operation log runs in this one
                    // transaction; any exception before the commit leaves the container, photos,
                    // bindings and extension row unchanged.
                    tran = conn.BeginTransaction();
                    List<object> containerFiles = new List<object>();
                    // Only the first photo group's ImageList is used. A group with an empty
                    // ImageList still runs the delete, and the insert then runs for zero rows,
                    // which removes all loading photos.
                    if (containerModel.PhotoCollection != null && containerModel.PhotoCollection.Count > 0)
                    {
                        containerFiles = new List<object>();//这里要转类型
                        foreach (var item in containerModel.PhotoCollection[0].ImageList)
                        {
                            var containerFileItem = new
                            {
                                WaybillId = containerModel.Id,
                                ImageUri = item,
                                TYPE = WayBillStatus.ContainerLoading,
                                FORTABLE = "T_SAL_CONTAINER"
                            };
                            containerFiles.Add(containerFileItem);
                        }
                        // The loading photos are replaced as a set: all existing loading photos of
                        // this container are deleted and the first photo group's images are
                        // inserted.
                        string deleteSql = string.Format(@"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_SAL_CONTAINER' and TYPE = @Type  ;");
                        conn.Execute(deleteSql, new { Number = containerModel.Id, Type = WayBillStatus.ContainerLoading }, tran);
                        string insertSql = string.Format(@"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@WaybillId,@ImageUri,@TYPE,@FORTABLE);");
                        // Dapper runs the insert once per element of containerFiles, so count is
                        // the number of photo rows inserted.
                        var count = conn.Execute(insertSql, containerFiles, tran);
                    }

                    //修改柜子信息
                    sql = string.Format(@"Update T_SAL_CONTAINER set {0}
                                                                where  {1};",
                                                                searchModel.UpdateField, searchModel.PKField);
                    // The model itself is the parameter object, so the @names inside UpdateField
                    // and PKField bind to its properties.
                    conn.Execute(sql, containerModel, tran);

                    // Collects the waybill ids whose statistics are refreshed after the commit:
                    // the old bindings plus the incoming ones.
                    List<long> UpdatedWaybillId = null;
                    if (containerModel.ExtendInfo != null)
                    {
                        // Checks whether an extension row already exists, to choose between insert
                        // and update.
                        sql = string.Format("select FCONTAINERID from T_SAL_CONTAINER_ZG_EXTEND where FCONTAINERID={0}", containerModel.Id);
                        var containerId = conn.QueryFirstOrDefault<long?>(sql, null, transaction: tran);
                        var extendParam = new { BookingCompany = containerModel.ExtendInfo.BookingCompany, ClearanceCompany = containerModel.ExtendInfo.ClearanceCompany };
                        // Only non-blank companies are written. With BookingCompany "A" and a
                        // blank ClearanceCompany, the insert is (FCONTAINERID, FBookingCompany)
                        // values(Id,@BookingCompany). When both are blank, no row is created.
                        if (containerId == null || containerId <= 0)
                        {
                            var fields = "";
                            var fieldValues = "";
                            if (!string.IsNullOrWhiteSpace(containerModel.ExtendInfo.BookingCompany))
                            {
                                fields += " FBookingCompany ";
                                fieldValues += "@BookingCompany";
                            }
                            if (!string.IsNullOrWhiteSpace(containerModel.ExtendInfo.ClearanceCompany))
                            {
                                if (!string.IsNullOrWhiteSpace(fields))
                                {
                                    fields += ",";
                                }
                                if (!string.IsNullOrWhiteSpace(fieldValues))
                                {
                                    fieldValues += ",";
                                }
                                fields += " FCLEARANCECOMPANY ";
                                fieldValues += "@ClearanceCompany";
                            }
                            if (!string.IsNullOrWhiteSpace(fields))
                            {
                                sql = string.Format("insert  T_SAL_CONTAINER_ZG_EXTEND (FCONTAINERID,{0}) values({1},{2});", fields, containerModel.Id, fieldValues);
                                conn.Execute(sql, extendParam, transaction: tran);
                            }
                        }
                        else
                        {
                            // The update likewise sets only non-blank companies, so a blank value
                            // never clears a stored one.
                            var fieldValues = "";
                            if (!string.IsNullOrWhiteSpace(containerModel.ExtendInfo.BookingCompany))
                            {
                                fieldValues += " FBookingCompany=@BookingCompany ";
                            }
                            if (!string.IsNullOrWhiteSpace(containerModel.ExtendInfo.ClearanceCompany))
                            {
                                if (!string.IsNullOrWhiteSpace(fieldValues))
                                {
                                    fieldValues += ",";
                                }
                                fieldValues += " FCLEARANCECOMPANY=@ClearanceCompany ";
                            }
                            if (!string.IsNullOrWhiteSpace(fieldValues))
                            {
                                sql = string.Format("Update T_SAL_CONTAINER_ZG_EXTEND set {0} where FCONTAINERID = {1}", fieldValues, containerModel.Id);
                                conn.Execute(sql, extendParam, transaction: tran);
                            }
                        }
                    }

                    //修改柜子的时候把以前绑定的运单置0
                        
                    if (containerModel != null && containerModel.Id>0)
                    {
                        sql = "select FWAYBILLID as Id  from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId ";
                        // Captures the waybills bound before this edit. Later steps delete some of
                        // them, so they must be read first.
                        UpdatedWaybillId = conn.Query<long>(sql, new { ContainerId = containerModel.Id }, tran, true).ToList();
                    }


                    if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                    {
                        // Null BillIds become 0 through GetValueOrDefault.
                        var toInsertWid = containerModel.WayBillCollection.Select(s => s.BillId.GetValueOrDefault()).ToList();


                        //求差集
                        var intersectWid = UpdatedWaybillId.Except(toInsertWid).ToList();
                        UpdatedWaybillId = UpdatedWaybillId.Union(toInsertWid).ToList();

                       
                        // Dapper expands each list into one parameter per id, so removals go in
                        // chunks of 1000 to keep every IN list bounded.
                        for (int i = 0; i < intersectWid.Count; i = i + 1000)
                        {
                            //Skip 跳过前面数组的前 n 个元素。
                            //Take 从指定的数据位置开始截取长度等于传入参数的数据
                            var deleteWids = intersectWid.Skip(i).Take(1000).ToList();

                            //将更新过的柜子绑定返回0
                            sql = @"delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId and FWAYBILLID  in @Ids";
                            conn.Execute(sql, new { ContainerId = containerModel.Id, Ids = deleteWids }, tran);

                            //将运单基本信息预装柜柜子置0
                            sql = @"update T_SAL_WAYBILL_STATISTICS set FCONTAINERID_MAX = 0 , FINSIDENO = null where FCONTAINERID_MAX=@ContainerId and FWAYBILLID  in @Ids";
                            // The statistics row is reset only while it still points at this
                            // container as FCONTAINERID_MAX.
                            conn.Execute(sql, new { ContainerId = containerModel.Id, Ids = deleteWids }, tran);

                        }
                    }
                    else if (containerModel.FormNO != null && containerModel.FormNO.ToUpper() == "CONTAINERADD")
                    {
                        //修改面积等柜子的属性重新计算
                        sql = @"delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId ";
                        conn.Execute(sql, new { ContainerId = containerModel.Id }, tran);
                        //将运单基本信息预装柜柜子置0
                        sql = @"update T_SAL_WAYBILL_STATISTICS set FCONTAINERID_MAX=0 , FINSIDENO = null where FCONTAINERID_MAX=@ContainerId";
                        conn.Execute(sql, new { ContainerId = containerModel.Id }, tran);
                    }



                    //更新柜子运单关系表
                    string zlEasyLogist = "扬城,顺意达,菲立扬,大马物流,志通,鑫宏,六象,东马,鑫成";//精益版运输方式完善功能的物流商
                    // Contains is a substring test on the comma-joined text, so any login company
                    // name found inside it skips the shipping-method check. The check also needs a
                    // positive ShippingMethodId on the container.
                    if (containerModel.WayBillCollection != null && containerModel.ShippingMethodId>0 && !zlEasyLogist.Contains(userSession.LoginCompany))
                    {
                        //检查柜子上传的运单运输方式是否一致                                       
                        var currentShippingDifferent = containerModel.WayBillCollection.Where(i => i.ShippingMethodId != containerModel.ShippingMethodId).ToList();
                        if (currentShippingDifferent.Count > 0)
                        {
                            var billNumbers = currentShippingDifferent.Select(i => i.Number).ToList();
                            throw new Exception(string.Format("传入运单{0}的运输方式和柜子运输方式不同，不可预装柜！", string.Join(",", billNumbers)));
                        }
                    }
                    if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                    {
                        foreach (var item in containerModel.WayBillCollection)
                        {
                            // Zero also fails this test, despite the message's wording, and the
                            // exception aborts the transaction unless the login is the one exempt
                            // company.
                            if ((item.QTY == null || item.QTY <= 0) && userSession.LoginCompany != "骐盛")
                            {
                                throw new Exception("装柜件数不可小于零。");
                            }
                            // Incoming items update existing binding rows by their own FID.
                            // Item.Id is the binding row id, not the waybill id, and no new
                            // binding rows are inserted here.
                            sql = string.Format(@"Update T_SAL_CONTAINER_W set FQTY=@QTY,FVOLUME=@Volume,FWEIGHT=@Weight,FSERIALNUMBER=@SerialNumber where FID=@Id;");
                            conn.Execute(sql, item, tran);
                        }

                    }

                    //预装柜绑定的运单，判断是否超出柜子。
                    var tolerance = 0.001;
                    if (userSession.LoginCompany == "闽菲")
                    {
                        tolerance = 0.005;
                    }
                    // For each waybill bound to this container, the query sums quantity and volume
                    // across the bindings of all containers. Any quantity excess fails, while
                    // volume fails only beyond the tolerance. For example, FQTY 10 with bound
                    // total 12 yields sQTY -2.
                    var sqlCheckWaybill = $@"select a.FNUMBER as Number,a.FQTY-b.QTY as sQTY, a.FVOLUME-b.Volume as sVolume from T_SAL_WAYBILL a left join  
                                                (select FWAYBILLID, sum(FQTY) as QTY ,sum(FVOLUME) as Volume from T_SAL_CONTAINER_W group by FWAYBILLID) b on a.FID = b.FWAYBILLID
                                                    where ( (b.QTY-a.FQTY) >0 or (b.Volume-a.FVOLUME) > {tolerance} )
                                                    and  a.FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId) ";
                    var waybillBindOverContainer = conn.Query<dynamic>(sqlCheckWaybill, new { ContainerId = containerModel.Id }, tran, true).ToList();
                    if (waybillBindOverContainer.Count > 0)
                    {
                        // Only the first offending waybill is reported, with its negative
                        // differences negated into positive excess amounts.
                        throw new Exception($"运单{waybillBindOverContainer[0].Number},件数超出{-waybillBindOverContainer[0].sQTY}件，体积超出{-waybillBindOverContainer[0].sVolume}m³");
                    }

                    //写操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = containerModel.ModifierId,
                        BillId = containerModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改柜子",
                        Contents = string.Format("修改柜子{0}", containerModel.InsideNO),
                        JsonData = JsonConvert.SerializeObject(containerModel)
                    }, conn, tran);

                    tran.Commit();

                    logger.Info("修改柜子成功，参数：" + StringUtils.JsonToString(containerModel) + "操作人：" + StringUtils.JsonToString(userSession));

                    //批量更新柜子统计快照表
                    if (UpdatedWaybillId != null && UpdatedWaybillId.Count > 0)
                    {
                        if (UpdatedWaybillId.Count <= 2000)
                        {
                            UpdateContainerStatistics(UpdatedWaybillId);
                        }
                        else
                        {
                            // For example, 4500 ids give Math.Ceiling(2.25) = 3 batches of 2000,
                            // 2000 and 500.
                            var pageSize = (int)Math.Ceiling(UpdatedWaybillId.Count * 1.0 / 2000);
                            for (int i = 0; i < pageSize; i++)
                            {
                                //Skip 跳过前面数组的前 n 个元素。
                                //Take 从指定的数据位置开始截取长度等于传入参数的数据
                                var waybillIdBatch = UpdatedWaybillId.Skip(i * 2000).Take(2000).ToList();
                                UpdateContainerStatistics(waybillIdBatch);
                            }
                        }
                    }

                }
                #endregion

                // This line is reached only without an exception, so the method returns true or
                // throws and never returns false.
                result = true;
            }
            catch (Exception ex)
            {
                // The failure is logged with the full model and session, then rethrown to the
                // caller.
                logger.Info("修改柜子失败，错误信息：" + ex.Message + "，参数：" + StringUtils.JsonToString(containerModel) + "，操作人：" + StringUtils.JsonToString(userSession));
                throw ex;
            }

            return result;
        }
    }
}
