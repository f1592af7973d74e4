/*
 * Static data-access methods for problem waybills: update with photo replacement, filtered
 * listing, lookup by Id with photos, and delete with an operation log. Further methods bulk-insert
 * delivery orders, export driver delivery lists to Excel workbooks built from a template, and post
 * waybill numbers to an external tracking service. Each database method opens its own
 * SqlConnection from the configured connection string. Multi-statement writes run in a transaction
 * begun on that connection. Dapper maps result columns to model properties through the SQL
 * aliases, so an alias must match the property name exactly.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// Updates one problem waybill row and then replaces its photo records in T_BD_FILE, all in
        /// one transaction. The column list and key predicate come from
        /// CommonFunctionHelper.GetSearchFormate, which builds them from the model. Returns true
        /// when the update touched at least one row and false when none matched. Every failure,
        /// including a duplicate number, is rethrown as a new Exception whose message carries the
        /// "修改失败" prefix.
        /// </summary>
        public static bool ModifyProblemWaybill(ProblemWaybillModel ProblemWaybill)
        {
            try
            {
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(ProblemWaybill);
                if (searchFormate == null)
                { throw new Exception("数据不能为空"); }

                IDbTransaction transaction = null;
                // The key predicate is checked before any connection is opened; the UPDATE at 39
                // needs it as its WHERE clause.
                if (string.IsNullOrWhiteSpace(searchFormate.PKField))
                    throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    // Looks for a different row (FID not equal to @Id) that already uses the same
                    // FNUMBER. Dapper binds @Number and @Id from the model's Number and Id
                    // properties. For example, editing Id 5 to Number "A1" while row 7 holds "A1"
                    // returns 7, which is greater than 0, so the update is refused. When no row is
                    // found the result is null, the comparison is false, and the update goes
                    // ahead.
                    string sql = string.Format($@"select FId from  T_BD_PROBLEMWAYBILL where FNUMBER=@Number and FID<>@Id");
                    if (conn.QueryFirstOrDefault<long?>(sql, ProblemWaybill, transaction) > 0)
                    {
                        throw new Exception(string.Format($@"输入的运单号已经存在，请勿重复。", ProblemWaybill.Number));
                    }
                    // UpdateField and PKField are SQL fragments whose @-parameters Dapper fills
                    // from the same ProblemWaybill properties.
                    sql = string.Format($@"Update T_BD_PROBLEMWAYBILL set {searchFormate.UpdateField}
                                                            where  {searchFormate.PKField};");
                    int result = conn.Execute(sql, ProblemWaybill, transaction);
                    // When no row matched, the photo records are left as they were and the method
                    // returns false.
                    if (result > 0)
                    {
                        if (ProblemWaybill.problemWaybillPhotos != null && ProblemWaybill.problemWaybillPhotos.Count > 0)
                        {
                            // 插入照片
                            List<dynamic> list = new List<dynamic>();
                            foreach (var item in ProblemWaybill.problemWaybillPhotos)
                            {
                                // TYPE and FORTABLE are fixed values, so the delete at 54 and the
                                // read in QueryProblemWaybillById find these rows again. The
                                // property names match the parameter names of the insert at 57.
                                var change3 = new { TYPE = "ProblemWaybill", FORTABLE = "T_BD_PROBLEMWAYBILL", ProblemWaybillId = item.ProblemWaybillId, ImageUri = item.ImageUri };
                                list.Add(change3);
                            }

                            sql = string.Format($@"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_BD_PROBLEMWAYBILL' and TYPE = 'ProblemWaybill'  ;");
                            // Old photos are removed using the first photo's ProblemWaybillId as
                            // the owning key. Because of this, every photo in the list is expected
                            // to carry the same waybill id.
                            conn.Execute(sql, new { Number = ProblemWaybill.problemWaybillPhotos[0].ProblemWaybillId }, transaction);

                            sql = string.Format($@"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@ProblemWaybillId,@ImageUri,@TYPE,@FORTABLE);");
                            // Because a list is passed, Dapper runs the insert once per element,
                            // which adds one T_BD_FILE row per photo.
                            int result2 = conn.Execute(sql, list, transaction);
                        }
                        else
                        {
                            // A null or empty photo list clears all of the waybill's photos. This
                            // branch uses ProblemWaybill.Id as the key, not a photo's id.
                            string sql2 = string.Format($@"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_BD_PROBLEMWAYBILL' and TYPE = 'ProblemWaybill'  ;");
                            conn.Execute(sql2, new { Number = ProblemWaybill.Id }, transaction);
                        }

                        transaction.Commit();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("修改失败,错误：" + ex.Message);
            }
        }

        /// <summary>
        /// Lists problem waybills filtered by an optional creation-date range and an optional
        /// keyword, with the creator's staff name attached. userSession takes no part in the
        /// filter. The WHERE clause starts as "1=1" so that each optional condition can be appended
        /// with "and".
        /// </summary>
        public static List<ProblemWaybillModel> QueryProblemWaybill(UserSession userSession, ProblemWaybillModel problemWaybill)
        {
            try
            {
                var whereString = $" 1=1 ";
                DynamicParameters parameters = new DynamicParameters();
                if (!string.IsNullOrWhiteSpace(problemWaybill.BegEndDate))
                {
                    // BegEndDate is expected in the form "<start> - <end>". Without the " - "
                    // separator, vs[1] is out of range, and the resulting exception is wrapped
                    // with the "查询失败" prefix.
                    string[] vs = problemWaybill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);

                    parameters.Add("BegDate", vs[0]);
                    parameters.Add("EndDate", vs[1]);
                    // DATEDIFF(dd, created, @BegDate) <= 0 keeps rows created on or after the
                    // start day. DATEDIFF(dd, created, @EndDate) >= 0 keeps rows created on or
                    // before the end day. The comparison counts whole days, so both ends are
                    // inclusive whatever the time of day.
                    whereString += $@" and DATEDIFF(dd,bp.FCreateDate,@BegDate)<=0 and DATEDIFF(dd,bp.FCreateDate,@EndDate)>=0 ";
                }

                if (!string.IsNullOrWhiteSpace(problemWaybill.Keywords))
                {

                    // The keyword is wrapped in % for a substring match, and the wrapped value is
                    // written back into the caller's model.
                    problemWaybill.Keywords = string.Format($"%{problemWaybill.Keywords}%");
                    parameters.Add("Keywords", problemWaybill.Keywords);
                    // A single keyword matches the waybill number, the container number, or the
                    // numeric FID converted to text.
                    whereString += $" and (bp.FNUMBER like @Keywords or bp.FCONTAINERNO like @Keywords or convert(varchar, bp.FID) like @Keywords )";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Date style 23 formats CreateDate as yyyy-mm-dd. CreateUserName is null when
                    // no staff row matches. Rows are sorted by processing progress and then by
                    // newest FID first.
                    string sql = string.Format($@"select bp.FID Id,bp.FPROCESSINGPROGRESS ProcessingProgress,bp.FPROBLEMDESCRIPTION ProblemDescription
           ,bp.FREMARKS Remarks,bp.FNUMBER Number,bp.FCONTAINERNO ContainerNo,bp.FCreateUserId as CreateUserId--,bp.FDELIVERID DeliverId
           ,Convert(nvarchar, bp.FCREATEDATE, 23) as CreateDate ,sta.FName as CreateUserName
            from T_BD_PROBLEMWAYBILL bp
           left join T_SAL_DELIVER sd on sd.FID=FDELIVERID
            left join  T_BD_STAFF sta on sta.FID = bp.FCreateUserId
                        where {whereString} order by bp.FPROCESSINGPROGRESS, bp.FID desc");
                    return conn.Query<ProblemWaybillModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("查询失败,错误：" + ex.Message);
            }
        }
        /// <summary>
        /// Returns null when no row has this Id. Photos are loaded only for a row that exists.
        /// </summary>
        public static ProblemWaybillModel QueryProblemWaybillById(UserSession userSession, string Id)
        {

            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format($@"select bp.FID Id,bp.FPROCESSINGPROGRESS ProcessingProgress,bp.FPROBLEMDESCRIPTION ProblemDescription
          ,bp.FREMARKS Remarks,bp.FNUMBER Number,bp.FCONTAINERNO ContainerNo,bp.FCreateUserId as CreateUserId-- ,bp.FDELIVERID DeliverId
           ,Convert(nvarchar, bp.FCREATEDATE, 23) as CreateDate from T_BD_PROBLEMWAYBILL bp
           --left join T_SAL_DELIVER sd on sd.FID=FDELIVERID
                        where bp.FId=@Id  ");
                    ProblemWaybillModel problemWaybillModel = conn.QueryFirstOrDefault<ProblemWaybillModel>(sql, new { Id = Id });
                    if (problemWaybillModel != null)
                    {
                        // The TYPE column is read twice so that both AnnexTypeNumber and Type are
                        // filled on each photo model.
                        string psql = string.Format($@"select TABLEDATAID as ProblemWaybillId,FILEURL as ImageUri,TYPE AnnexTypeNumber,TYPE Type  from T_BD_FILE  
                                             where TABLEDATAID=@Id and FORTABLE ='T_BD_PROBLEMWAYBILL' and TYPE='ProblemWaybill' ;");
                        problemWaybillModel.problemWaybillPhotos = conn.Query<ProblemWaybillPhotoModel>(psql, new { Id = Id }).ToList();
                    }
                    return problemWaybillModel;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("查询失败,错误：" + ex.Message);
            }

        }
        public static bool DeleteProblemWaybill(ProblemWaybillModel problemWaybillModel, UserSession userSession)
        {
            // Deletes a problem waybill and its photo records in one transaction, then logs the
            // deletion. An Id that is missing or below 1 is rejected before any database work. A
            // row that does not exist makes the method throw rather than return false.
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                if (problemWaybillModel == null || !problemWaybillModel.Id.HasValue || problemWaybillModel.Id < 1)
                    throw new Exception("删除内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    // The existence check runs inside the transaction, so it sees the same state
                    // as the delete that follows.
                    var tresult = conn.Query<ProblemWaybillModel>("select FId as Id,FNUMBER Number,FContainerNo ContainerNo from T_BD_PROBLEMWAYBILL where FID=@Id ", new { Id = problemWaybillModel.Id }, transaction).ToList();
                    if (tresult != null && tresult.Count() > 0)
                    {
                    }
                    else
                    {
                        throw new Exception("问题件不存在!");
                    }

                    // Both statements run as one batch on the same @Id, so the waybill row and its
                    // photo rows are removed together.
                    string sql = string.Format($@"delete T_BD_PROBLEMWAYBILL  where FID = @Id;
                    delete T_BD_FILE where TABLEDATAID=@Id and FORTABLE ='T_BD_PROBLEMWAYBILL' and TYPE = 'ProblemWaybill' ");
                    int delResult = conn.Execute(sql, new { Id = problemWaybillModel.Id }, transaction);


                    // The operation log is written after the commit. An exception from logging
                    // therefore still reaches the caller, even though the deletion stays
                    // committed.
                    transaction.Commit();
                    result = true;

                    List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                    operationLogModels.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = problemWaybillModel.Id,
                        TableName = "T_BD_PROBLEMWAYBILL",
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "问题件删除",
                        Contents = string.Format("问题件删除成功", StringUtils.JsonToString(tresult)),
                        JsonData = "",
                        Remarks = ""
                    });
                    CommonDALHelper.WriteOperateLog_D(operationLogModels);
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;

        }

        /// <summary>
        /// 批量接收运单
        /// </summary>
        /// <param name="batchReceiveDelivery"></param>
        /// <returns></returns>
        public static bool BatchReceiveDeliveryOrder(BatchReceiveDeliveryOrder batchReceiveDelivery)
        {
            // Inserts a batch of delivery orders into T_SAL_DELIVER inside one transaction. The
            // whole batch is rejected when any of its order numbers already exists under any of
            // its container numbers.
            bool result = false;
            try
            {
                if (batchReceiveDelivery == null)
                {
                    throw new Exception("未接收到数据");
                }
                if (batchReceiveDelivery.deliveryOrders == null || batchReceiveDelivery.deliveryOrders.Count < 1)
                {
                    throw new Exception("运单信息不可为空 ");
                }
                IDbTransaction transaction = null;

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {


                    string sql = "";
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    if (batchReceiveDelivery.deliveryOrders != null && batchReceiveDelivery.deliveryOrders.Count > 0)
                    {
                        // Dapper expands each list into an IN (...) parameter set. Numbers and
                        // containers are matched independently, not as pairs. For example, a batch
                        // of (A,C1) and (B,C2) is rejected if an existing row holds (A,C2).
                        List<string> orderNumbers = batchReceiveDelivery.deliveryOrders.Select(s => s.Number).ToList();
                        List<string> containerNos = batchReceiveDelivery.deliveryOrders.Select(s => s.ContainerNo).Distinct().ToList();
                        sql = $@"select FID Id,FNUMBER Number from  T_SAL_DELIVER where FNUMBER in @OrderNumbers and FContainerNo in @ContainerNos;";
                        List<DeliveryOrderModel> deliveryOrders = conn.Query<DeliveryOrderModel>(sql, new { OrderNumbers = orderNumbers, ContainerNos = containerNos }, transaction).ToList();
                        if (deliveryOrders != null && deliveryOrders.Count > 0)
                        {
                            List<string> repNumbers = deliveryOrders.Select(s => s.Number.ToString()).ToList();
                            // The message names every already-stored number found, and nothing in
                            // the batch is inserted.
                            throw new Exception($"单号:{string.Join(",", repNumbers)}重复，请核查！");
                        }
                        foreach (var item in batchReceiveDelivery.deliveryOrders)
                        {
                            // The insert column and value lists are built separately for each
                            // item. A null format aborts the loop before Commit, so the
                            // transaction is disposed uncommitted and the earlier inserts in the
                            // batch are not kept.
                            SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(item);
                            if (searchFormate == null)
                                throw new Exception("插入内容不能为空！");

                            sql = $@"insert T_SAL_Deliver {searchFormate.InsertField}
                                                                    values {searchFormate.InsertValue};";
                            int ret = conn.Execute(sql, item, transaction);

                        }
                    }
                    transaction.Commit();
                    result = true;
                }



            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 导出司机派送清单
        /// </summary>
        /// <param name="batchDeliveryOrder"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string ExportDriverDeliveryOrder2(BatchDeliveryOrder batchDeliveryOrder, UserSession userSession)
        {
            // Exports the chosen delivery orders as a single driver list. Ids holds T_SAL_DELIVER
            // FIDs, and all of them go into one V_DeliveryLineModel. Only the bare file name is
            // returned, which is relative to the export directory.
            string exportfileName = "";
            V_DeliveryLineModel vDeliveryLineModel = new V_DeliveryLineModel();
            try
            {
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                {
                    throw new Exception("请传入运单号");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {


                    string sql = "";

                    //获取导出目录
                    string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //导出目录
                    string exportFileDirectory = $@"{exportFilePath}\{ExportFilePath.ExportPath}";
                    //导出模板
                    string exportTemplate = $@"{exportFilePath}\{ExportFilePath.ExportDriverDeliveryOrderTemplate}";


                    //删除文件
                    FileHelper.DeleteSpecialDirectoryData($@"{exportFileDirectory}", 5);

                    // Ids is a comma-separated list: "12,34,,56" becomes [12, 34, 56]. An entry
                    // made only of spaces, or of any non-digit text, makes long.Parse throw.
                    List<long> ids = batchDeliveryOrder.Ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s.Trim())).ToList();
                    // A null FUrgentLevel is treated as 99 in both the selected column and the
                    // sort, so such orders come after any lower level. Within the same level, the
                    // newest FID comes first.
                    sql = $@"select sd.FID Id,sd.FSTATUS Status,sd.FNUMBER Number,isnull(sd.FVOLUME, 0) DeliverVolume
                                    ,isnull(sd.FISSHOWADDRESS,'0') IsShowAddress,sd.FMARKS Marks
                                           ,isnull(sd.FQTY,0) as QTY,isnull(sd.FWeight,0) Weight 
                                            ,mbs.FNAME ModiferName,Convert(nvarchar,sd.FModifyDate,20) ModifyDate,cbs.FNAME CreaterName,Convert(nvarchar,sd.FCREATEDATE,20) CreateDate
                                            ,sd.FShipToCountry ShipToCountry,cbsi.FNAME ShipToCountryName ,sd.FSHIPTOSTATE ShipToState,sd.FSHIPTOCITY ShipToCity,sd.FSHIPTOADDR ShipToADDR
                                            ,sd.FSHIPTOCONTACT ShipToContact,sd.FSHIPTOTEL ShipToTel,sd.FShipToPostCode ShipToPostCode,sd.FREMARKS Remarks
                                            ,Convert(nvarchar,sd.FSTORAGEDATE,20) StorageDate,sd.FShipToSTATE ShipToState
                                            ,sd.FCONTAINERNO as ContainerNo,isnull(sd.FUrgentLevel,99) UrgentLevel,sd.FPICKUPSITEID PickUpSiteId
                                            ,sd.FEXPRESSNO ExpressNo,ztzd.FNUMBER PickUpSiteName,ztzd.FNAME PickUpSiteAddress,ztzd.FREMARKS PickUpTel
                                            ,sd.FDELIVERYDATEINFO DeliveryDateInfo,Convert(nvarchar,sd.FPICKUPTIME,20) PickUpTime
                                            from T_SAL_DELIVER sd
                                            left join T_BD_STAFF cbs on sd.FCREATERID=cbs.FId --创建人
                                            left join T_BD_STAFF mbs on sd.FMODIFIERID=mbs.FId --修改人
                                            left join T_BD_SUPPORTINFO cbsi on sd.FShipToCountry=cbsi.FID --收件人国家
                                            left join T_BD_SUPPORTINFO ztzd on sd.FPICKUPSITEID=ztzd.FID --自提站点
										    --left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER
											--left join T_SAL_CONTAINER sc on sc.FINSIDENO=sd.FCONTAINERNO
											--left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID and scw.FCONTAINERID=sc.FID
                                            left join T_SAL_DELIVER_LINE sdl on sdl.FWAYBILLID=sd.FID
                                          where sd.FID  in @Ids order by isnull(sd.FUrgentLevel,99), sd.FId desc;";
                    List<V_DeliveryOrderModel> deliveryOrders = conn.Query<V_DeliveryOrderModel>(sql, new { Ids = ids }).ToList();
                    vDeliveryLineModel.deliveryOrders = deliveryOrders;

                    // The name is stamped to the second with yyyyMMddHHmmss, so it carries 14
                    // digits after the "DriverDeliveryOrder_" prefix.
                    exportfileName = "DriverDeliveryOrder_" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    string exportName = ExcelHeper.ExportDriverDeliveryOrder2(userSession, exportTemplate, $@"{exportFileDirectory}\{exportfileName}",
                        vDeliveryLineModel);
                    // The log records the full model that was sent to the Excel writer.
                    logger.Info("司机派送清单" + StringUtils.JsonToString(vDeliveryLineModel));
                }



            }
            catch (Exception ex)
            {
                throw ex;
            }
            return exportfileName;
        }

        /// <summary>
        /// 导出司机派送清单
        /// </summary>
        /// <param name="batchDeliveryOrder"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string ExportDriverDeliveryOrder(BatchDeliveryOrder batchDeliveryOrder, UserSession userSession)
        {
            // Exports driver lists grouped by delivery line. Ids holds T_SAL_DELIVERLINE FIDs.
            // Each line is loaded with its driver and vehicle details, and then the orders linked
            // to it are attached. When no line matches, no file is written and an empty string is
            // returned.
            string exportfileName = "";
            List<V_DeliveryLineModel> vDeliveryLineModels = new List<V_DeliveryLineModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                {
                    throw new Exception("请传入运单号");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {


                    string sql = "";

                    List<long> ids = batchDeliveryOrder.Ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s.Trim())).ToList();
                    // Driver fields come from T_BD_STAFF, where FREMARKS is read as DriverIC.
                    // VehicleNo comes from T_BD_SUPPORTINFO by FVEHICLEID. Both are null when the
                    // line has no matching row.
                    sql = $@"select sdl.FID Id, sdl.FNUMBER Number,sdl.FAREA Area,sdl.FSTATUS Status,sdl.FADDRESSCOUNT AddressCount,sdl.FVOLUME Volume,sdl.FREMARKS Remarks
                        ,Convert(nvarchar,sdl.FModifyDate,20) ModifyDate  ,Convert(nvarchar,sdl.FPICKUPTIME,20) PickUpTime ,FSTARTDELIVERYDATEINFO DeliveryDateInfo
                        ,sdl.FUNITPRICE UnitPrice,sdl.FOTHEREXPENSES OtherExpenses,sdl.FTOTALEXPENSES TotalExpenses,sdl.FADVANCECHARGE AdvanceCharge
                        ,sdl.FDRIVERID DriverId,sbs.FNAME DriverName,sbs.FTEL DriverTel,sbs.FADDRESS DriverAddress,sbs.FREGION Region,sbs.FAGE DriverAge
                        ,sdl.FVEHICLEID VehicleId,vbs.FNUMBER VehicleNo,sbs.FREMARKS DriverIC
                        ,sdl.FDELIVERYDATEINFO DeliveryDateInfo
                        from T_SAL_DELIVERLINE sdl
                        left join T_BD_STAFF sbs on sbs.FID=sdl.FDRIVERID
                        left join T_BD_SUPPORTINFO vbs on sdl.FVEHICLEID=vbs.FID --车辆信息
                        where sdl.FID in @Ids ;";
                    vDeliveryLineModels = conn.Query<V_DeliveryLineModel>(sql, new { Ids = ids }).ToList();
                    // Old export files are cleared and the template paths are resolved only once
                    // at least one line was found.
                    if (vDeliveryLineModels != null && vDeliveryLineModels.Count > 0)
                    {
                        //获取导出目录
                        string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        //导出目录
                        string exportFileDirectory = $@"{exportFilePath}\{ExportFilePath.ExportPath}";
                        //导出模板
                        string exportTemplate = $@"{exportFilePath}\{ExportFilePath.ExportDriverDeliveryOrderTemplate}";


                        //删除文件
                        FileHelper.DeleteSpecialDirectoryData($@"{exportFileDirectory}", 5);

                        // One order query runs per line, so n lines cost n+1 queries in total.
                        // Each result is stored on its line model, which is then handed whole to
                        // the Excel writer.
                        foreach (var item in vDeliveryLineModels)
                        {
                            // In this query, sdl is the T_SAL_DELIVER_LINE link table. Its FLINEID
                            // selects the orders of the current line, with the same
                            // urgency-then-newest ordering as the single-list export.
                            sql = $@"select sd.FID Id,sd.FSTATUS Status,sd.FNUMBER Number,isnull(sd.FVOLUME, 0) DeliverVolume
                                    ,isnull(sd.FISSHOWADDRESS,'0') IsShowAddress,sd.FMARKS Marks
                                           ,isnull(sd.FQTY,0) as QTY,isnull(sd.FWeight,0) Weight 
                                            ,mbs.FNAME ModiferName,Convert(nvarchar,sd.FModifyDate,20) ModifyDate,cbs.FNAME CreaterName,Convert(nvarchar,sd.FCREATEDATE,20) CreateDate
                                            ,sd.FShipToCountry ShipToCountry,cbsi.FNAME ShipToCountryName ,sd.FSHIPTOSTATE ShipToState,sd.FSHIPTOCITY ShipToCity,sd.FSHIPTOADDR ShipToADDR
                                            ,sd.FSHIPTOCONTACT ShipToContact,sd.FSHIPTOTEL ShipToTel,sd.FShipToPostCode ShipToPostCode,sd.FREMARKS Remarks
                                            ,Convert(nvarchar,sd.FSTORAGEDATE,20) StorageDate,sd.FShipToSTATE ShipToState
                                            ,sd.FCONTAINERNO as ContainerNo,isnull(sd.FUrgentLevel,99) UrgentLevel,sd.FPICKUPSITEID PickUpSiteId
                                            ,sd.FEXPRESSNO ExpressNo,ztzd.FNUMBER PickUpSiteName,ztzd.FNAME PickUpSiteAddress,sd.FUpdateRemarks UpdateRemarks
                                            from T_SAL_DELIVER sd
                                            left join T_BD_STAFF cbs on sd.FCREATERID=cbs.FId --创建人
                                            left join T_BD_STAFF mbs on sd.FMODIFIERID=mbs.FId --修改人
                                            left join T_BD_SUPPORTINFO cbsi on sd.FShipToCountry=cbsi.FID --收件人国家
                                            left join T_BD_SUPPORTINFO ztzd on sd.FPICKUPSITEID=ztzd.FID --自提站点
										    --left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER
											--left join T_SAL_CONTAINER sc on sc.FINSIDENO=sd.FCONTAINERNO
											--left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID and scw.FCONTAINERID=sc.FID
                                            left join T_SAL_DELIVER_LINE sdl on sdl.FWAYBILLID=sd.FID
                                            where sdl.FLINEID=@Id order by isnull(sd.FUrgentLevel,99), sd.FId desc;";
                            List<V_DeliveryOrderModel> deliveryOrders = conn.Query<V_DeliveryOrderModel>(sql, new { Id = item.Id }).ToList();
                            item.deliveryOrders = deliveryOrders;
                        }

                        exportfileName = "DriverDeliveryOrder_" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                        string exportName = ExcelHeper.ExportDriverDeliveryOrder(userSession, exportTemplate, $@"{exportFileDirectory}\{exportfileName}",
                            vDeliveryLineModels);
                        logger.Info("司机派送清单" + StringUtils.JsonToString(vDeliveryLineModels));
                    }
                }



            }
            catch (Exception ex)
            {
                throw ex;
            }
            return exportfileName;
        }

        /// <summary>
        /// 推送运单号，添加相应的运单轨迹
        /// </summary>
        /// <param name="batchDeliveryOrder"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool PushNumberAddWaybillTrack(BatchDeliveryOrder  batchDeliveryOrder, UserSession userSession)
        {
            // Sends batchDeliveryOrder as JSON to an external tracking service; no database is
            // used. The response "code" decides the outcome. "0" returns true, and "1" throws with
            // the service's "msg" text. Any other code, or a missing one, returns false.
            bool result = false;
            try
            {
                string requestUrl = "https://tracking.partner.example/api/Container/BatchAddWaybillTrackByNumber";
                string contentType = "application/json;charset=utf-8";
                string postData = JsonConvert.SerializeObject(batchDeliveryOrder);
                string releaseResult = CommonFun.HttpPostData(requestUrl, postData, Encoding.UTF8, contentType);
                // A response that is not a JSON object makes the deserialization throw before the
                // log line runs, so that exchange is not logged.
                JObject jsonObj = JsonConvert.DeserializeObject<JObject>(releaseResult);
                logger.Info("推送运单号到合作方添加相应运单轨迹，参数" + postData + "返回Json：" + releaseResult);
                // The code is compared as a string, so a numeric 0 in the JSON is read as the text
                // "0" and still counts as success.
                if (!string.IsNullOrWhiteSpace(jsonObj.Value<string>("code")) && jsonObj.Value<string>("code") == "0")
                {
                    result = true;
                }
                else if (!string.IsNullOrWhiteSpace(jsonObj.Value<string>("code")) && jsonObj.Value<string>("code") == "1")
                {
                    throw new Exception(jsonObj.Value<string>("msg"));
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
