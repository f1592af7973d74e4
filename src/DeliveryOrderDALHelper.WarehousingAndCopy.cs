/*
 * Records waybills as received into an overseas warehouse and copies delivery orders into new
 * delivery rows. Both warehousing methods validate the input and check one company's interception
 * rules inside a transaction on their own connection. They then resolve the waybill's mark to a
 * sorting area, optionally add a track row and write an operation log on that same transaction
 * before committing, and return the area. The first warehousing method inserts a new delivery row
 * built from waybill and container data; the _DM variant instead marks an existing unloaded
 * delivery row as fully scanned. CopyDeliveryOrder loads a source order, overlays its fields onto
 * the caller's model through CopyDeliveryOrderModel, and inserts the result without a transaction.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using log4net;
using System.Data.Common;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {


		/// <summary>
		/// Inserts one delivery row for the waybill and returns its sorting area. If no waybill row
		/// matches the number, nothing is inserted, but the log is still written and committed and
		/// an empty string is returned.
		/// </summary>
		public static string DeliveryOrderWarehousing(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            IDbTransaction dbTransaction = null;
            // Stays empty unless a delivery row is inserted and its mark has an area mapping.
            string area = "";
			// Starts as an empty instance so the failure log has something to serialize if an
			// error occurs before the query replaces it.
			DeliveryOrderModel deliveryOrderModel = new DeliveryOrderModel();
			try
            {
                var sqlStr = "";
                if (insideNOCollectionModel == null || string.IsNullOrWhiteSpace(insideNOCollectionModel.WayBillNumber))
                {
                    throw new Exception(string.Format("传入的参数不对,入仓的单号不可为空! "));
                }
                var number = insideNOCollectionModel.WayBillNumber;
                // A blank time defaults to the current local time as text; this value becomes both
                // StorageDate and the track row's CreateDate.
                if (string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    insideNOCollectionModel.time = DateTime.Now.ToString();
                }
                var delivery = insideNOCollectionModel.WayBillNumber;
                // The duplicate check runs on its own, before the connection and transaction below
                // are opened.
                if (CommonDALHelper.JudgeDeliveryRepeat(delivery)) throw new Exception(string.Format("单号:{0}已入仓，请核查！", insideNOCollectionModel.WayBillNumber));
                // The Id of this cached support record becomes the TrackId of the route row; if it
                // is missing or not positive, no track row is written.
                SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("YDYRGWC");


                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed)
                        sqlConnection.Open();
                    // Every later command is passed this transaction. Any exception before Commit
                    // leaves it uncommitted, and disposing the connection rolls it back, so the
                    // insert, track row and log succeed or fail together.
                    dbTransaction = sqlConnection.BeginTransaction();

                    // Only sessions with this exact LoginCompany value go through the interception
                    // check.
                    if (userSession.LoginCompany == "东马")
                    {
                        // Finds an open interception rule for this step whose FDATE holds a start
                        // date in its first 10 characters and an end date in its last 10, with
                        // today between them inclusive. The rule's FMARKS must equal either the
                        // waybill number itself or the marks stored on that waybill.
                        var sql = $@"
                        SELECT TOP 1 m.FCONTENT
                            FROM T_BD_MESSAGEINTERCEPTION m
                            WHERE m.FLINK = '国外入库'
                              AND m.FSTATUS = '已打开'
                              AND CONVERT(DATE, GETDATE()) BETWEEN 
                                  CONVERT(DATE, LEFT(m.FDATE, 10))
                                  AND CONVERT(DATE, RIGHT(m.FDATE, 10))
                              AND (
                                    -- ① 运单号匹配
                                    m.FMARKS = @WayBillNumber

                                    -- ② 运单唛头匹配
                                    OR EXISTS (
                                        SELECT 1
                                        FROM T_SAL_WAYBILL w
                                        WHERE w.FNUMBER = @WayBillNumber
                                          AND w.FMARKS = m.FMARKS
                                    )
                              )";
                        var res = sqlConnection.QueryFirstOrDefault<string>(sql, new { WayBillNumber = insideNOCollectionModel.WayBillNumber }, dbTransaction);
                        // Any non-blank rule content aborts the whole operation and puts that
                        // content in the message.
                        if (!string.IsNullOrWhiteSpace(res))
                        {
                            throw new Exception("数据已被拦截，请联系管理员，原因：" + res);
                        }
                    }


                    sqlStr = "";
					// Sums quantity, weight and volume per waybill and container. Volume prefers
					// FDELIVERVOLUME and falls back to FVOLUME row by row, so link rows of 3 and 5
					// pieces in one container give QTY 8. A waybill spread over two containers
					// yields two rows, and only the first one is used.
					sqlStr = $@"select vsw.Id, Address as ShipToADDR,Tel as ShipToTel,Postcode ShipToPostCode,Consignees as ShipToContact,State as ShipToState,vsw.City ShipToCity
                    ,vsw.PortId ShipToCountry,sc.FInsideNO ContainerNo,sum(scw.FQTY) QTY,sum(isnull(scw.FDELIVERVOLUME,scw.FVOLUME)) Volume,sum(scw.FWEIGHT) Weight
                    ,sc.FID ContainerId,vsw.Number Number,vsw.PsRemarks Remarks,vsw.Marks,vsw.CustomerId,vsw.CompanyId  --,max(vsw.EndDeliveryId) DeliveryMethodId
                    ,vsw.GoodsName,sc.FExternalNO ExternalNO,sc.FEstimatedArrivalDate ETADate--,vsw.Status
                    from  V_SAL_WayBill vsw 
					left join T_SAL_Container_W scw  on scw.FWAYBILLID = vsw.Id 
                    left join T_SAL_Container sc on scw.FCONTAINERID=sc.FId 
                    where vsw.Number=@Number   --sc.FInsideNO in (@Number)
                    group by vsw.Id,Address,Tel,Postcode,Consignees,vsw.Marks,vsw.CompanyId,vsw.State,vsw.PsRemarks,vsw.GoodsName,sc.FEstimatedArrivalDate
                    ,sc.FInsideNO,sc.FID,vsw.City,vsw.PortId,vsw.Id,vsw.Number,vsw.Marks,vsw.CustomerId,vsw.CompanyId ,sc.FExternalNO--,vsw.Status
                    order by vsw.Marks  ;";
					deliveryOrderModel = sqlConnection.Query<DeliveryOrderModel>(sqlStr, new { Number = number }, dbTransaction).FirstOrDefault();
                    sqlStr = string.Empty;
                    if (deliveryOrderModel != null)
                    {
                        // The new delivery row is written with the unloaded status, which is the
                        // status the _DM variant later requires.
                        deliveryOrderModel.Status = "已卸载";
                        // The waybill id is kept in a local for the track row. The model's Id and
                        // ContainerId are cleared before the model is turned into insert columns
                        // and passed as the parameter source.
                        long container = Convert.ToInt32(deliveryOrderModel.ContainerId);
                        long id = Convert.ToInt32(deliveryOrderModel.Id);
                        deliveryOrderModel.ContainerId = null;
                        deliveryOrderModel.Id = null;
						deliveryOrderModel.StorageDate = insideNOCollectionModel.time;  
                        // GetSearchFormate builds the column list and value list text from the
                        // model; a null result aborts before any insert.
                        var searchFormateModel = CommonFunctionHelper.GetSearchFormate(deliveryOrderModel);
                        if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                        // SCOPE_IDENTITY returns the identity generated by this insert in the same
                        // scope, so num is the new delivery id and a positive value means the row
                        // exists.
                        sqlStr = String.Format(@"insert T_SAL_Deliver {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                        int num = sqlConnection.QueryFirstOrDefault<int>(sqlStr, deliveryOrderModel, dbTransaction);
						if (num > 0)
						{
							// Every mark must be mapped to a sorting area; a missing mapping
							// throws and rolls back the delivery insert.
							sqlStr = @"Select 
                                                     FMARK as Mark,FAREA as Area,FID as Id
                                                   From T_SAL_MARKAREA
                                                  Where FMARK=@Marks; ";
							// The model itself supplies @Marks through its Marks property.
							MarkAreaModel markAreaList = sqlConnection.QueryFirstOrDefault<MarkAreaModel>(sqlStr, deliveryOrderModel, dbTransaction);
							if (markAreaList == null)
							{
								throw new Exception(string.Format("单号:{0}的唛头{1}未分配分拣码，请核查！", insideNOCollectionModel.WayBillNumber, deliveryOrderModel.Marks));
							}
							area = markAreaList.Area;
							//插入派送路线
							if (supportInfoModel != null && supportInfoModel.Id != null && supportInfoModel.Id > 0)
							{
								// The track row references the waybill id captured above, not the
								// new delivery id.
								var insertWayBillTrackSql = @"insert T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values(@WayBillId ,@TrackId,@CreaterId,@CreateDate);";
								sqlConnection.Execute(insertWayBillTrackSql, new { WayBillId = id, TrackId = supportInfoModel.Id, CreaterId = userSession.UserId, CreateDate = insideNOCollectionModel.time }, dbTransaction);
							}
						}

					}
					List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
					operationLogModels.Add(
						new OperationLogModel
						{
							UserId = userSession.UserId,
							BillId = deliveryOrderModel?.Id,
							TableName = "T_SAL_WAYBILL",
							OperateDate = DateTime.Now.ToString(),
							OperateType = "运单入国外仓",
							Contents = $"运单{insideNOCollectionModel.WayBillNumber}入国外仓成功",
							JsonData = "",
							Remarks = "",
						}
						);


					// The log goes through the same connection and transaction, so it is committed
					// or rolled back together with the data changes.
					CommonDALHelper.WriteOperateLog(operationLogModels, sqlConnection, dbTransaction);

					//Logger
					logger.Info(@"运单入国外仓成功,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的运单" + StringUtils.JsonToString(deliveryOrderModel));

					dbTransaction.Commit();
				}


			}
			catch (Exception ex)
            {
				// The failure is logged with the input and whatever model was loaded, and then
				// rethrown to the caller.
				logger.Info(@"运单入国外仓失败,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的柜子" + StringUtils.JsonToString(deliveryOrderModel)+ "错误：" + ex.Message);
                throw ex;
            }

			return area;
		}
		/// <summary>
		/// Warehouses a delivery row that already exists instead of inserting one. It has no
		/// duplicate check; it requires an unloaded, not fully scanned row and sets its scanned
		/// quantity to the full quantity in one step.
		/// </summary>
		public static string DeliveryOrderWarehousing_DM(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            IDbTransaction dbTransaction = null;
			string area = "";
			// This model is never filled. It is only checked through GetSearchFormate and
			// serialized in the logs, so the log's BillId comes from its empty Id.
			DeliveryOrderModel deliveryOrderModel = new DeliveryOrderModel();
			try
            {
                var sqlStr = "";
                if (insideNOCollectionModel == null || string.IsNullOrWhiteSpace(insideNOCollectionModel.WayBillNumber))
                {
                    throw new Exception(string.Format("传入的参数不对,入仓的单号不可为空! "));
                }
                var number = insideNOCollectionModel.WayBillNumber;
                if (string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    insideNOCollectionModel.time = DateTime.Now.ToString();
                }
                SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber("YDYRGWC");


                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed)
                        sqlConnection.Open();
                    dbTransaction = sqlConnection.BeginTransaction();

                    if (userSession.LoginCompany == "东马")
                    {
                        var sql = $@"
                        SELECT TOP 1 m.FCONTENT
                            FROM T_BD_MESSAGEINTERCEPTION m
                            WHERE m.FLINK = '国外入库'
                              AND m.FSTATUS = '已打开'
                              AND CONVERT(DATE, GETDATE()) BETWEEN 
                                  CONVERT(DATE, LEFT(m.FDATE, 10))
                                  AND CONVERT(DATE, RIGHT(m.FDATE, 10))
                              AND (
                                    -- ① 运单号匹配
                                    m.FMARKS = @WayBillNumber

                                    -- ② 运单唛头匹配
                                    OR EXISTS (
                                        SELECT 1
                                        FROM T_SAL_WAYBILL w
                                        WHERE w.FNUMBER = @WayBillNumber
                                          AND w.FMARKS = m.FMARKS
                                    )
                              )";
                        var res = sqlConnection.QueryFirstOrDefault<string>(sql, new { WayBillNumber = insideNOCollectionModel.WayBillNumber }, dbTransaction);
                        if (!string.IsNullOrWhiteSpace(res))
                        {
                            throw new Exception("数据已被拦截，请联系管理员，原因：" + res);
                        }
                    }

                    // Only a null result from GetSearchFormate stops processing here; the
                    // generated columns are not used by any later statement.
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(deliveryOrderModel);
                    if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                    // Picks one delivery row for the number that has no address-display flag on
                    // either the container link or the delivery, is not self-pickup, is in
                    // unloaded status and has no problem record in progress. Rows without an
                    // urgency level sort as 99, so any set level comes first; ties go to the
                    // newest FID.
                    sqlStr = String
  .Format(@"
                            select top 1
                                sd.FID as Id,sw.FID as WaybillId,
                                sd.FNUMBER as Number,
                                sd.FISSCAN as IsScan,
                                sd.FSCANQTY as ScanQty,
                                sd.FQTY AS Qty,sw.FMARKS as Marks
                            from T_SAL_DELIVER sd
                            left join T_SAL_WAYBILL sw on sw.FNUMBER = sd.FNUMBER
                            left join T_SAL_CONTAINER sc on sc.FINSIDENO = sd.FCONTAINERNO
                            left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID = sw.FID and scw.FCONTAINERID = sc.FID
                            left join T_BD_PROBLEMWAYBILL bp on bp.FDELIVERID = sd.FID
                            where 1 = 1
                                and sd.FNUMBER = @Number
                                and (isnull(scw.FIsShowAddress,'0') = '0' and isnull(sd.FIsShowAddress,'0') = '0')
                                and isnull(sd.FISSELFPICKUP,'0') = '0'
                                and sd.FSTATUS = '已卸载'
                                and isnull(bp.FPROCESSINGPROGRESS,'') <> '处理中'
                            order by isnull(sd.FUrgentLevel,99), sd.FId desc;");

                    // The number is trimmed for this lookup, while the interception check above
                    // uses it as given.
                    var waybillInfo = sqlConnection.QueryFirstOrDefault<DeliveryScanModel>(sqlStr, new { Number = insideNOCollectionModel.WayBillNumber.Trim() }, dbTransaction);

                    if (waybillInfo == null)
                    {
                        throw new Exception($"运单号 {insideNOCollectionModel.WayBillNumber} 不处于交货状态！\nThe waybill number {insideNOCollectionModel.WayBillNumber} is not in delivery status!");
                    }

                    // With Qty 10 and ScanQty 10 the row is rejected; with ScanQty 4 it continues,
                    // and the update below sets ScanQty straight to 10.
                    if (waybillInfo.ScanQty >= waybillInfo.Qty)
                    {
                        throw new Exception($"运单 {waybillInfo.Number} 件数已经到齐，不允许再入库！The quantity for waybill {waybillInfo.Number} has already been fully received. Further inbound processing is not allowed.");
                    }


                    // The WHERE repeats the quantity check, so the update touches no row if the
                    // row was completed after the select. OUTPUT returns the new FSCANQTY only for
                    // an updated row.
                    sqlStr = String.Format(@"
                            update T_SAL_DELIVER
                            set FISSCAN = 1,
                                FSCANUSERID = @ScanUserId,
                                FSCANDATA = GETDATE(),
                                FSCANQTY = FQTY
                            output inserted.FSCANQTY
                            where FID = @Id
                              and ISNULL(FSCANQTY, 0) < ISNULL(FQTY, 0);");
                    // The scan user is a fixed literal here rather than the session user. The
                    // result is null when no row was updated.
                    var updateNum = sqlConnection.QueryFirstOrDefault<int?>(sqlStr, new { ScanUserId = 46, Id = waybillInfo.Id }, dbTransaction);
                    // A null result means the guarded update matched nothing; throwing rolls back
                    // the transaction.
                    if (updateNum == null)
                    {
                        throw new Exception($"运单{insideNOCollectionModel.WayBillNumber}入库失败，Scan Fail");
                    }


                    if (updateNum != null)
                    {

                        sqlStr = @"Select 
                                                     FMARK as Mark,FAREA as Area,FID as Id
                                                   From T_SAL_MARKAREA
                                                  Where FMARK=@Marks; ";
                        // The mark comes from the waybill joined in the lookup query rather than
                        // from the delivery row.
                        MarkAreaModel markAreaList = sqlConnection.QueryFirstOrDefault<MarkAreaModel>(sqlStr, new { Marks = waybillInfo.Marks }, dbTransaction);
                        if (markAreaList == null)
                        {
                            throw new Exception(string.Format("单号:{0}的唛头{1}未分配分拣码，请核查！", insideNOCollectionModel.WayBillNumber, waybillInfo.Marks));
                        }
                        area = markAreaList.Area;
                        //插入派送路线
                        if (supportInfoModel != null && supportInfoModel.Id != null && supportInfoModel.Id > 0)
                        {
                            // Inserts the route row only if the same waybill and track do not
                            // already have one with empty remarks, so repeated warehousing does
                            // not add duplicate track entries.
                            var insertWayBillTrackSql = @"
                                IF NOT EXISTS (
                                    SELECT 1
                                    FROM T_SAL_WAYBILL_T
                                    WHERE FWAYBILLID = @WayBillId
                                      AND FTRACKID = @TrackId
                                      AND ISNULL(FREMARKS, '') = ''
                                )
                                BEGIN
                                    INSERT INTO T_SAL_WAYBILL_T (FWAYBILLID, FTRACKID, FCREATERID, FCREATEDATE)
                                    VALUES (@WayBillId, @TrackId, @CreaterId, @CreateDate);
                                END;";
                            sqlConnection.Execute(insertWayBillTrackSql, new { WayBillId = waybillInfo.WaybillId, TrackId = supportInfoModel.Id, CreaterId = userSession.UserId, CreateDate = insideNOCollectionModel.time }, dbTransaction);
                        }
                    }
					List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
					operationLogModels.Add(
						new OperationLogModel
						{
							UserId = userSession.UserId,
							BillId = deliveryOrderModel.Id,
							TableName = "T_SAL_WAYBILL",
							OperateDate = DateTime.Now.ToString(),
							OperateType = "运单入国外仓",
							Contents = $"运单{insideNOCollectionModel.WayBillNumber}入国外仓成功",
							JsonData = "",
							Remarks = "",
						}
						);
					// Written inside the transaction, so a logging failure also undoes the scan
					// update.
					CommonDALHelper.WriteOperateLog(operationLogModels, sqlConnection, dbTransaction);

					//Logger
					logger.Info(@"运单入国外仓成功,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的运单" + StringUtils.JsonToString(deliveryOrderModel));

					dbTransaction.Commit();
				}


			}
			catch (Exception ex)
            {
				logger.Info(@"运单入国外仓失败,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的柜子" + StringUtils.JsonToString(deliveryOrderModel)+ "错误：" + ex.Message);
                throw ex;
            }

			// Returns the sorting area of the waybill's mark; every other path throws before
			// reaching here.
			return area;
		}

		/// <summary>
		/// Overwrites the listed fields of destination with values from source and returns the same
		/// destination instance. Fields not listed, such as Number, Status, SourceNumber and Id,
		/// keep the destination's values.
		/// </summary>
		public static DeliveryOrderModel CopyDeliveryOrderModel(V_DeliveryOrderModel source, DeliveryOrderModel destination)
		{
			if (source == null || destination == null)
			{
				throw new ArgumentNullException("Source or destination cannot be null.");
			}

			// 单个属性复制
			destination.CustomerId = source.CustomerId;
			destination.GoodsName = source.GoodsName;
			destination.QTY = source.QTY;
			// Volume is taken from the source's DeliverVolume, not from a Volume property.
			destination.Volume = source.DeliverVolume;
			destination.Weight = source.Weight;
			destination.ShipToCountry = source.ShipToCountry;
			destination.ShipToState = source.ShipToState;
			destination.ShipToCity = source.ShipToCity;
			destination.ShipToADDR = source.ShipToADDR;
			destination.ShipToContact = source.ShipToContact;
			destination.ShipToTel = source.ShipToTel;
			destination.ShipToPostCode = source.ShipToPostCode;
			destination.Remarks = source.Remarks;
			destination.StorageDate = source.StorageDate;
			destination.TransferDeliveryDate = source.TransferDeliveryDate;
			destination.CreaterId = source.CreaterId;
			destination.CreateDate = source.CreateDate;
			destination.ModifierId = source.ModifierId;
			destination.ModifyDate = source.ModifyDate;
			destination.IdCard = source.IdCard;
			destination.UnloadingDate = source.UnloadingDate;
			destination.DeliveryOrderyMethodId = source.DeliveryOrderyMethodId;
			destination.PartitionArea = source.PartitionArea;
			destination.IsDeduction = source.IsDeduction;
			destination.IsShowAddress = source.IsShowAddress;
			destination.IsSelfPickup = source.IsSelfPickup;
			destination.TrackNo = source.TrackNo;
			destination.ContainerNo = source.ContainerNo;
			destination.Marks = source.Marks;
			destination.CompanyId = source.CompanyId;
			destination.OrderType = source.OrderType;
			destination.CustomerName = source.CustomerName;
			destination.ExternalNO = source.ExternalNO;
			destination.ETADate = source.ETADate;
			destination.Note = source.Note;
			destination.GoodsValue = source.GoodsValue;
			destination.ExpressNo = source.ExpressNo;
			destination.DeliveryDateInfo = source.DeliveryDateInfo;
			destination.ExpressCompanyId = source.ExpressCompanyId;
			destination.SalerId = source.SalerId;

			// The caller's destination object is the one changed; no new instance is created.
			return destination;
		}


		/// <summary>
		/// Creates a new delivery row that copies a source order's data under a new number. It
		/// returns true when the insert affects at least one row; every validation or database
		/// failure is thrown instead.
		/// </summary>
		public static bool CopyDeliveryOrder(DeliveryOrderModel DeliveryOrderModel, UserSession userSession)
        {
            bool isSuccessful = false;
            try
            {


                // The new number is checked first, before any database access.
                if (string.IsNullOrWhiteSpace(DeliveryOrderModel.Number))
                {
                    throw new Exception(String.Format("新单号不可为空！"));
                }


                
				var deliveryOrderModel = new V_DeliveryOrderModel();
				if (string.IsNullOrWhiteSpace(DeliveryOrderModel.SourceNumber))
				{
					throw new Exception(String.Format("复制单号不可为空！"));
				}
				// The source order is found by its number; a missing order or a non-positive Id is
				// rejected.
				deliveryOrderModel = QueryDeliveryOrderByNumber(DeliveryOrderModel.SourceNumber);
					if (deliveryOrderModel == null || deliveryOrderModel.Id <= 0)
					{
						throw new Exception(String.Format("复制单号:{0}不存在，请核查！", DeliveryOrderModel.SourceNumber));
					}



					// The duplicate check for the new number is passed the model's Id as well as
					// the number.
					if (CommonDALHelper.JudgeDeliveryRepeat(DeliveryOrderModel.Number, DeliveryOrderModel.Id)) throw new Exception(string.Format("新单号:{0}重复，请核查！", DeliveryOrderModel.Number));

                // This default is overwritten below, where the copy always gets the unloaded
                // status.
                if (String.IsNullOrWhiteSpace(DeliveryOrderModel.Status)) DeliveryOrderModel.Status = DeliveryStatus.Uninstalled;
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sqlStr = "";
                    if (deliveryOrderModel != null && deliveryOrderModel.Id > 0)
                    {
                        // The full detail record is loaded again by the source's Id, converted to
                        // text, and supplies the copied fields.
                        V_DeliveryOrderModel deliveryOrder = QueryDeliveryOrderDetailById(StringHelper.ToStr(deliveryOrderModel.Id, ""));
                        // deliveryOrderModel1 is the same object as the DeliveryOrderModel
                        // argument, so the caller's model now holds the source's data alongside
                        // its own Number and SourceNumber.
                        DeliveryOrderModel deliveryOrderModel1 = CopyDeliveryOrderModel(deliveryOrder, DeliveryOrderModel);
						deliveryOrderModel1.Number = DeliveryOrderModel.Number;
                        deliveryOrderModel1.Status = DeliveryStatus.Uninstalled;

						// 判断deliveryOrderModel1的SourceNumber是否为空
						if (string.IsNullOrWhiteSpace(deliveryOrderModel1.SourceNumber))
						{
							// 将DeliveryOrderModel的SourceNumber赋予deliveryOrderModel1的SourceNumber
							deliveryOrderModel1.SourceNumber = DeliveryOrderModel.SourceNumber;
						}

						// Column and value lists come from the filled model, which is also the
						// parameter source for the insert.
						var searchFormateModel = CommonFunctionHelper.GetSearchFormate(deliveryOrderModel1);
                        if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                        sqlStr = String.Format(@"insert T_SAL_Deliver {0}
                                                                values {1};", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                        // The insert runs without a transaction and returns the affected row
                        // count.
                        int num = sqlConnection.Execute(sqlStr, deliveryOrderModel1, null);
                        isSuccessful = num > 0 ? true : false;
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        operationLogModels.Add(
                            new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = num,
                                TableName = DBTableName.Deliver,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "复制添加派送订单",
                                Contents = $"派送订单{DeliveryOrderModel.Number}复制{DeliveryOrderModel.SourceNumber}添加成功",
                                JsonData = "",
                                Remarks = "",
                            }
                            );
                        logger.Info("派送订单添加成功，插入参数：" + Newtonsoft.Json.JsonConvert.SerializeObject(deliveryOrderModel1));
                        // The log is written with no transaction, so a logging failure does not
                        // undo the insert that has already run.
                        CommonDALHelper.WriteOperateLog_D(operationLogModels, sqlConnection, null);
                    }



                }



            }
            catch (Exception ex)
            { throw ex; }
            // False only when the insert reported zero affected rows.
            return isSuccessful;
        }

    }
}
