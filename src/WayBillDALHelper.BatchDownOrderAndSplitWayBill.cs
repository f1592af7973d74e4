/*
 * Creates and splits waybills. bacthDownOrder builds one waybill per parcel in ExpressCollection
 * by reusing and mutating the same model. It inserts each waybill immediately, adds its fee
 * through AddWaybillFee, and queues link, statistics, volume and parcel-flag statements into one
 * batch that runs after the loop. SplitWayBill moves the chosen volume rows from a waybill to a
 * new waybill numbered base-N, copies its fee row, parcel links and images, and logs the split
 * inside one transaction. After committing, it has UpdateWayBillVolume recalculate the original
 * waybill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.DAL.ToolClass;
using Dapper;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using System.Reflection.Emit;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单数据访问类库 
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        ///  批量下单
        /// </summary>
        /// <param name="ba"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static int bacthDownOrder(WayBillModel ba, UserSession oUserSession = null)
        {
            try
            {
                using (SqlConnection Con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (Con.State == ConnectionState.Closed) Con.Open();
                    // These defaults matter because TotalDeclaredValue is interpolated directly
                    // into the insert text and PaymentMethod is bound as a parameter.
                    if (ba.InsuranceCost == null)
                    {
                        ba.InsuranceCost = 0;
                    }
                    if (ba.TotalDeclaredValue == null)
                    {
                        ba.TotalDeclaredValue = 0;
                    }
                    if (ba.PaymentMethod == null)
                    {
                        ba.PaymentMethod = "0";
                    }
                    string sql = "";


                    string[] goodsnames = null;
                    // Comma-separated goods names are matched to parcels by position. For example,
                    // "shoes,bags" with two parcels gives shoes to the first waybill and bags to
                    // the second. Fewer names than parcels raises an index error, which ends as
                    // -99. Without a comma, every waybill gets the same name.
                    if (ba.GoodsName.LastIndexOf(",") > -1)
                    {
                        goodsnames = ba.GoodsName.Split(',');
                    }
                    for (int i = 0; i < ba.ExpressCollection.Count; i++)
                    {
                        WayBillExpressModel wayBillExpressModel = ba.ExpressCollection[i];
                        // ba is shared across iterations, so each field set here overwrites the
                        // previous parcel's value. Status is 已到齐 only when this parcel is 已入库.
                        ba.OrderType = "一件一单";
                        ba.Status = "未到齐";
                        if (wayBillExpressModel.Status == "已入库")
                        {
                            ba.Status = "已到齐";
                        }
                        if (goodsnames != null)
                        {
                            ba.GoodsName = goodsnames[i];
                        }

                        ba.Weight = 0;
                        if (wayBillExpressModel.Weight > 0)
                        {
                            ba.Weight = wayBillExpressModel.Weight;
                        }

                        // Each new waybill uses the parcel's express number as its own number.
                        ba.Number = wayBillExpressModel.ExpressNO;
                        ba.QTY = wayBillExpressModel.QTY == null ? 1 : wayBillExpressModel.QTY;
                        // The shipping method and channel supplier are looked up from the channel
                        // entry, and the stock is the first non-forbidden warehouse. Weight and
                        // declared value are formatted into the text, and SCOPE_IDENTITY returns
                        // the new waybill id.
                        string operationsql = $@"INSERT INTO T_SAL_WayBill (FNUMBER,fConsignees,fReceveCompany,fState,fCity,fArea,fTel,fPortId,fPostcode,fAddress,fShippingChannelId,fRemarks,FSTATUS,FCUSTOMERID,FCOMPANYID,FORDERTYPE,FCREATEDATE,FSHIPPINGMETHODID,fGoodsNatureId,FWEIGHT,FMARKS,fChannelSupplierId,FSTOCKID,FGoodsName,FTotalDeclaredValue,FPAYMENTMETHOD) VALUES (@Number,@Consignees,@ReceveCompany,@State,@City,@Area,@Tel,@PortId,@Postcode,@Address,@ShippingChannelId,@Remarks,@Status,@CustomerId,@CompanyId,@OrderType,getdate(),(select top 1 FSHIPPINGMETHODID from T_BD_SHIPPINGCHANNELENTRY where fid=@ShippingChannelId),@GoodsNatureId,{ba.Weight},@Marks,(select top 1 fChannelSupplierId from T_BD_SHIPPINGCHANNELENTRY where fid=@ShippingChannelId),(select top 1 FID from T_BD_WAREHOUSE where FFORBIDSTATUS=0),@GoodsName,{ba.TotalDeclaredValue},@PaymentMethod);SELECT SCOPE_IDENTITY();";
                        int index = Con.QueryFirstOrDefault<int>(operationsql, new
                        {
                            PortId = Convert.ToString(ba.PortId) ?? "",
                            ShippingChannelId = Convert.ToString(ba.ShippingChannelId) ?? "",
                            CustomerId = Convert.ToString(ba.CustomerId) ?? "",
                            CompanyId = Convert.ToString(ba.CompanyId) ?? "",
                            GoodsNatureId = Convert.ToString(ba.GoodsNatureId) ?? "",
                            Number = ba.Number ?? "",
                            Consignees = ba.Consignees ?? "",
                            ReceveCompany = ba.ReceveCompany ?? "",
                            State = ba.State ?? "",
                            City = ba.City ?? "",
                            Area = ba.Area ?? "",
                            Tel = ba.Tel ?? "",
                            Postcode = ba.Postcode ?? "",
                            Address = ba.Address ?? "",
                            Remarks = ba.Remarks ?? "",
                            Status = ba.Status ?? "",
                            OrderType = ba.OrderType ?? "",
                            Marks = ba.Marks ?? "",
                            GoodsName = ba.GoodsName ?? "",
                            PaymentMethod = ba.PaymentMethod
                        });
                        ba.Id = index;


                        // The transaction starts after the waybill insert and covers only
                        // AddWaybillFee's work. It is committed at the end of each iteration.
                        IDbTransaction Trans = Con.BeginTransaction();
                        bool flag = AddWaybillFee(ba, Trans, Con, oUserSession);

                        // These statements are only accumulated here. They run after the loop
                        // through SqlHelper, outside this connection's transactions.
                        sql += $@"INSERT INTO T_SAL_WAYBILL_E (FWAYBILLID,FEXPRESSID) VALUES ({index.ToString()},{wayBillExpressModel.ExpressId.ToString()});";
                        sql += $@" INSERT INTO  T_SAL_WAYBILL_STATISTICS (FWAYBILLID,FExpressBill,FExpressQTY) VALUES ({index.ToString()},1,1);";
                        sql += $@" INSERT INTO  T_SAL_WAYBILL_V (FWAYBILLID,FWEIGHT,FQTY,FCREATERID,FCREATEDATE,FUNITWEIGHT,FPCS)values({index.ToString()},{wayBillExpressModel.Weight.ToString()},1,{ba.CreaterId},GETDATE(),{wayBillExpressModel.Weight.ToString()},1);";
                        sql += $@"update T_SAL_DELIVERYEXPRESS set FIsOrder='已下单' where fid='{wayBillExpressModel.ExpressId.ToString()}';";
                        Trans.Commit();


                    }
                    // Arrival time is refreshed for every 已到齐 waybill, not just those created
                    // here.
                    sql += $@"update t1 set t1.FARRIVALTIME=t2.STORAGEDATE   from t_sal_waybill t1 
left join (select a.FWAYBILLID,MAX(FSTORAGEDATE) STORAGEDATE from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID group by a.FWAYBILLID)  t2 on t1.FID=t2.FWAYBILLID 
where t1.FSTATUS='已到齐'";
                    // The waybill rows and fees from the loop are already written at this point,
                    // so an exception in this final batch returns -99 with them in place.
                    return SqlHelper.ExecuteSQL(sql, null);
                }

            }
            catch (Exception)
            {
                // Any exception ends the method with -99 instead of propagating.
                return -99;
            }
        }

        /// <summary>
        /// 拆单
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool SplitWayBill(UserSession userSession, WayBillModel wayBillModel)
        {
            bool rev = false;
            try
            {
                if (wayBillModel == null)
                {
                    throw new Exception("请传入要拆单的运单。");
                }
                IDbTransaction trans = null;

                #region 判断体积

                if (wayBillModel.VolumeCollection == null || !(wayBillModel.VolumeCollection.Count > 0))
                {
                    throw new Exception("请选择要拆出去的体积信息。");
                }

                #endregion

                logger.Info(DateTime.Now.ToString() + " 拆单开始,接收的参数:" + StringUtils.JsonToString(wayBillModel));

                long currentWayBillId = Convert.ToInt64(wayBillModel.Id);

             
                using (SqlConnection Connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (Connection.State == ConnectionState.Closed) Connection.Open();
                    // Every read and write below runs in this transaction until the commit.
                    trans = Connection.BeginTransaction();

                    #region 获取拆单的原始运单号及拆单次数

                    // The left join returns one row per image of the waybill, or one row with a
                    // null ImageUri when it has none.
                    string sql = string.Format("select sw.FId WaybillId,sw.FNUMBER WaybillNumber,swi.FIMAGEURI ImageUri" +
                        " from T_SAL_WAYBILL sw left join T_SAL_WAYBILL_I swi on swi.FWAYBILLID=sw.FID" +
                        " where sw.FID=@Id");

                    List<WaybillPhotoModel> WaybillNumberList = new List<WaybillPhotoModel>();

                    WaybillNumberList = Connection.Query<WaybillPhotoModel>(sql, new { Id = currentWayBillId }, transaction: trans).ToList();

                    if (WaybillNumberList == null || !(WaybillNumberList.Count > 0))
                    {
                        throw new Exception("传入的运单未找到。运单Id:" + wayBillModel.Id.ToString());
                    }
                    // The base number is the part before the first '-', so splitting W100-2 again
                    // builds on W100.
                    if (WaybillNumberList[0].WaybillNumber.Contains('-'))
                    {
                        //如果原运单是拆单的第一次则将之前为拆的清除
                        WaybillNumberList[0].WaybillNumber = WaybillNumberList[0].WaybillNumber.Substring(0, WaybillNumberList[0].WaybillNumber.IndexOf('-'));
                    }

                    // The next suffix is the count of existing base-% waybills plus one. With
                    // W100-1 and W100-2 present the count is 2, giving W100-3. With none it gives
                    // W100-1.
                    sql = string.Format("select Count(FID) SplitCount from  T_SAL_WAYBILL where FNUMBER like @WaybillNumber + '-%' ;");

                    long splitCount = Connection.QueryFirstOrDefault<long>(sql, new { WaybillNumber = WaybillNumberList[0].WaybillNumber ?? "" }, transaction: trans);


                    long maxCount = 1;
                    if (splitCount > 0)
                    {
                        maxCount = splitCount + 1;
                    }


                    #endregion

                    string sqlStr = "";
                    DynamicParameters parameters = new DynamicParameters();

                    long VOLUMETotal = 0;
                    decimal VOLUMEVolume = 0M;
                    decimal VOLUMEWeight = 0M;

                    string VOLUMEGoodsName = "";

                    // Totals include only positive quantity, volume and weight values. Goods names
                    // are joined with trailing commas while the text stays within 100 characters,
                    // so a name that would overflow is dropped but shorter later ones can still be
                    // appended.
                    foreach (WayBillVolumeModel wayBillVolume in wayBillModel.VolumeCollection)
                    {
                        VOLUMETotal += wayBillVolume.QTY != null && wayBillVolume.QTY > 0 ? Convert.ToInt64(wayBillVolume.QTY) : 0;
                        VOLUMEVolume += wayBillVolume.Volume != null && wayBillVolume.Volume > 0 ? Convert.ToDecimal(wayBillVolume.Volume) : decimal.Zero;
                        VOLUMEWeight += wayBillVolume.Weight != null && wayBillVolume.Weight > 0 ? Convert.ToDecimal(wayBillVolume.Weight) : decimal.Zero;
                        string g = !string.IsNullOrWhiteSpace(wayBillVolume.GoodsName) ? wayBillVolume.GoodsName + "," : "";
                        if (VOLUMEGoodsName.Length + g.Length <= 100) VOLUMEGoodsName += g;
                    }

                    //新增运单

                    long waybillId = getWaybillId();

                    parameters.Add("@VolumeGoodsName", VOLUMEGoodsName);
                    parameters.Add("@ReferenceNumber", WaybillNumberList[0].WaybillNumber + "-" + maxCount.ToString());

                    sqlStr += @"insert into T_SAL_WAYBILL(FID,[FCUSTOMERID],[FNUMBER],[FSHIPPINGMETHODID],[FQTY],[FVOLUME],[FWEIGHT],[FGOODSNAME],[FGOODSNATUREID],[FSALERID],[FPORTID],[FSTATUS],
[FREMARKS],[FCREATERID],[FCREATEDATE],[FMODIFIERID],[FMODIFYDATE],[FSHIPPINGCHANNELID],[FISCOMBINE],[FCOMBINENO],[FWRITEOFFSTATUS],[FWRITEOFFAMOUNT],[FCHANNELSUPPLIERID],[FTRACKNO],[FCUSTOMERVOLUME]
,[FMARKS],[FConsignees],[FTEL],[FAddress],[FPostcode],[FORDERTYPE],[FADDITIONCOEFFICIENT],[FPACKEDDATE],[FDELIVERYDATE],[FPSREMARKS],[FBILLREMARKS],[FCUSTNUMER],[FISEXPORT],[FAUDITSTATUS],
[FSTORAGEDATE],[FISUNPACK],[FISSEPARATECUSTOMSCLEARANCE],[FGROUPID],[FSHIPMENTID],[FDESTINATIONPORTID],[FSHIPMENTPORTID],[FCLEARANCEWAY],[FCABINETTYPE],[FISFUMIGATION],[FISINSURANCE],[FISCOMPLETE],
[FCONFIRMVOLUME],[FCONFIRMWEIGHT],[FTOTALDECLAREDVALUE],[FACTUALDECLAREDVALUE],[FCOMPANYID],[FPICKERID],[FISCOPY],[FISPSEXPORT],[FCHANNELHAWBCODE],[FORDERID],[FPRINTCOUNT],[FSIGNREMARKS],[FPAYMENTMETHOD],
[FVALUEADDEDSERVICES],[FEXPRESSBAG],[FWOVENBAGS],[FCARTONS],[FSTATE],[FCITY],[FCUSTREMARKS],[FAREA],[FPICKSTATUS],[FSHELFNO],[FISPUSH],[FDELIVERYCOMPANYID],[FISPAYMENT_D],[FDELIVERYCOMPANYFEE],[FENDDELIVERYID],
[FTRANSPORTERID],[FISREGISTERTRACKS],[FRECEVECOMPANY],[FDEDUCTIONSTATUS],[FISPUSH_TT],[FTRACEID],[FSTOCKID],[FLASTSTATUS],[FPACKAGENO],[FPACKAGINGTYPEID],[FMATERIALQUALITYID],[FDELIVERYEXPRESSNO],
[FDELIVERYEXPRESSCOMPANY]) ";
                    // The new waybill copies every listed column of the original except id,
                    // number, quantity, volume, weight and goods name, which come from the
                    // selection.
                    sqlStr += " select " + waybillId.ToString() + ",[FCUSTOMERID],@ReferenceNumber,[FSHIPPINGMETHODID]," + VOLUMETotal.ToString() + "," + VOLUMEVolume.ToString() + "," + VOLUMEWeight.ToString() + ",@VolumeGoodsName,[FGOODSNATUREID],[FSALERID],[FPORTID],[FSTATUS],[FREMARKS],[FCREATERID],[FCREATEDATE],[FMODIFIERID],[FMODIFYDATE],[FSHIPPINGCHANNELID],[FISCOMBINE],[FCOMBINENO],[FWRITEOFFSTATUS],[FWRITEOFFAMOUNT],[FCHANNELSUPPLIERID],[FTRACKNO],[FCUSTOMERVOLUME],[FMARKS],[FConsignees],[FTEL],[FAddress],[FPostcode],[FORDERTYPE],[FADDITIONCOEFFICIENT],[FPACKEDDATE],[FDELIVERYDATE],[FPSREMARKS],[FBILLREMARKS],[FCUSTNUMER],[FISEXPORT],[FAUDITSTATUS],[FSTORAGEDATE],[FISUNPACK],[FISSEPARATECUSTOMSCLEARANCE],[FGROUPID],[FSHIPMENTID],[FDESTINATIONPORTID],[FSHIPMENTPORTID],[FCLEARANCEWAY],[FCABINETTYPE],[FISFUMIGATION],[FISINSURANCE],[FISCOMPLETE],[FCONFIRMVOLUME],[FCONFIRMWEIGHT],[FTOTALDECLAREDVALUE],[FACTUALDECLAREDVALUE],[FCOMPANYID],[FPICKERID],[FISCOPY],[FISPSEXPORT],[FCHANNELHAWBCODE],[FORDERID],[FPRINTCOUNT],[FSIGNREMARKS],[FPAYMENTMETHOD],[FVALUEADDEDSERVICES],[FEXPRESSBAG],[FWOVENBAGS],[FCARTONS],[FSTATE],[FCITY],[FCUSTREMARKS],[FAREA],[FPICKSTATUS],[FSHELFNO],[FISPUSH],[FDELIVERYCOMPANYID],[FISPAYMENT_D],[FDELIVERYCOMPANYFEE],[FENDDELIVERYID],[FTRANSPORTERID],[FISREGISTERTRACKS],[FRECEVECOMPANY],[FDEDUCTIONSTATUS],[FISPUSH_TT],[FTRACEID],[FSTOCKID],[FLASTSTATUS],[FPACKAGENO],[FPACKAGINGTYPEID],[FMATERIALQUALITYID],[FDELIVERYEXPRESSNO],[FDELIVERYEXPRESSCOMPANY] from T_SAL_WAYBILL where  fid=" + wayBillModel.Id.ToString() + ";";

                    int volumeIndex = 0;
                    foreach (WayBillVolumeModel wayBillVolume in wayBillModel.VolumeCollection)
                    {
                        // Each chosen volume row is removed from the waybill named on the row
                        // itself and re-inserted under the new waybill. Parameter names carry the
                        // loop index so they stay unique within the single batch.
                        sqlStr += "delete T_SAL_WAYBILL_V where FID=" + wayBillVolume.Id.ToString() + " and FWAYBILLID=" + wayBillVolume.WayBillId.ToString() + " ; ";

                        sqlStr += @"INSERT INTO [dbo].[T_SAL_WAYBILL_V]([FWAYBILLID],[FLENGTH],[FWIDTH],[FHEIGHT],[FVOLUME],[FWEIGHT],[FQTY],[FREMARKS],[FREFERENCENUMBER],[FGOODSNAME])" + "VALUES(" + waybillId.ToString() + "," + wayBillVolume.Length.ToString() + "," + wayBillVolume.Width.ToString() + "," + wayBillVolume.Height.ToString() + "," + wayBillVolume.Volume.ToString() + "," + wayBillVolume.Weight.ToString() + "," + wayBillVolume.QTY.ToString() + ",@Remarks" + volumeIndex.ToString() + ",@ReferenceNumber,@GoodsName" + volumeIndex.ToString() + ");";
                        parameters.Add("@Remarks" + volumeIndex.ToString(), wayBillVolume.Remarks ?? "");
                        parameters.Add("@GoodsName" + volumeIndex.ToString(), wayBillVolume.GoodsName ?? "");
                        volumeIndex++;

                    }

                    #region 复制运单费用
                    // For these two LoginCompany values, the fee copy carries status, remarks and
                    // audit columns but no amounts. The other branch copies amounts too, with
                    // charge volume reset to 0. Both branches copy all parcel links with
                    // FXBWAYBILLID set to the new waybill.
                    if (userSession.LoginCompany == "艺达" || userSession.LoginCompany == "派达兴")
                    {
                        //复制运单费用
                        sqlStr += @"INSERT INTO [dbo].[T_SAL_WAYBILL_FEE]([FWAYBILLID],[FCUSTOMERID],[FCOMPANYID],[FWRITEOFFSTATUS],[FPAYMENTSTATUS],[FREMARKS],[FCREATERID],[FCREATEDATE],[FMODIFIERID],[FMODIFYDATE],[FCUSTOMERTYPE],[FPAYMENTDATE],[FWRITEOFFDATE],[ISPAY])  ";
                        sqlStr += " select " + waybillId.ToString() + ",[FCUSTOMERID],[FCOMPANYID],[FWRITEOFFSTATUS],[FPAYMENTSTATUS],[FREMARKS],[FCREATERID],[FCREATEDATE],[FMODIFIERID],[FMODIFYDATE],[FCUSTOMERTYPE],[FPAYMENTDATE],[FWRITEOFFDATE],[ISPAY] from T_SAL_WAYBILL_FEE where  FWAYBILLID=" + wayBillModel.Id.ToString() + ";";

                        //复制运单与包裹的关系
                        sqlStr += @"INSERT INTO [dbo].[T_SAL_WAYBILL_E]([FWAYBILLID],[FEXPRESSID],[FXBWAYBILLID])select " + waybillId.ToString() + ",FEXPRESSID," + waybillId.ToString() + " from T_SAL_WAYBILL_E where FWAYBILLID=" + wayBillModel.Id.ToString() + ";";
                    }
                    else
                    {
                        sqlStr += @"INSERT INTO [dbo].[T_SAL_WAYBILL_FEE]([FWAYBILLID],[FCUSTOMERID],[FCOMPANYID],[FWRITEOFFSTATUS],[FPAYMENTSTATUS],[FWRITEOFFAMOUNT],[FFREIGHT],[FTAX],[FEXTRASAMOUNT],[FDELIVERYCHARGE],[FPACKINGCHARGE],[FSPECIALOPERATIONFEE],[FPAYCHARGE],[FTOTALAMOUNT],[FUNITPRICE],[FCHARGEVOLUME],[FCUSTOMSCLEARANCEFEE],[FFUMIGATIONCOST],[FINSURANCECOST],[FCOSTFREIGHT],[FREMARKS],[FCREATERID],[FCREATEDATE],[FMODIFIERID],[FMODIFYDATE],[FCUSTOMERTYPE],[FPAYMENTSERIALNO],[FOUTTRADENO],[FPAYMENTDATE],[FWRITEOFFDATE],[FPREFERENTIALAMOUNT],[FACTUALPAYMENT],[FCOUPON],[ISPAY],[FEXTRALONGFEE],[FSURCHARGE])  ";
                        sqlStr += " select " + waybillId.ToString() + ",[FCUSTOMERID],[FCOMPANYID],[FWRITEOFFSTATUS],[FPAYMENTSTATUS],[FWRITEOFFAMOUNT],[FFREIGHT],[FTAX],[FEXTRASAMOUNT],[FDELIVERYCHARGE],[FPACKINGCHARGE],[FSPECIALOPERATIONFEE],[FPAYCHARGE],[FTOTALAMOUNT],[FUNITPRICE],0,[FCUSTOMSCLEARANCEFEE],[FFUMIGATIONCOST],[FINSURANCECOST],[FCOSTFREIGHT],[FREMARKS],[FCREATERID],[FCREATEDATE],[FMODIFIERID],[FMODIFYDATE],[FCUSTOMERTYPE],[FPAYMENTSERIALNO],[FOUTTRADENO],[FPAYMENTDATE],[FWRITEOFFDATE],[FPREFERENTIALAMOUNT],[FACTUALPAYMENT],[FCOUPON],[ISPAY],[FEXTRALONGFEE],[FSURCHARGE] from T_SAL_WAYBILL_FEE where  FWAYBILLID=" + wayBillModel.Id.ToString() + ";";

                        //复制运单与包裹的关系
                        sqlStr += @"INSERT INTO [dbo].[T_SAL_WAYBILL_E]([FWAYBILLID],[FEXPRESSID],[FXBWAYBILLID])select " + waybillId.ToString() + ",FEXPRESSID," + waybillId.ToString() + " from T_SAL_WAYBILL_E where FWAYBILLID=" + wayBillModel.Id.ToString() + ";";
                    }

                    //复制运单照片
                    if (WaybillNumberList != null && WaybillNumberList.Count > 0)
                    {
                        // Each image of the original is copied to the new waybill under the new
                        // base-N number.
                        for (int i = 0; i < WaybillNumberList.Count; i++)
                        {
                            var wayItem = WaybillNumberList[i];
                            //复制运单照片
                            if (!string.IsNullOrWhiteSpace(wayItem.ImageUri))
                            {
                                sqlStr += @"INSERT INTO [dbo].[T_SAL_WAYBILL_I]([FWAYBILLID],[FWAYBILLNUMBER],[FIMAGEURI])VALUES(" + waybillId.ToString() + ",@ImageNumber" + i.ToString() + ",@ImageUri" + i.ToString() + ");";
                                parameters.Add("@ImageNumber" + i.ToString(), wayItem.WaybillNumber + "-" + maxCount.ToString());
                                parameters.Add("@ImageUri" + i.ToString(), wayItem.ImageUri);
                            }
                        }
                    }
                    #endregion

                    // The whole split runs as one batch inside the transaction.
                    Connection.Execute(sqlStr, parameters, trans);

                    #region 记录日志

                    // The log is written inside the same transaction, so it commits or rolls back
                    // together with the split.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "运单拆单",
                        Contents = string.Format("运单{0}拆单成功", "" + WaybillNumberList[0].WaybillNumber + ""),
                        JsonData = ""
                    }, Connection, trans);

                    #endregion

                    #region 提交数据&返回结果

                    // UpdateWayBillVolume runs only after the commit and on the original waybill.
                    // An exception there is rethrown even though the split is already stored.
                    trans.Commit();

                    UpdateWayBillVolume(currentWayBillId, userSession);

                    rev = true;

                    #endregion
                }

            }
            catch (Exception ex)
            {             
                throw ex;
            }
            return rev;
        }
    }
}
