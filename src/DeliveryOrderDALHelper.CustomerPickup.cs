/*
 * Records customer pickups of delivery orders and adds problem waybills in SQL Server through
 * Dapper. The single pickup path selects deliveries by number or by an id list, then checks each
 * delivery's pickup state against the requested operation type. Inside one transaction it then
 * writes sign-for image rows and updates the deliveries, and adds tracking and operation logs
 * after commit. The batch path does the same for a list of ids and uses a stored ID card as its
 * picked-up marker. The PDA path resolves a waybill number to its newest delivery, checks the
 * shift mark (Marks) and passes that single id to the batch path. AddProblemWaybill inserts a
 * problem waybill and its photos after checking that the number is not already present.
 */
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;


namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        //保存客户取货
        public static bool SaveDeliveryOrderCustomerPickup(UserSession userSession, CustomerPickUpModel customerPickUpModel)
        {
            // ret stays false unless the update changes at least one row; validation failures
            // throw instead of returning false.
            bool ret = false;
            // Declared outside the try so the catch block can log whatever deliveries had been
            // read before the failure.
            List<DeliveryOrderModel> deliveryOrderModelList = new List<DeliveryOrderModel>();
            SupportTrackModel supportTrackModel = new SupportTrackModel();
            IDbTransaction trans = null;
            try
            {
                // Either a number or an id list is enough; the request is rejected only when both
                // are blank.
                if (string.IsNullOrWhiteSpace(customerPickUpModel.Number) && string.IsNullOrWhiteSpace(customerPickUpModel.Ids))
                {
                    throw new Exception("请输入运单号");
                }
                if (customerPickUpModel.ImageList == null || customerPickUpModel.ImageList.Count <= 0)
                {
                    throw new Exception("请上传签收单");
                }

                // Collects numbers of YH-type orders with the first "YH" removed, without
                // duplicates, for the track push after commit.
                List<string> idList = new List<string>();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The same strWhere is spliced into both the select and the update, so both
                    // statements touch the same rows.
                    string strWhere = "";
                    List<long> idParams = new List<long>();
                    if (!string.IsNullOrWhiteSpace(customerPickUpModel.Number))
                    {
                        strWhere = " sd.FNumber=@Number;";
                    }
                    // When both Number and Ids are given, this branch runs second and overwrites
                    // strWhere, so the id list decides the rows and Number appears only in
                    // messages and logs.
                    if (!string.IsNullOrWhiteSpace(customerPickUpModel.Ids))
                    {
                        // Example: "12, 7,,12" gives [12, 7, 12]; blank entries are skipped, and a
                        // non-numeric entry makes Convert.ToInt64 throw, which the catch below
                        // logs and rethrows.
                        idParams = customerPickUpModel.Ids.Split(',')
                            .Where(s => !string.IsNullOrWhiteSpace(s))
                            .Select(s => Convert.ToInt64(s.Trim()))
                            .ToList();
                        strWhere = " sd.FID in @IdParams;";
                    }

                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // The transaction covers the select, the file inserts and the update; if an
                    // exception escapes before Commit, disposing the connection rolls the work
                    // back.
                    trans = conn.BeginTransaction();

                    // The isnull defaults mean an unset IsSelfPickup reads as "0", which the
                    // checks below treat as not converted to self-pickup.
                    string strSql = string.Format(@"select sd.FID as Id,sw.FID WaybillId,sd.FSTATUS as Status,sd.FNUMBER Number,isnull(sd.FISSHOWADDRESS, '0') IsShowAddress
                                    ,isnull(sd.FISSELFPICKUP,'0') IsSelfPickup,FPLATENO PlateNo,sd.FORDERTYPE OrderType from T_SAL_Deliver sd
                                            left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER
			
                        where  {0} ;", strWhere);
                    // Both parameters are always passed; Dapper expands IdParams into a list only
                    // where the SQL names it.
                    deliveryOrderModelList = conn.Query<DeliveryOrderModel>(strSql, new { Number = customerPickUpModel.Number, IdParams = idParams }, transaction: trans).ToList();
                    // These are delivery ids, not waybill ids, of deliveries with no joined
                    // waybill; they get delivery-level tracks after commit.
                    List<long> trackWaybillIds = deliveryOrderModelList.Where(w => w.WaybillId == null || w.WaybillId <= 0).Select(s => s.Id ?? 0).ToList();
                    // Takes every delivery's joined waybill id, with 0 where no waybill was
                    // joined.
                    List<long> waybillIds = deliveryOrderModelList.Select(s => s.WaybillId ?? 0).ToList();
                    if (deliveryOrderModelList != null && deliveryOrderModelList.Count > 0)
                    {
                        List<string> hasPickUp = new List<string>();//未转自提
                        List<string> hasPlateNo = new List<string>();//已经取货
                        List<string> hasWayBill = new List<string>();//未绑定运单
                        List<string> noProblems = new List<string>(); //还未取货的
                        foreach (DeliveryOrderModel deliveryOrderModel in deliveryOrderModelList)
                        {
                            // The check depends on OperationType: for "客户取货" a non-empty PlateNo
                            // means the goods were already picked up; for "修改取货信息" an empty
                            // PlateNo means there is no pickup yet to edit.
                            if (!string.IsNullOrWhiteSpace(deliveryOrderModel.PlateNo) && customerPickUpModel.OperationType == "客户取货")
                            {
                                hasPlateNo.Add(deliveryOrderModel.Number);
                            }
                            else if (string.IsNullOrWhiteSpace(deliveryOrderModel.PlateNo) && customerPickUpModel.OperationType == "修改取货信息")
                            {
                                noProblems.Add(deliveryOrderModel.Number);
                            }
                            // A customer pickup also requires that the delivery was converted to
                            // self-pickup; "0" means it was not.
                            if (deliveryOrderModel.IsSelfPickup == "0" && customerPickUpModel.OperationType == "客户取货")
                                hasPickUp.Add(deliveryOrderModel.Number);
                            if (deliveryOrderModel.WaybillId == null || deliveryOrderModel.WaybillId <= 0)
                                hasWayBill.Add(deliveryOrderModel.Number);
                            // Example: Number "YH123" with OrderType "YH" adds "123"; only the
                            // first occurrence of "YH" is removed.
                            if (!string.IsNullOrWhiteSpace(deliveryOrderModel.OrderType) && deliveryOrderModel.OrderType == "YH" && !string.IsNullOrWhiteSpace(deliveryOrderModel.Number))
                            {
                                var number = BaseDataDALHelper.ReplaceFirstOccurrence(deliveryOrderModel.Number, "YH", "");
                                if (!idList.Contains(number))
                                {
                                    idList.Add(number);
                                }
                            }
                        }
                        // The checks throw in a fixed order, so when several problems exist only
                        // the first is reported: not self-pickup, then already picked up, then not
                        // yet picked up. Each message lists all offending numbers joined by
                        // commas.
                        if (hasPickUp != null && hasPickUp.Count > 0)
                        {
                            throw new Exception(string.Format("运单{0}未转自提运单不可操作客户取货",
                                string.Join(",", hasPickUp.ToArray())));
                        }
                        if (hasPlateNo != null && hasPlateNo.Count > 0)
                        {
                            throw new Exception(string.Format("运单{0}已经取货，不可重复取货",
                                string.Join(",", hasPlateNo.ToArray())));
                        }
                        if (noProblems != null && noProblems.Count > 0)
                        {
                            throw new Exception(string.Format("运单{0}未取货，不可修改取货信息",
                                string.Join(",", noProblems.ToArray())));
                        }
                    }
                    else
                    {
                        // Reached when no row matched; the message shows Number even when the id
                        // list was the filter.
                        throw new Exception(string.Format("运单{0}未找到", customerPickUpModel.Number));
                    }
                    List<string> imageList = customerPickUpModel.ImageList;
                    List<object> insertNotes = new List<object>();
                    if (imageList.Count < 1)
                    {
                        throw new Exception(string.Format("签收必须有一张图片才可以操作"));
                    }
                    // At most 5 images are allowed; with 3 images and 2 deliveries the loop below
                    // builds 6 file rows.
                    if (imageList.Count > 5)
                    {
                        throw new Exception(string.Format("签收图片不可超过5张"));
                    }
                    // One file row per image for each delivery, keyed by its own delivery id.
                    foreach (DeliveryOrderModel delivery in deliveryOrderModelList)
                    for (int i = 0; i < imageList.Count; i++)
                    {
                        var image = imageList[i];
                        var item = new
                        {
                            TableDataId = delivery.Id,
                            ImageUri = image,
                            ForTable = "T_SAL_DELIVER",
                            Type = "SignFor"
                        };
                        insertNotes.Add(item);
                    }
                    //插入新的
                    strSql = string.Format(@"insert T_BD_FILE(TABLEDATAID,FORTABLE,FILEURL,TYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                    // Dapper runs the insert once for each element of insertNotes.
                    var insertRet = conn.Execute(strSql, insertNotes, transaction: trans);
                    //修改信息
                    strSql = string.Format(@"update  sd set sd.FSTATUS=@Status,sd.FPLATENO=@PlateNo,sd.FPickUpTime=@PickUpTime,sd.FPickUpTel=@PickUpTel
                        ,sd.FModifierId=@ModifierId,sd.FMODIFYDATE=getdate(),FSIGNFORDATE=getdate(),FSIGNFORID=@ModifierId from T_SAL_Deliver sd
                                             where {0};", strWhere);
                    // Sets the status to SelfPickUped and stores plate number, pickup time and
                    // phone. The current user is stamped as both modifier and signer, with server
                    // time for the modify and sign-for dates.
                    var result = conn.Execute(strSql, new { ModifierId = userSession.UserId, PlateNo = customerPickUpModel.PlateNo, PickUpTel = customerPickUpModel.PickUpTel,
                        PickUpTime = customerPickUpModel.PickUpTime, Status = DeliveryStatus.SelfPickUped, Number = customerPickUpModel.Number, IdParams = idParams }, transaction: trans);
                    // Commit comes before tracking and logging, so an error in those later steps
                    // still reaches the caller but does not undo the pickup.
                    trans.Commit();

                    // result is the number of delivery rows the update changed.
                    ret = result > 0;
                    if (ret)
                    {
                        //如果派送的物流支持了轨迹，有绑定过运单，保存产生的轨迹
                        var supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("YPS");
                        // supportInfo is used without a null check here, unlike the batch method;
                        // tracking runs only when the "YPS" support entry has a positive id.
                        if (supportInfo.Id != null && supportInfo.Id > 0)
                        {
                            // Adds delivery-level tracks under the support entry's id for
                            // deliveries that have no bound waybill.
                            if (trackWaybillIds != null && trackWaybillIds.Count > 0)
                            {
                                //中转记录
                                BatchAddDeliverTrack(trackWaybillIds, Convert.ToInt64(supportInfo.Id), userSession);
                            }
                            if (waybillIds != null && waybillIds.Count > 0)
                            {
                                // Waybill ids travel to the track helper as one comma-joined
                                // string.
                                supportTrackModel = new SupportTrackModel();
                                supportTrackModel.TrackId = supportInfo.Id;
                                supportTrackModel.ids = string.Join(",", waybillIds.ToArray());
                                supportTrackModel.CreateDate = DateTime.Now.ToString();
                                TrackDALHelper.BatchAddWayBillTrack(supportTrackModel, userSession);
                            }
                        }
                        //推送YH单号的轨迹
                        if (idList != null && idList.Count > 0)
                        {
                            // The track push for YH orders uses operation type "YPS" and the
                            // caller's Token, with Number holding the stripped numbers joined by
                            // commas.
                            BatchDeliveryOrder batchDeliveryOrder = new BatchDeliveryOrder
                            {
                                Number = string.Join(",", idList),
                                OperationType = "YPS",
                                OperationTime = DateTime.Now.ToString(),
                                Token = customerPickUpModel.Token
                            };
                            PushNumberAddWaybillTrack(batchDeliveryOrder, userSession);
                        }
                        //写入日志
                        List<OperationLogModel> operationLogModelList = new List<OperationLogModel>();
                        // One log entry per delivery; the operate type and content are built from
                        // OperationType.
                        foreach (var add in deliveryOrderModelList)
                        {
                            operationLogModelList.Add(new OperationLogModel()
                            {
                                UserId = userSession.UserId,
                                BillId = add.Id,
                                TableName = DBTableName.Deliver,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "派送订单" + customerPickUpModel.OperationType,
                                Contents = string.Format("运单{0}" + customerPickUpModel.OperationType + "成功", add.Number),
                                JsonData = "",
                                Remarks = ""
                            });
                        }
                        // Logs the request and the deliveries read, serialized as JSON, before the
                        // operation log is written.
                        logger.Info("派送订单" + customerPickUpModel.OperationType + "成功，参数：" + JsonConvert.SerializeObject(customerPickUpModel) + ",查询得到信息：" + JsonConvert.SerializeObject(deliveryOrderModelList));
                        //写操作日志
                        CommonDALHelper.WriteOperateLog(operationLogModelList);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the request and any deliveries already loaded, then rethrows; errors raised
                // after commit also land here.
                logger.Info("派送订单" + customerPickUpModel.OperationType + "失败，参数：" + JsonConvert.SerializeObject(customerPickUpModel) + ",查询得到信息：" + JsonConvert.SerializeObject(deliveryOrderModelList) + ",错误：" + ex.Message);
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// 批量客户取货（东马）
        /// </summary>
        public static bool BatchSaveDeliveryOrderCustomerPickup(UserSession userSession, CustomerPickUpModel customerPickUpModel)
        {
            // All input checks run before any connection opens, and each failure throws a message
            // meant for the user.
            if (customerPickUpModel == null || string.IsNullOrWhiteSpace(customerPickUpModel.Ids))
                throw new Exception("请选择需要取货的运单");
            if (string.IsNullOrWhiteSpace(customerPickUpModel.IdCard))
                throw new Exception("请输入身份证号");
            if (string.IsNullOrWhiteSpace(customerPickUpModel.PickUpTel))
                throw new Exception("请输入取货人电话");
            if (string.IsNullOrWhiteSpace(customerPickUpModel.PickUpTime))
                throw new Exception("请输入取货时间");
            if (customerPickUpModel.ImageList == null || customerPickUpModel.ImageList.Count < 1)
                throw new Exception("请上传签收单");
            // Uses the same 1–5 image range as the single pickup method.
            if (customerPickUpModel.ImageList.Count > 5)
                throw new Exception("签收图片不可超过5张");

            var ids = new List<long>();
            try
            {

                // Distinct matters because the row-count check below compares against ids.Count:
                // "5, 5" becomes [5] and does not fail that check.
                ids = customerPickUpModel.Ids.Split(',')
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Select(s => Convert.ToInt64(s.Trim()))
                    .Distinct()
                    .ToList();
            }
            catch
            {
                // Any parse failure, such as "5,abc", is reported as a format error in place of
                // the conversion exception.
                throw new Exception("运单ID格式不正确");
            }
            // Reached when the input holds only commas or blanks.
            if (ids.Count == 0)
                throw new Exception("请选择需要取货的运单");
            var deliveryOrderModelList = new List<DeliveryOrderModel>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    conn.Open();
                    // Disposing the transaction rolls back unless Commit is reached, so every
                    // throw inside this block leaves the tables unchanged.
                    using (var trans = conn.BeginTransaction())
                    {
                        var sql = @"
                            select sd.FID Id, sw.FID WaybillId, sd.FSTATUS Status,
                                   sd.FNUMBER Number, isnull(sd.FISSELFPICKUP,'0') IsSelfPickup,
                                   sd.FIDCARD IdCard, sd.FORDERTYPE OrderType
                            from T_SAL_DELIVER sd
                            left join T_SAL_WAYBILL sw on sw.FNUMBER = sd.FNUMBER
                            where sd.FID in @Ids;";
                        deliveryOrderModelList = conn.Query<DeliveryOrderModel>(sql, new { Ids = ids }, transaction: trans).ToList();
                        // Fewer rows than distinct ids means at least one id was not found.
                        if (deliveryOrderModelList.Count != ids.Count)
                            throw new Exception("部分运单未找到，请刷新后重新选择");

                        // Every delivery must already be converted to self-pickup; all failing
                        // numbers are listed together.
                        var notPickUp = deliveryOrderModelList.Where(d => d.IsSelfPickup == "0").Select(d => d.Number).ToList();
                        if (notPickUp.Count > 0)
                            throw new Exception(string.Format("运单{0}未转自提，不可操作客户取货", string.Join(",", notPickUp)));

                        // In this path a stored ID card, not a plate number, marks a delivery as
                        // already picked up; the update below writes that card.
                        var hasPickUp = deliveryOrderModelList.Where(d => !string.IsNullOrWhiteSpace(d.IdCard)).Select(d => d.Number).ToList();
                        if (hasPickUp.Count > 0)
                            throw new Exception(string.Format("运单{0}已经取货，不可重复取货", string.Join(",", hasPickUp)));

                        // Builds the cross product: each delivery gets one file row per image, so
                        // 2 deliveries and 3 images give 6 rows.
                        var insertNotes = deliveryOrderModelList.SelectMany(delivery =>
                            customerPickUpModel.ImageList.Select(imageUrl => new
                            {
                                TableDataId = delivery.Id,
                                ImageUri = imageUrl,
                                ForTable = "T_SAL_DELIVER",
                                Type = "SignFor"
                            })).ToList();
                        conn.Execute(@"
                            insert T_BD_FILE(TABLEDATAID,FORTABLE,FILEURL,TYPE)
                            values(@TableDataId,@ForTable,@ImageUri,@Type);",
                            insertNotes, transaction: trans);

                        // Besides the pickup details this also sets FISSELFPICKUP to 1, and the ID
                        // card is stored trimmed.
                        var updateSql = @"
                            update T_SAL_DELIVER
                            set FSTATUS = @Status,
                                FIDCARD = @IdCard,
                                FPICKUPTIME = @PickUpTime,
                                FPICKUPTEL = @PickUpTel,
                                FMODIFIERID = @ModifierId,
                                FMODIFYDATE = getdate(),
                                FSIGNFORDATE = getdate(),
                                FSIGNFORID = @ModifierId,
                                FISSELFPICKUP = 1
                            where FID in @Ids;";
                        var affected = conn.Execute(updateSql, new
                        {
                            Status = DeliveryStatus.SelfPickUped,
                            IdCard = customerPickUpModel.IdCard.Trim(),
                            PickUpTime = customerPickUpModel.PickUpTime,
                            PickUpTel = customerPickUpModel.PickUpTel,
                            ModifierId = userSession.UserId,
                            Ids = ids
                        }, transaction: trans);
                        // Needs exactly one changed row per id; otherwise it throws before Commit,
                        // and the image inserts are rolled back too.
                        if (affected != ids.Count)
                            throw new Exception("部分运单取货失败，请重试");
                        trans.Commit();
                    }

                    // Runs after commit; a missing or non-positive support entry skips tracking
                    // without an error.
                    var supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("YPS");
                    if (supportInfo != null && supportInfo.Id != null && supportInfo.Id > 0)
                    {
                        // Deliveries with no joined waybill get delivery-level tracks, keyed by
                        // delivery id.
                        var trackWaybillIds = deliveryOrderModelList.Where(d => !d.WaybillId.HasValue || d.WaybillId.Value <= 0).Select(d => d.Id ?? 0).ToList();
                        if (trackWaybillIds.Count > 0)
                            BatchAddDeliverTrack(trackWaybillIds, supportInfo.Id.Value, userSession);

                        // Only positive waybill ids are kept, without duplicates, so deliveries
                        // with no waybill add nothing here.
                        var waybillIds = deliveryOrderModelList.Where(d => d.WaybillId.HasValue && d.WaybillId.Value > 0).Select(d => d.WaybillId.Value).Distinct().ToList();
                        if (waybillIds.Count > 0)
                        {
                            TrackDALHelper.BatchAddWayBillTrack(new SupportTrackModel
                            {
                                TrackId = supportInfo.Id,
                                ids = string.Join(",", waybillIds),
                                CreateDate = DateTime.Now.ToString()
                            }, userSession);
                        }
                    }

                    // One operation log per delivery, written after tracking.
                    var operationLogModelList = deliveryOrderModelList.Select(delivery => new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = delivery.Id,
                        TableName = DBTableName.Deliver,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "派送订单批量客户取货",
                        Contents = string.Format("运单{0}批量客户取货成功", delivery.Number),
                        JsonData = "",
                        Remarks = ""
                    }).ToList();
                    CommonDALHelper.WriteOperateLog(operationLogModelList);
                }
                logger.Info("东马批量客户取货成功，参数：" + JsonConvert.SerializeObject(customerPickUpModel));
                return true;
            }
            catch (Exception ex)
            {
                logger.Info("东马批量客户取货失败，参数：" + JsonConvert.SerializeObject(customerPickUpModel) + "，错误：" + ex.Message);
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }

        /// <summary>
        /// PDA派送端：客户自行取货签收
        /// 仅需运单号 + 班次号(Marks)，系统自动带出运单ID后调用上面的批量方法完成取货/签收。
        /// </summary>
        public static bool SaveDeliveryOrderCustomerPickupByPDA(UserSession userSession, CustomerPickUpModel customerPickUpModel)
        {
            // These failures throw short codes instead of sentences, unlike the other methods.
            if (customerPickUpModel == null || string.IsNullOrWhiteSpace(customerPickUpModel.Number))
                throw new Exception("WAYBILL_REQUIRED");
            if (string.IsNullOrWhiteSpace(customerPickUpModel.Marks))
                throw new Exception("MARKS_REQUIRED");

            // This connection is used only for the lookup and is closed before the batch method
            // opens its own.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The query starts from the waybill table, so an unknown number returns null. The
                // left join gives a null Id when the waybill has no delivery, and ordering by
                // B.FID desc picks the newest delivery.
                var relation = conn.QueryFirstOrDefault<DeliveryOrderModel>(@"
                    select top 1 B.FID Id, B.FMARKS Marks
                    from T_SAL_WAYBILL A
                    left join T_SAL_DELIVER B on A.FNUMBER = B.FNUMBER
                    where A.FNUMBER = @Number
                    order by B.FID desc;", new { Number = customerPickUpModel.Number.Trim() });

                // Covers both an unknown waybill and a waybill without any delivery.
                if (relation == null || !relation.Id.HasValue)
                    throw new Exception("WAYBILL_NOT_FOUND");

                // Marks 为班号，去除首尾空格并忽略大小写后比较
                if (!string.Equals((relation.Marks ?? "").Trim(),
                    customerPickUpModel.Marks.Trim(), StringComparison.OrdinalIgnoreCase))
                    throw new Exception("MARKS_MISMATCH");

                // Overwrites any Ids the caller sent, so exactly this one delivery is picked up;
                // the caller's model is changed in place.
                customerPickUpModel.Ids = relation.Id.Value.ToString();
            }

            // The batch method enforces the remaining requirements: ID card, phone, time, 1–5
            // images, and the self-pickup and already-picked checks.
            return BatchSaveDeliveryOrderCustomerPickup(userSession, customerPickUpModel);
        }

        /// <summary>
        /// 添加派送问题件
        /// </summary>
        public static bool AddProblemWaybill(ProblemWaybillModel problemWaybillModel)
        {
            // Every exception, validation ones included, is caught below and rethrown as a new
            // Exception whose message adds a "添加失败" prefix.
            try
            {
                if (problemWaybillModel == null)
                {
                    throw new Exception("数据不能为空");
                }
                if (string.IsNullOrWhiteSpace(problemWaybillModel.Number))
                {
                    throw new Exception("请输入问题件的运单号");
                }


                IDbTransaction tran = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The helper builds the insert column list and value list from the model, and
                    // both are spliced into the insert statement.
                    SearchFormateModel sfm = CommonFunctionHelper.GetSearchFormate(problemWaybillModel);
                    if (sfm == null)
                    {
                        throw new Exception("数据不能为空");
                    }
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    tran = conn.BeginTransaction();
                    //先判断运单号是否已存在
                    string strSqlVerificationNumber = string.Format(@"select FId from  T_BD_PROBLEMWAYBILL where FNUMBER=@Number"
                       );
                    // Dapper binds @Number from the model's Number property.
                    long? id = conn.QueryFirstOrDefault<long?>(strSqlVerificationNumber, problemWaybillModel, tran);
                    // Any existing row with this number rejects the add; the check runs inside the
                    // same transaction as the insert.
                    if ((id ?? 0) > 0)
                    {
                        //重复添加，返回异常
                        throw new Exception(string.Format("输入的运单号已经添加，请勿重复添加。", problemWaybillModel.Number));

                    }
                    // SCOPE_IDENTITY returns the id of the row just inserted, which becomes each
                    // photo's TableDataId.
                    string strSql = string.Format(@"insert T_BD_PROBLEMWAYBILL {0} values {1};SELECT SCOPE_IDENTITY()", sfm.InsertField, sfm.InsertValue);
                    var result = conn.QueryFirstOrDefault<int>(strSql, problemWaybillModel, tran); ;
                    // When no positive id comes back, the method returns false without committing,
                    // and disposing the connection rolls the insert back.
                    if (result > 0)
                    {
                        //保存问题件的图片
                        if (problemWaybillModel.problemWaybillPhotos != null && problemWaybillModel.problemWaybillPhotos.Count > 0)
                        {
                            List<object> problemWaybillPhotoParameters = new List<object>();
                            foreach (var waybillPhoto in problemWaybillModel.problemWaybillPhotos)
                            {
                                // Photo rows are tagged with type "ProblemWaybill" and table
                                // "T_BD_PROBLEMWAYBILL", mirroring how delivery sign-for images
                                // point at T_SAL_DELIVER.
                                var problemWaybillpara = new
                                {
                                    ProblemWaybillId = result,
                                    ImageUri = waybillPhoto.ImageUri,
                                    Type = "ProblemWaybill",
                                    FORTABLE= "T_BD_PROBLEMWAYBILL"
                                };
                                problemWaybillPhotoParameters.Add(problemWaybillpara);
                            }
                            //插入新的
                            strSql = string.Format(@"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@ProblemWaybillId,@ImageUri,@TYPE,@FORTABLE);");
                            var insertRet = conn.Execute(strSql, problemWaybillPhotoParameters, transaction: tran);
                        }

                        // Commit comes after the photo inserts, so the problem waybill and its
                        // photos are saved together or not at all.
                        tran.Commit();
                        return true ;
                    }
                    else
                    {
                        return false;
                    }
                    
                }
            }
            catch (Exception ex)
            {

                // Only the message survives here; the original exception type and stack trace are
                // not carried over.
                throw new Exception("添加失败,错误：" + ex.Message);
            }
        }



    }
}
