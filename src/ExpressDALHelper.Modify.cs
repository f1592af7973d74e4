/*
 * Updates one arrival express record, including its volume lines, product lines and goods name,
 * inside a single database transaction, and then runs follow-up work once that transaction is
 * committed. The record is found by Id, or by express number among in-stock records when no valid
 * Id is given. Its previous row and volume totals are read before anything is written, and that
 * snapshot drives the later fallbacks and the in-stock notifications. After the commit, it
 * recalculates waybill and express statistics, adds a waybill track when the waybill has just
 * become arrived, and sends tenant-specific pushes chosen by the session's LoginCompany value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Data;
using System.Data.SqlClient;
using log4net;
using Dapper;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 到货快递操作
    /// </summary>
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 修改到货快递入口
        /// PDA修改快递   预入库修改
        /// </summary>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static bool ModifyExpress(ExpressModel expressModel,UserSession userSession)
        {
            // Size thresholds for the large-parcel test in the volume loop. All three sides must
            // exceed 20, and the two largest must each exceed 30.
            var length = 20;
            var width = 30;
            var isSuccess = false;
            string hasStatus = "";
            IDbTransaction transaction = null;
            int WuKongResult;
            try
            {
                // For sessions whose LoginCompany contains both marker substrings, the requested
                // customer is looked up, and the edit is refused when that customer has
                // FForbidStatus set to 1.
                DataTable dt1 = null;
                if (userSession.LoginCompany.Contains("gartemex") && userSession.LoginCompany.Contains("lorrevik"))
                {
                    string Sqldt = string.Format($"select * from T_BD_CUSTOMER where fid='{expressModel.CustomerId}' and FForbidStatus=1");
                    dt1 = SqlHelper.Query(Sqldt).Tables[0];
                    if (dt1.Rows.Count > 0)
                    {
                        throw new Exception("该用户已被禁用！");
                    }
                }
                var modelOld = new ExpressModel();
                // Without a usable Id, the record is resolved from the express number, and only
                // among in-stock records. An Id of 0 is not negative, so it takes the else branch
                // and is queried by Id.
                if (expressModel.Id == null || expressModel.Id < 0)
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                    {
                        expressModel.ExpressNO =
                            UpdateExpressNO(expressModel.ExpressNO, userSession);//进行快递单号判断
                        //获取的是已入库快递
                        var dm = QueryExpress(new ExpressModel()
                        {
                            ExpressNO = expressModel.ExpressNO,
                            Status = ExpressStatus.Instock,
                        });

                        // No in-stock match aborts the edit. When more than one record matches,
                        // neither exception is thrown and Id stays unresolved, so modelOld remains
                        // an empty model.
                        if (dm == null || dm.Count < 1)
                        {
                            throw new Exception("找不到的快递单号，请确定快递状态是否为已入库！");
                        }

                        if (dm != null && dm.Count == 1)
                        {
                            // Copying the resolved Id into the model and into each volume line
                            // makes the later Id-keyed update and volume inserts target the found
                            // record.
                            expressModel.Id = dm[0].Id;
                            modelOld = dm[0];
                            if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                            {
                                foreach (var vdm in expressModel.VolumeCollection)
                                {
                                    vdm.ExpressId = dm[0].Id;
                                }
                            }
                        }
                    }
                }
                else
                {
                    modelOld = QueryExpress(new ExpressModel()
                    {
                        Id = expressModel.Id
                    }).FirstOrDefault();
                }

                // A forecast record keeps its customer. A request that names a different positive
                // CustomerId is rejected, while a null or non-positive CustomerId passes.
                if (modelOld != null && modelOld.IsForecast == 1)
                {
                    if (expressModel.CustomerId != null && expressModel.CustomerId > 0 &&
                        expressModel.CustomerId != modelOld.CustomerId)
                    {
                        throw new Exception("已预报快递不可修改所属客户！预报有误请删除重新入库");
                    }
                }
                var billId = "";
                expressModel.CustomerName = null;
                var preStatus = "";
                var cusModel = new CustomerModel();
                // The customer lookup runs only when a positive CustomerId is given and Company is
                // blank. CompanyId is then filled from the customer's Company through
                // Convert.ToInt32. In every other case, cusModel stays an empty model, and that
                // empty model is what InStockPushMessage later receives.
                if (expressModel.CustomerId != null && expressModel.CustomerId > 0
                                                    && string.IsNullOrWhiteSpace(expressModel.Company))
                {
                    cusModel = CustomerDALHelper.QueryCustomer(new CustomerModel()
                    {
                        Id = expressModel.CustomerId
                    }).FirstOrDefault();
                    if (cusModel != null)
                    {
                        expressModel.CompanyId = Convert.ToInt32(cusModel.Company);
                    }
                }
                else
                {
                    // A zero or negative CustomerId is normalised to null before the update is
                    // built.
                    if (expressModel.CustomerId != null && expressModel.CustomerId <= 0)
                    {
                        expressModel.CustomerId = null;
                    }
                }

                // A non-positive StockId is treated the same way, as no stock.
                if (expressModel.StockId == null || expressModel.StockId <= 0)
                {
                    expressModel.StockId = null;
                }

                // ModifierId falls back to the session user when that user is positive, and
                // otherwise to 0. The value feeds both operation-log entries.
                if (expressModel.ModifierId == null)
                {
                    expressModel.ModifierId = userSession != null && userSession.UserId > 0
                        ? userSession.UserId
                        : 0;
                }

                // Everything from the duplicate check through the operation log uses this
                // connection and the one transaction, so either all of it commits or none of it
                // does.
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    transaction = conn.BeginTransaction();

                    var sql = "";
                    // The number is upper-cased before the uniqueness check, so the check and the
                    // stored value use the same form. Any other record with that number, excluding
                    // this Id, aborts the edit.
                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                    {
                        expressModel.ExpressNO = expressModel.ExpressNO.ToUpper();
                        sql = string.Format(
                            "select FID as Id from T_SAL_DELIVERYEXPRESS where FExpressNO=@ExpressNO and FId<>@Id");

                        var customersRes = conn.Query<ExpressModel>(sql, new
                        {
                            ExpressNO = expressModel.ExpressNO,
                            Id = expressModel.Id
                        }, transaction).ToList();

                        if (customersRes != null && customersRes.Count > 0)
                        {
                            throw new Exception("快递单号不可重复！");
                        }
                    }

                    // Reads the order type of a waybill linked to this express. For that one order
                    // type, QTY is forced to equal PCS before the update.
                    sql = string.Format(
                        $"select c.FORDERTYPE OrderType from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.fid=b.FEXPRESSID left join T_SAL_WAYBILL c on c.fid=b.FWAYBILLID where a.FId=@Id");

                    var dm2 = conn.Query<ExpressModel>(sql, new
                    {
                        ExpressNO = expressModel.ExpressNO,
                        Id = expressModel.Id
                    }, transaction).FirstOrDefault();
                    if (dm2 != null && dm2.OrderType == "传统运单")
                    {
                        expressModel.QTY = expressModel.PCS; //传统物流运单 快递QTY 等于 PCS
                    }

                    var exOld = new ExpressModel();
                    // Snapshot taken before the update and before the volume lines are deleted. It
                    // holds the previous status, number, customer and remarks, plus quantity,
                    // volume and weight summed from the existing volume lines, with missing values
                    // counted as 0.
                    sql = string.Format(
                        @"select FID as Id,FExpressNO ExpressNO,FStatus Status,FCUSTOMERID as CustomerId,isnull(b. Volume,0) Volume,isnull(b. Weight,0) Weight,FRemarks Remarks,FISORDER IsOrder,isnull(b.QTY,0) QTY from T_SAL_DELIVERYEXPRESS a
                                left join (select sum(isnull(FQTY,0)) as QTY, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FWeight,0)) Weight,FEXPRESSID from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b on a.FId=b.FEXPRESSID where  a.FId=@Id  ");

                    exOld = conn.QueryFirstOrDefault<ExpressModel>(sql, new
                    {
                        Id = expressModel.Id
                    }, transaction);
                    // preStatus keeps the old status. exOld stays null when no row has this Id,
                    // and later steps check for that case.
                    if (exOld != null)
                    {
                        preStatus = exOld.Status;
                    }

                    //获取修改快递号码
                    var modifyExpressNO = expressModel.ExpressNO;
                    //更新数据，因为ExpressNO已经存在T_SAL_WAYBILL_E这张表里，所以这里不用保存了
                    expressModel.ExpressNO = null;
                    expressModel.CustomerNumber = null; //customerNumber
                    // The SET list and key condition come from the model, and the statement is
                    // parameterised by that same model. ExpressNO and CustomerNumber are cleared
                    // first and ExpressNO is restored right after, so later steps see the number
                    // again.
                    var searchFormate = CommonFunctionHelper.GetSearchFormate(expressModel);
                    if (searchFormate == null)
                        throw new Exception("更新内容不能为空！");
                    if (string.IsNullOrWhiteSpace(searchFormate.PKField))
                        throw new Exception("更新时不能没有主键！");

                    sql = string.Format(@"Update T_SAL_DELIVERYEXPRESS set {0}
                                                                where  {1};", searchFormate.UpdateField,
                        searchFormate.PKField);
                    // Success is decided by this update alone. When no row is affected, the
                    // volume, product and waybill steps are skipped, but the operation log is
                    // still written and the transaction is still committed.
                    var updateNum = conn.Execute(sql, expressModel, transaction);
                    isSuccess = updateNum > 0;
                    string wayBillId = "";

                    expressModel.ExpressNO = modifyExpressNO; //运送必回原样

                    if (isSuccess)
                    {
                        if (userSession.LoginCompany == "alrania") EvmedorDALHelper.InsertPushData(updateNum, exOld.ExpressNO, "", transaction, conn, null);

                        // Lists the distinct statuses of all expresses that share a waybill with
                        // this one, paired with the waybill Id. The first row's waybill Id is what
                        // the statistics recalculation uses later.
                        sql = string.Format(
                            @"select Distinct FStatus as Status, FWAYBILLID as WayBillId from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID where FWAYBILLID in 
                                    (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID=@ExpressId) ");

                        var outputList = conn.Query<dynamic>(sql, new
                        {
                            ExpressId = expressModel.Id
                        }, transaction).ToList();
                        if (outputList != null && outputList.Count > 0)
                        {
                            wayBillId = Convert.ToString(outputList[0].WayBillId);
                        }

                        if (expressModel.Status == ExpressStatus.Instock)
                        {
                            // Exactly one distinct row that is in stock means every express on
                            // that single waybill is in stock. The waybill then moves from
                            // NotArrived to Arrived. The status guard makes a repeated call change
                            // nothing.
                            if (outputList != null && outputList.Count > 0 && outputList.Count == 1 &&
                                outputList[0].Status == ExpressStatus.Instock)
                            {
                                sql = string.Format(@"update T_SAL_WAYBILL set FSTATUS=@Status  where FId=@WayBillId and FSTATUS=@NotArrived");
                                var updatedCount = conn.Execute(sql, new
                                {
                                    Status = WayBillStatus.Arrived,
                                    WayBillId = outputList[0].WayBillId,
                                    NotArrived = WayBillStatus.NotArrived
                                }, transaction);
                                // billId is set only when the waybill row actually changed. Only
                                // that case adds the arrival track after the commit.
                                if (updatedCount > 0)
                                {
                                    billId = Convert.ToString(outputList[0].WayBillId);
                                }
                            }
                        }

                        // When no volume lines are sent, a positive old weight is kept on the
                        // model. Also, on the PDA-JYRK form, when the first line has no or zero
                        // weight, the old weight is kept and the existing volume lines are left as
                        // they are.
                        if (expressModel.VolumeCollection == null && exOld.Weight > 0)
                        {
                            expressModel.Weight = exOld.Weight; //在线客服-筛选出来泡重抛的都是0
                        }
                        else if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0 && expressModel.FormNO == "PDA-JYRK" &&
                                 exOld.Weight > 0 && (expressModel.VolumeCollection[0].Weight==0 || expressModel.VolumeCollection[0].Weight == null))  //标记易碎品小程序打包入库生成订单实重为0
                        { 
                            expressModel.Weight = exOld.Weight; 
                        }        
                        else if (expressModel.VolumeCollection != null &&
                                 expressModel.VolumeCollection.Count > 0)
                        {
                            // The remaining branch replaces the volume lines. The type starts as
                            // small parcel, and one qualifying line is enough to turn it into a
                            // large parcel, because nothing resets it inside the loop.
                            expressModel.ExpressType = "小件货";
                            //如果体积集合存在，那么就需要执行修改后的拷贝
                            //1、先删除所有体积
                            sql = string.Format("delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=@ExpressId;");
                            conn.Execute(sql, new
                            {
                                ExpressId = expressModel.Id
                            }, transaction);
                            #region ShiftVolume

                            //2、重新进行拷贝
                            var volumesToInsert = new List<ExpressVModel>();
                            decimal? totalWeight = 0;
                            foreach (var dic in expressModel.VolumeCollection)
                            {
                                // Example: 50×40×35 passes the 20 test and sorts to [35,40,50],
                                // where 50 and 40 both exceed 30, so the parcel is large. 25×25×50
                                // sorts to [25,25,50], where the middle value 25 fails, so it
                                // stays small. A null side fails the comparison.
                                if (dic.Length > length && dic.Width > length && dic.Height > length)
                                {
                                    var sortArr = new[] {dic.Length, dic.Width, dic.Height};
                                    Array.Sort(sortArr);
                                    if (sortArr[2] > width && sortArr[1] > width)
                                    {
                                        expressModel.ExpressType = "大件货";
                                    }
                                }

                                dic.ExpressId = expressModel.Id;
                                // Only lines with all five measures filled are inserted, but every
                                // line with a weight still counts toward totalWeight. For example,
                                // weights 2.5 and 1.5 give 4, even if one of those lines is not
                                // saved.
                                if (dic.Width != null && dic.Weight != null && dic.QTY != null && dic.Height != null &&
                                    dic.Length != null)

                                {
                                    volumesToInsert.Add(dic);
                                }

                                if (dic.Weight != null)
                                {
                                    totalWeight += Convert.ToDecimal(dic.Weight);
                                }

                                // A null UnitWeight is defaulted to 0, so the FUnitWeight
                                // parameter always has a value for the insert variant that writes
                                // it.
                                if (dic.UnitWeight == null)
                                {
                                    dic.UnitWeight = 0;
                                }
                            }

                            // A summed weight of 0 leaves the incoming Weight in place. Null
                            // Weight and null Volume are then turned into 0.
                            if (totalWeight > 0)
                            {
                                expressModel.Weight = totalWeight;
                            }

                            expressModel.Weight =
                                expressModel.Weight != null ? expressModel.Weight : 0;
                            expressModel.Volume =
                                expressModel.Volume != null ? expressModel.Volume : 0;
                            if (volumesToInsert != null && volumesToInsert.Count > 0)
                            {
                                // For that one tenant, when both weight and volume are 0, no new
                                // lines are inserted.
                                if (userSession != null && userSession.LoginCompany == "大管家" && expressModel.Weight == 0 &&
                                    expressModel.Volume == 0)
                                {
                                    //大管家原样信息不替换
                                }
                                else
                                {
                                    // One tenant's insert also stores FUnitWeight. Dapper runs the
                                    // insert once for each element of volumesToInsert.
                                    if (userSession.LoginCompany == "alrania")
                                    {
                                        sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS_V(FEXPRESSID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FUnitWeight)
                                                                   values (@ExpressId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume,@UnitWeight);");
                                    }
                                    else
                                    {
                                        sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS_V(FEXPRESSID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME)
                                                                   values (@ExpressId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume);");
                                    }

                                    conn.Execute(sql, volumesToInsert, transaction);
                                }
                            }

                            // A tenant-wide setting can force every parcel to large, whatever the
                            // measured sizes.
                            if (isAllSet2LargeParcel(userSession.LoginCompany))
                            {
                                expressModel.ExpressType = "大件货";
                            }

                            if (!string.IsNullOrWhiteSpace(expressModel.ExpressType))
                            {
                                // The type is written in a separate statement because it is only
                                // known after the main update has run.
                                conn.Execute(
                                    "update T_SAL_DELIVERYEXPRESS set FEXPRESSTYPE=@ExpressType where FId=@Id",
                                    new
                                    {
                                        ExpressType = expressModel.ExpressType,
                                        Id = expressModel.Id
                                    }, transaction);
                            }

                            #endregion
                        }

                        //3、更新产品类型及货物名称
                        if (expressModel.ProductCollection != null && expressModel.ProductCollection.Count > 0)
                        {
                            // Sending any products replaces all product rows for this express.
                            conn.Execute("delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;", new
                            {
                                Id = expressModel.Id
                            }, transaction);
                            expressModel.GoodsName = "";
                            foreach (var pdic in expressModel.ProductCollection)
                            {
                                conn.Execute(
                                    "insert T_SAL_DELIVERYEXPRESS_P (FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);",
                                    new
                                    {
                                        ExpressId = expressModel.Id,
                                        ProductName = pdic.ProductName,
                                        UnitPrice = pdic.UnitPrice,
                                        QTY = pdic.QTY
                                    }, transaction);
                            }

                            #region 获取货物名称

                            int packageNum = 0;
                            var goodsName = "";
                            // Builds the goods name from named products only. Example: A with QTY
                            // 2 and B with QTY 3 gives "A*2,B*3,", and the last character is then
                            // dropped. Once the text reaches 100 characters it is cut to 99, so
                            // the dropped character may not be the comma.
                            for (int i = 0; i < expressModel.ProductCollection.Count; i++)
                            {
                                if (!string.IsNullOrWhiteSpace(expressModel.ProductCollection[i].ProductName))
                                {
                                    packageNum++;
                                    goodsName = goodsName + expressModel.ProductCollection[i].ProductName + "*" +
                                                expressModel.ProductCollection[i].QTY.ToString() + ",";
                                    if (goodsName.Length >= 100)
                                    {
                                        goodsName = goodsName.Substring(0, 99);
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(goodsName))
                            {
                                expressModel.GoodsName = goodsName.Substring(0, goodsName.Length - 1);
                            }

                            if (!string.IsNullOrWhiteSpace(expressModel.GoodsName))
                            {
                                sql = string.Format(
                                    @"update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName where FID=@Id;");
                                conn.Execute(sql, new
                                {
                                    GoodsName = expressModel.GoodsName,
                                    Id = expressModel.Id
                                }, transaction);
                            }

                            #endregion

                            // This batch log entry is written only when products were replaced.
                            CommonDALHelper.WriteOperateLog(new OperationLogModel()
                            {
                                UserId = expressModel.ModifierId,
                                BillId = expressModel.Id,
                                TableName = DBTableName.DeliveryExpress,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Batch,
                                Contents = string.Format("快递{0}时修改货物信息", expressModel.ExpressNO)
                            }, null);
                        }
                    }

                    // The modification log always receives the full model as JSON and the
                    // session's LoginType. It is handed the open connection and the transaction.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = expressModel.ModifierId,
                        BillId = expressModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.ModifyExpress,
                        Contents = string.Format("修改到货快递{0}", expressModel.ExpressNO),
                        JsonData = JsonConvert.SerializeObject(expressModel),
                        Remarks = userSession.LoginType
                    }, conn, transaction);

                    // From here on, the record is committed. An exception in any later step still
                    // reaches the caller, but the data changes stay in place.
                    transaction.Commit();
                    logger.Info("修改到货快递" + JsonConvert.SerializeObject(expressModel));
                    //同步快递单号
                    if (exOld != null && userSession.LoginCompany == "EMS")
                    {
                        expressModel.ExpressNO = exOld.ExpressNO;
                        GouZoonDALHelper.UpdateDeliveryPackage(expressModel);
                    }

                    //小件货，需要进行提交到运单中。
                    UpdateExpressVolumeToWaybill(Convert.ToInt32(expressModel.Id), userSession);
                    if (!string.IsNullOrWhiteSpace(wayBillId))
                    {
                        WayBillDALHelper.UpdateWayBillStatistics(Convert.ToInt64(wayBillId));
                    }

                    UpdateExpressVolumeStatistics(Convert.ToInt64(expressModel.Id));

                    if (!string.IsNullOrWhiteSpace(billId))
                    {
                        // The arrival track uses a support entry looked up by a fixed number. It
                        // is added only when this call moved the waybill to Arrived.
                        long? supportIssue = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK").Id;
                        TrackDALHelper.AddWayBillTrack(new SupportTrackModel()
                        {
                            WayBillId = Convert.ToInt32(billId),
                            TrackId = supportIssue,
                            Token = expressModel.Token
                        }, userSession);
                    }

                    //预报或打包入库推送不同
                    if (exOld != null && exOld.Status != ExpressStatus.Instock && expressModel.Status == ExpressStatus.Instock)
                    {
                        if (expressModel.CustomerId == null || expressModel.CustomerId <= 0)
                        {
                            expressModel.CustomerId = exOld.CustomerId;
                        }

                        if (expressModel.CustomerId != null && expressModel.CustomerId > 0)
                        {
                            if (expressModel.Weight == null || expressModel.Weight <= 0)
                            {
                                expressModel.Weight = exOld.Weight;
                            }

                            if (expressModel.Volume == null || expressModel.Volume <= 0)
                            {
                                expressModel.Volume = exOld.Volume;
                            }

                            if (string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                            {
                                expressModel.ExpressNO = exOld.ExpressNO;
                            }

                            if (string.IsNullOrWhiteSpace(expressModel.Remarks))
                            {
                                expressModel.Remarks = exOld.Remarks;
                            }

                            InStockPushMessage(expressModel, cusModel,userSession);

                            string wxpushCon = WxPushRpaTemplate.PackImportTemplatePush(expressModel);
                            // The push task is keyed by the express Id and queued for the resolved
                            // customer.
                            WxPushRpaHelper.CreateTask(wxpushCon, expressModel.Id.ToString() ?? expressModel.ExpressNO,
                                "PackImport", expressModel.CustomerId);
                        }
                    }

                    isSuccess = updateNum > 0;

                    // Looks for an existing in-stock push whose JSON content contains the express
                    // number. When nothing is found, the status is the not-pushed marker, and the
                    // later in-stock push depends on that marker.
                    string hasPushSql = string.Format(
                        @"select ISPUSH from T_BD_PUSH where  FCONTENT like '%""expressno"":""' + @ExpressNO + '""%' and FPUSHTYPE='入库'");

                    hasStatus = conn.QueryFirstOrDefault<string>(hasPushSql, new
                    {
                        ExpressNO = expressModel.ExpressNO
                    }, transaction);

                    if (string.IsNullOrWhiteSpace(hasStatus))
                    {
                        hasStatus = "未推送";
                    }
                    //进仓已收货泡重
                    if (string.IsNullOrWhiteSpace(expressModel.Status))
                    {
                        var eModel = new ExpressModel();
                        hasPushSql =
                            "select fStatus Status,fExpressNO ExpressNO,(select sum(FWEIGHT) from T_SAL_DELIVERYEXPRESS_V a where  a.FEXPRESSID=b.FID) Weight from T_SAL_DELIVERYEXPRESS b where  fid='" +
                            expressModel.Id + "'";
                        eModel = conn.QueryFirstOrDefault<ExpressModel>(hasPushSql, null, transaction);
                        expressModel.Status = eModel.Status;
                        expressModel.ExpressNO = eModel.ExpressNO;
                        expressModel.Weight = eModel.Weight;
                    }

                    // For sessions whose LoginCompany occurs in the fixed literal, and when a
                    // waybill was found, the first fee row of that waybill is loaded into a
                    // WayBillModel.
                    if ("飞越".LastIndexOf(userSession.LoginCompany) > -1 && wayBillId != "")
                    {
                        var wModel = new WayBillModel();
                        var sql1 =
                            "select FID,FUnitPrice,FChargeVolume,FFreight,FTotalAmount,FCostFreight from T_SAL_WAYBILL_Fee where FWAYBILLID =" +
                            wayBillId;
                        var ds = SqlHelper.Query(sql1).Tables;
                        var dbdt = ds[0].Rows[0];
                        wModel.FeeId = Transformation.ToInt(dbdt["FID"]);
                        wModel.UnitPrice = Transformation.ToDecimal(dbdt["FUnitPrice"]);
                        wModel.ChargeVolume = Transformation.ToDecimal(dbdt["FChargeVolume"]);
                        wModel.Freight = Transformation.ToDecimal(dbdt["FFreight"]);
                        wModel.TotalAmount = Transformation.ToDecimal(dbdt["FTotalAmount"]);
                        wModel.CostFreight = Transformation.ToDecimal(dbdt["FCostFreight"]);
                        if (wModel.Volume > 0 || wModel.Weight > 0)
                        {
                            //反计算运费
                            WayBillDALHelper.SetWayBillExpenses(wModel,userSession);
                        }
                    }
                }

                //推送WuKong物联

                decimal? Weight = 0;//不管是不是体积重最终抛往WUKONG的数据，都要以实际的重量为主。避免泡重抛，运力平台依旧取的泡重
                // The weight for the push is the sum of the sent line weights, with null weights
                // ignored. If that sum is 0, including when the list is empty, the model's Weight
                // is used instead. For example, lines with weights 3 and null give 3.
                if (expressModel.VolumeCollection != null)
                {
                    Weight = expressModel.VolumeCollection.Sum(a => a.Weight);
                }

                if (Weight == 0)
                {
                    Weight = expressModel.Weight;
                }

                // 100 in the log means the in-stock push branch did not run. Otherwise the value
                // logged is what InsertPushData returned.
                WuKongResult = 100;
                // The in-stock push needs all of these: the record is in stock, no earlier push
                // was found, the weight is positive, and the session belongs to that one tenant.
                if (expressModel.Status == ExpressStatus.Instock && hasStatus == "未推送" && Weight > 0 && userSession.LoginCompany == "dalsalix")
                {
                    WuKongResult = 99;
                    var data = new WuKongPushData();
                    data.customerid = expressModel.CustomerId;
                    data.expressno = expressModel.ExpressNO;
                    data.status = "已入库";
                    string message = JsonConvert.SerializeObject(data);
                    WuKongResult = WuKongDALHelper.InsertPushData(message, "入库", expressModel.ExpressNO, userSession.Company.ToString());
                }

                // The waybill is updated by express number, which here may be the reloaded or
                // substituted number.
                WayBillDALHelper.updateWayBill(expressModel.ExpressNO);

                logger.Info("方法ModifyExpress，代码1710修改快递,看信息。Weight：" + Weight + ";WukongReuslt:" + WuKongResult +
                            ";ExpressNO" + expressModel.ExpressNO + ";CompanyId" + expressModel.CompanyId +
                            ";expressModel.Status" + expressModel.Status + ";ExpressStatus.Instock" +
                            ExpressStatus.Instock + ";IsPush" + hasStatus + ";expressModel.CustomerId=" +
                            expressModel.CustomerId + ";userSession.LoginCompany=" + userSession.LoginCompany);

                //【单号推送】快递更新推送
                if (userSession.LoginCompany == "dalsalix" && expressModel.CustomerId != modelOld.CustomerId)
                {
                    CourierUpdate courierUpdate = new CourierUpdate();
                    courierUpdate.customerid = expressModel.CustomerId;
                    courierUpdate.expressno = expressModel.ExpressNO;
                    string message = JsonConvert.SerializeObject(courierUpdate);
                    WuKongDALHelper.InsertPushData(message, "快递更新", expressModel.ExpressNO, userSession.Company.ToString());
                }

                // 平台推送报关费用到两端 将关税费用增加到快递表FCustomsClearanceFee字段，
                // 同步更新运单费用表的清关费用FCustomsClearanceFee
                // （FCustomsClearanceFee）字段，
                // 计算条件是运单费用记录单据支付状态是待更新运费并且关联的快递清关费用>0的所有关联快递的和
                if (userSession.LoginCompany == "Quasadex" && expressModel.CustomsClearanceFee != null)
                { 
                   // For each waybill that contains this express, the clearance fees of all its
                   // expresses are summed, with null counted as 0. The sum is written to the
                   // waybill's fee rows, but only rows still in the awaiting-freight-update
                   // payment state are changed. Example: fees 10 and null give 10.
                   var ssql = string.Format($@"UPDATE f
                            SET f.FCustomsClearanceFee = t.totalFee
                            FROM T_SAL_WAYBILL_FEE f
                            JOIN (
                                SELECT 
                                    e.FWAYBILLID,
                                    SUM(ISNULL(d.FCustomsClearanceFee, 0)) AS totalFee
                                FROM T_SAL_WAYBILL_E e
                                JOIN T_SAL_DELIVERYEXPRESS d 
                                    ON e.FEXPRESSID = d.FID
                                WHERE e.FWAYBILLID IN (
                                    SELECT FWAYBILLID 
                                    FROM T_SAL_WAYBILL_E 
                                    WHERE FEXPRESSID = {expressModel.Id}
                                )
                                GROUP BY e.FWAYBILLID
                            ) t 
                            ON f.FWAYBILLID = t.FWAYBILLID
                            WHERE f.FPAYMENTSTATUS = '待更新运费'");

                    int num = SqlHelper.ExecuteSQL(ssql, null);
                } 
            }
            catch (Exception ex)
            {
                // The serialized exception is logged and then rethrown, so callers see the failure
                // rather than a false return.
                logger.Info("修改到货快递 " + JsonConvert.SerializeObject(ex));
                throw ex;
            }
             

            // The result is true when the main update touched at least one row.
            return isSuccess;
        }
    }
}
