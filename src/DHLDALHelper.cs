/*
 * Loads waybills from SQL Server, turns them into DHL label, shipment, reprint and tracking
 * requests, posts them to the DHL REST API, and writes the returned tracking numbers, sorting
 * codes and label image URLs back to the database. QueryWayBill builds a dynamic WHERE clause and
 * is the shared loader: CheckWaybill, QueryBatchWaybillPrintData and ReprintLabel call it with
 * FormNO "DHL" and then add the parcel rows they need. The push methods first get an access token
 * from getToken and validate the bill with CheckWaybill. They then build the JSON body through
 * GetOrderRequest, which picks a sender profile by the session's LoginCompany, and parse the
 * nested response. DHLPrint and ReprintLabel decode a base64 label, save it locally, upload it
 * through OSSHelper, delete the local copy and keep its URL in T_sal_waybill_I. Any connection or
 * transaction a caller passes in is left open for the caller; those opened here are disposed here.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.DAL.JYWMS;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// A static helper with no instance state. Every call reads the configuration values held in
    /// the static fields below, and each method opens and closes its own connection unless the
    /// caller passes one in.
    /// </summary>
    public class DHLDALHelper
    {
        /// <summary>
        /// Request and response bodies are logged through this logger, and the access token is
        /// replaced with "***" before each request is written.
        /// </summary>
        private readonly static ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// DHL url
        /// </summary>
        public static string Url = ConfigHelper.GetConfigValue("DHLUrl");
        /// <summary>
        /// DHLKey and DHLToken are read once, when the class is first used, and getToken sends them
        /// as the clientId and password query parameters of the token request.
        /// </summary>
        public static string DHLKey = ConfigHelper.GetConfigValue("DHLKey");
        public static string DHLToken = ConfigHelper.GetConfigValue("DHLToken");
        /// <summary>
        /// Both account ids are copied into every manifest body built by GetManifestRequest and
        /// GetManifestRequest_CB and into the reprint request body.
        /// </summary>
        public static string pickupAccountId = ConfigHelper.GetConfigValue("DHLPickupAccountId");
        public static string soldToAccountId = ConfigHelper.GetConfigValue("DHLSoldToAccountId");

        /// <summary>
        /// 查询运单
        /// </summary>
        /// <param name="wayBill"></param>
        /// <param name="oDapper"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static List<JunChuanWayBillModel> QueryWayBill(JunChuanWayBillModel JunChuanWayBill, SqlConnection oDapper = null, IDbTransaction transaction = null)
        {
            List<JunChuanWayBillModel> lstModel = new List<JunChuanWayBillModel>();
            // isIn is true when the caller supplied the connection. Only a connection opened here
            // is disposed in the finally block, so a caller's connection and transaction stay
            // usable after the query.
            bool isIn = oDapper != null;
            try
            {
                if (!isIn)
                {
                    oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue());
                    oDapper.Open();
                }
                // The caller must pass a non-null model, because its properties are read here
                // directly. Status and CustomerName are copied before the condition builder runs
                // so they can get hand-written IN and LIKE clauses below.
                string status = JunChuanWayBill.Status;
                string salerId = "";
                string company = JunChuanWayBill.CustomerName;
                if (JunChuanWayBill != null && JunChuanWayBill.SalerId != null && JunChuanWayBill.SalerId > 0)
                {
                    salerId = JunChuanWayBill.SalerId.ToString();
                    JunChuanWayBill.SalerId = null; //单独处理
                }
                string Company = "";
                if (JunChuanWayBill != null && !string.IsNullOrWhiteSpace(JunChuanWayBill.Company))
                {
                    Company = JunChuanWayBill.Company;
                    JunChuanWayBill.Company = null;
                }
                // Starting from " 1=1 " lets each later condition be appended as " and ..."
                // without checking whether it is the first one.
                string whereSQL = " 1=1 ";
                // Ids is reduced by ToIdList to numeric values only, so " 5, '7' ,x" becomes "a.Id
                // in (5,7)". If no entry parses, the clause becomes "in (NULL)", which is valid
                // SQL and matches no rows.
                if (JunChuanWayBill != null && !string.IsNullOrWhiteSpace(JunChuanWayBill.Ids))
                {
                    whereSQL += " and a.Id in (" + ToIdList(JunChuanWayBill.Ids) + ") ";
                    JunChuanWayBill.Ids = null; //处理，不然走进条件生成里面到sql语法变成 where a.Ids=@Ids
                }
                // GetSearchFormate works on whatever properties are still set after the clearing
                // above. When it reports a primary-key field, only "a.Id=@Id" is added and any
                // QueryField it generated is ignored. Otherwise its QueryField is prefixed with
                // the view alias "a.".
                SearchFormateModel formateModel = CommonFunctionHelper.GetSearchFormate<JunChuanWayBillModel>(JunChuanWayBill);
                if (!string.IsNullOrWhiteSpace(formateModel.PKField))
                {
                    whereSQL += string.Format(" and a.Id=@Id");
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(formateModel.QueryField))
                    {
                        whereSQL += " and a." + formateModel.QueryField;
                    }
                }
                // BegEndDate must hold two parts separated by " - ", or Date[1] throws. DATEDIFF
                // in days makes both ends inclusive: a value "A - B" keeps rows whose CreateDate
                // falls on day A, on day B or between them, whatever the time of day.
                if (!string.IsNullOrWhiteSpace(JunChuanWayBill.BegEndDate))
                {
                    string[] Date = JunChuanWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    whereSQL += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", EscapeSql(Date[0]), EscapeSql(Date[1]));
                }
                // Keywords is a comma-separated list matched against both Number and Marks. One
                // trailing comma is dropped, quotes are doubled, and the list is wrapped as string
                // literals, so "N1,N2," becomes "'N1','N2'".
                if (!string.IsNullOrWhiteSpace(JunChuanWayBill.Keywords))
                {
                    string Numbers = JunChuanWayBill.Keywords;
                    if (Numbers.EndsWith(","))
                        Numbers = Numbers.Substring(0, Numbers.Length - 1);
                    Numbers = EscapeSql(Numbers);
                    Numbers = Numbers.Replace(",", "','");
                    Numbers = "'" + Numbers + "'";
                    whereSQL += string.Format(" and (a.Number in({0}) or a.Marks in({0}))", Numbers);
                }
                if (!string.IsNullOrWhiteSpace(company))
                {
                    whereSQL += " and a.CustomerName like '%" + EscapeSql(company) + "%' ";
                }
                if (!string.IsNullOrWhiteSpace(status))
                {
                    // Status may hold several comma-separated values: "S1,S2" becomes "a.Status in
                    // ('S1','S2')".
                    whereSQL += string.Format(" and a.Status in ('{0}') ", EscapeSql(status).Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    // salerId comes from the numeric SalerId, so it is inserted without escaping.
                    // Rows assigned to that saler and rows with a null or zero SalerId both match.
                    whereSQL += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", salerId);
                }
                if (!string.IsNullOrWhiteSpace(Company))
                {
                    whereSQL += string.Format(" and a.CompanyId in ({0}) ", ToIdList(Company));
                }
                // FormNO carries the supplier code and is required. A suffix "_WAIT_PUSH" keeps
                // only bills with no OrderId, and "_DONE_PUSH" keeps only bills that have one. For
                // example, "DHL_WAIT_PUSH" adds the empty-OrderId test and then filters on
                // SupplierCode 'DHL'. The suffix is also stripped from the caller's object.
                if (!string.IsNullOrWhiteSpace(JunChuanWayBill.FormNO))
                {
                    if (JunChuanWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        whereSQL += " and isnull(a.OrderId,'') = '' ";
                        int endLen = JunChuanWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        JunChuanWayBill.FormNO = JunChuanWayBill.FormNO.Substring(0, endLen);
                    }
                    else if (JunChuanWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        whereSQL += " and isnull(a.OrderId,'') <> '' ";
                        int endLen = JunChuanWayBill.FormNO.IndexOf("_DONE_PUSH");
                        JunChuanWayBill.FormNO = JunChuanWayBill.FormNO.Substring(0, endLen);
                    }
                    whereSQL += string.Format(" and b.SupplierCode ='{0}' ", EscapeSql(JunChuanWayBill.FormNO));
                }
                else
                {
                    // Without a supplier code, the method throws before any SQL runs, so every
                    // caller must set FormNO.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                // Subquery f finds the lowest T_SAL_WayBill_V FId of each bill, and e joins that
                // row back so Length, Width and Height come from the first parcel only. The label
                // join supplies the sorting codes stored by BatchCreateShipment, with one output
                // row for each matching label row.
                string sql = string.Format(@"
                    select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                        ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                        ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                        ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber,c.Remarks as PortRemark
                        ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                        ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                        ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                        ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName,a.ActualDeclaredValue
                        ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                        ,b.ChannelName as ChannelSupplierName,b.ChannelName ChannelSupplierName
                        ,label.fprimarysortingcode as PrimarySortingCode
                        ,label.fassisgnedbranch AssignedBranch
                        ,label.fsecondarysortingcode as SecondarySortingCode
                    from V_SAL_WayBill a
                    left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                    left join V_BD_SupportInfo c on a.PortId=c.Id 
                    left join (
                        select min(FId) as Vid,FWAYBILLID
                        from T_SAL_WayBill_V
                        group by FWAYBILLID
                    ) f on f.FWAYBILLID=a.Id
                    left join (
                        select FID,FLength,FWidth,FHeight
                        from T_SAL_WayBill_V
                    ) e on e.FID=f.VId
                    left join T_BD_CUStomer g on g.FId=a.CustomerId
                    left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                    left join T_SAL_WAYBILL_LABEL label on label.FBILLID = a.Id
                    where {0}
                    order by a.Id desc;", whereSQL);
                // The model itself is the Dapper parameter object, so @Id and any parameters named
                // in the generated QueryField are bound from its current property values.
                lstModel = oDapper.Query<JunChuanWayBillModel>(sql, JunChuanWayBill, transaction).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (!isIn && oDapper != null)
                {
                    oDapper.Dispose();
                }
            }
            return lstModel;
        }

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal: O'Neil
            // becomes O''Neil. A null value is returned as null.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 只保留数字Id
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static string ToIdList(string ids)
        {
            // Splits on commas, trims spaces and then surrounding single quotes, and keeps only
            // entries that parse as long, re-formatted from the parsed value. For example, " '12',
            // 3x ,004" gives "12,4".
            List<string> lstId = new List<string>();
            foreach (string id in ids.Split(','))
            {
                long value;
                if (long.TryParse(id.Trim().Trim('\''), out value))
                {
                    lstId.Add(value.ToString());
                }
            }
            // "NULL" is returned for an empty result so the caller's "in (...)" stays
            // syntactically valid while matching nothing.
            return lstId.Count > 0 ? string.Join(",", lstId) : "NULL";
        }

        /// <summary>
        /// 检查运单是否可以推送
        /// </summary>
        /// <param name="wayBill"></param>
        /// <param name="oDapper"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static JunChuanWayBillModel CheckWaybill(WayBillModel wayBillModel, bool isCheck = true, SqlConnection oDapper = null, IDbTransaction transaction = null)
        {
            bool isIn = oDapper != null;
            // A missing, zero or negative Id is rejected before any database work.
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            if (oDapper == null)
            {
                oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue());
                oDapper.Open();
            }
            try
            {
                // QueryWayBill is called with FormNO "DHL", so only bills whose channel supplier
                // code is DHL are found. The caller's connection and transaction are passed
                // through, so rows written earlier in the same transaction are visible.
                JunChuanWayBillModel JunChuanWayBill = QueryWayBill(new JunChuanWayBillModel()
                {
                    FormNO = "DHL",
                    Id = wayBillModel.Id
                }, oDapper, transaction)?.FirstOrDefault();
                if (JunChuanWayBill == null)
                {
                    throw new Exception(string.Format("未找到运单{0},请确认运单是否需要对接DHL", wayBillModel.Id));
                }
                // OrderType is normalised to lower case, so "old" in any casing skips the status
                // check below. A null OrderType becomes "" and does not.
                if (wayBillModel.OrderType == null)
                {
                    wayBillModel.OrderType = "";
                }
                wayBillModel.OrderType = wayBillModel.OrderType.ToLower();
                List<string> lstStatus = new List<string>()
                {
                    WayBillStatus.WaitSip
                    ,WayBillStatus.Forecast
                    ,WayBillStatus.WaitCabinet
                    ,WayBillStatus.Combine
                };
                // This throws only when all three hold: the status is none of the four listed,
                // OrderType is not "old", and isCheck is true. With isCheck false, both this check
                // and the recipient check are skipped.
                if (lstStatus.All(e => e != JunChuanWayBill.Status) && wayBillModel.OrderType != "old" && isCheck)
                {
                    // The recipient check that follows requires name, address, country
                    // (PortNumber), city, state and postcode to be non-blank. It also applies only
                    // when isCheck is true.
                    throw new Exception(string.Format("才可以推送，运单号{0}状态不正确", wayBillModel.Id));
                }
                //收件人信息必填
                if ((string.IsNullOrWhiteSpace(JunChuanWayBill.Consignees)
                    || string.IsNullOrWhiteSpace(JunChuanWayBill.Address)
                    || string.IsNullOrWhiteSpace(JunChuanWayBill.PortNumber)
                    || string.IsNullOrWhiteSpace(JunChuanWayBill.City)
                    || string.IsNullOrWhiteSpace(JunChuanWayBill.State)
                    || string.IsNullOrWhiteSpace(JunChuanWayBill.Postcode))
                    && isCheck)
                {
                    throw new Exception(string.Format("运单号{0}收件人信息不全不可推送，收件人的名称，国家，省州，城市，邮编和地址都为必填", wayBillModel.Id));
                }
                // Seq numbers each parcel by its distance from the bill's lowest FID. FIDs 40, 41
                // and 43 give Seq 1, 2 and 4, so gaps in the ids stay as gaps in the sequence.
                string sql = @"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq
                                ,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height
                                ,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume
                                ,a.FUNITWEIGHT UnitWeight
                                ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName
                                ,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                from T_SAL_WAYBILL_V a 
								left join (
                                    select Min(FID) Vid,FWAYBILLID
                                    from T_SAL_WAYBILL_V
                                    group by FWAYBILLID
                                ) e on e.FWAYBILLID=a.FWAYBILLID
								where a.FWAYBILLID=@Id";
                JunChuanWayBill.VolumeCollection = oDapper.Query<WayBillVolumeModel>(sql, new { Id = JunChuanWayBill.Id }, transaction).ToList();
                // A bill with no parcel rows is rejected even when isCheck is false, because
                // GetManifestRequest takes its dimensions from VolumeCollection.
                if (JunChuanWayBill.VolumeCollection == null || JunChuanWayBill.VolumeCollection.Count <= 0)
                {
                    throw new Exception(string.Format("，运单号{0}没有体积信息不可推送", wayBillModel.Id));
                }
                // Collects the goods names and piece counts of the delivery-express rows linked to
                // the bill through T_SAL_WAYBILL_E, newest first. An empty result is allowed.
                sql = @"select t3.FGOODSNAME GoodsName,t3.FPCS as PCS
                    from T_SAL_WAYBILL t1 
                    inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                    inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                    where t1.FID=@Id
                    order by t3.FID desc;";
                JunChuanWayBill.ExpressCollection = oDapper.Query<WayBillExpressModel>(sql, new { Id = JunChuanWayBill.Id}, transaction).ToList();
                return JunChuanWayBill;
            }
            finally
            {
                if (!isIn)
                {
                    oDapper.Dispose();
                }
            }
        }

        /// <summary>
        /// 获取批量打印DHL标签
        /// </summary>
        /// <param name="oDapper"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static List<JunChuanWayBillModel> QueryBatchWaybillPrintData(BatchWaybillModel model)
        {
            if (model == null || model.WaybillIds == null || model.WaybillIds.Count() == 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            List<WayBillModel> res = new List<WayBillModel>();
            // No connection is passed, so QueryWayBill opens and disposes its own. The Ids string
            // is filtered to numeric entries by ToIdList.
            List<JunChuanWayBillModel> lstModel = QueryWayBill(new JunChuanWayBillModel()
            {
                FormNO = "DHL",
                Ids = string.Join(",", model.WaybillIds),
            }, null, null);
            if (lstModel == null || lstModel.Count == 0)
            {
                throw new Exception(string.Format("未找到运单,请确认运单是否需要对接DHL"));
            }
            // The message lists the requested ids that have no matching bill, found by comparing
            // strings. Requesting "1","2","3" when only bills 1 and 3 are found reports 2.
            if (model.WaybillIds.Count != lstModel.Count)
            {
                throw new Exception(string.Format("未找到运单{0},请确认运单是否需要对接DHL", string.Join(",", model.WaybillIds.Except(lstModel.Select(e => e.Id.ToString())))));
            }
            // Every bill must already have a TrackNo from an earlier push. The bills without one
            // are listed by Number.
            List<string> nos = lstModel.Where(e => string.IsNullOrWhiteSpace(e.TrackNo)).Select(e => e.Number).ToList();
            if (nos != null && nos.Count > 0)
            {
                throw new Exception(string.Format("运单号[{0}]还未推送", string.Join(",", nos)));
            }
            // The recipient fields are checked for all bills at once, with the same six fields as
            // in CheckWaybill, and every offending Number is reported in one message.
            List<string> nos2 = lstModel.Where(e => string.IsNullOrWhiteSpace(e.Consignees)
                    || string.IsNullOrWhiteSpace(e.Address)
                    || string.IsNullOrWhiteSpace(e.PortNumber)
                    || string.IsNullOrWhiteSpace(e.City)
                    || string.IsNullOrWhiteSpace(e.State)
                    || string.IsNullOrWhiteSpace(e.Postcode)).Select(e => e.Number).ToList();
            if (nos2 != null && nos2.Count > 0)
            {
                throw new Exception(string.Format("运单号[{0}]收件人信息不全，收件人的名称，国家，省州，城市，邮编和地址都为必填", string.Join(",", nos2)));
            }
            // The connection is not opened explicitly. Dapper opens a closed connection for the
            // query and closes it again afterwards.
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // This is the same parcel query as in CheckWaybill, but "in @Ids" is expanded by
                // Dapper into one parameter per requested id.
                string sql = @"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq
                                ,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height
                                ,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume
                                ,a.FUNITWEIGHT UnitWeight
                                ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName
                                ,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                from T_SAL_WAYBILL_V a 
								left join (
                                    select Min(FID) Vid,FWAYBILLID
                                    from T_SAL_WAYBILL_V
                                    group by FWAYBILLID
                                ) e on e.FWAYBILLID=a.FWAYBILLID
								where a.FWAYBILLID in @Ids";
                var volumeCollection = oDapper.Query<WayBillVolumeModel>(sql, new { Ids = model.WaybillIds }, null).ToList();
                if (volumeCollection != null && volumeCollection.Count >= 0)
                {
                    // Each bill gets only the parcel rows whose WayBillId equals its Id. A bill
                    // with no rows gets an empty list rather than null.
                    foreach (var item in lstModel)
                    {
                        item.VolumeCollection = volumeCollection.Where(e => e.WayBillId == item.Id).ToList();
                    }
                }
                return lstModel;
            }
        }

        /// <summary>
        /// 创建订单(Manifest v2 / /rest/v2/Label)
        /// </summary>
        /// <param name="JunChuanWayBill"></param>
        /// <returns></returns>
        public static bool BatchCreateOrder(JunChuanWayBillModel JunChuanWayBill, UserSession userSession)
        {
            //创建T_Requestorder token
            string token = getToken();
            // Without a token, nothing is validated or sent.
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("获取token失败");
            }
            bool Result = false;
            string result_url = Url + "/rest/v2/Label";
            string id = "";
            if (JunChuanWayBill != null && !string.IsNullOrWhiteSpace(JunChuanWayBill.Token))
            {
                id = JunChuanWayBill.Token;
            }
            // The bill is reloaded by Id with the default checks on a fresh connection, replacing
            // the caller's object. Of the argument, only Id and Token are used.
            JunChuanWayBill = CheckWaybill(new WayBillModel()
            {
                Id = JunChuanWayBill.Id
            });
            Dictionary<string, object> body = new Dictionary<string, object>();
            var manifestRequest = GetOrderRequest(JunChuanWayBill, userSession);
            // The builders leave accessToken empty. The token is set here, after the body is
            // built, and the body is wrapped under the key "labelRequest" for the v2 Label
            // endpoint.
            manifestRequest.hdr.accessToken = token;
            body.Add("labelRequest", manifestRequest);
            // Properties left null are omitted from the JSON rather than sent as null.
            string content = JsonConvert.SerializeObject(body, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            string type = "application/json";
            logger.Info("DHL" + JunChuanWayBill.Id + "推送报文信息：" + content.Replace(token, "***"));
            string ret_data = CommonFun.HttpPostData_SF(result_url, content, Encoding.UTF8, type, null, "");
            logger.Info("DHL" + JunChuanWayBill.Id + "推送返回信息：" + ret_data);
            JObject jo = JObject.Parse(ret_data);
            // The response must contain labelResponse.bd.responseStatus.code. If any of these
            // nodes is missing, the indexer chain throws instead of returning false.
            string code = (string)jo["labelResponse"]["bd"]["responseStatus"]["code"];
            if (code == "200")
            {
                // Each returned label updates the bill row matched by Number. The method returns
                // after the first label whose update changes a row, so any later labels in the
                // response are not processed.
                var data = (JArray)jo["labelResponse"]["bd"]["labels"];
                if (data != null && data.Count > 0)
                {
                    foreach (JObject item in data)
                    {
                        string trackingNo = (string)item["deliveryConfirmationNo"];   //物流追踪号
                        using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                        {
                            var sql = "Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId,FDELIVERYDATE=getdate() where FNUMBER=@Number ";
                            int res = oDapper.Execute(sql, new { TrackNo = trackingNo, OrderId = JunChuanWayBill.Id.ToString(), Number = JunChuanWayBill.Number.ToString() });
                            // Result is true only when the UPDATE matched at least one row with
                            // this Number. If no row matches, the loop moves on to the next label.
                            Result = res > 0;
                            if (Result)
                            {
                                // Image handling is wrapped so that any failure (decode, save,
                                // upload or insert) is only written to the console. The operation
                                // log and the true result still follow.
                                try
                                {
                                    //获取DHL面单图片并存入库里
                                    string imgbase64 = (string)item["content"];
                                    // Spaces are removed from the base64 text before it is decoded
                                    // into a bitmap.
                                    imgbase64 = imgbase64.Replace(" ", "");
                                    //单号+时间格式
                                    byte[] imgByte = Convert.FromBase64String(imgbase64);
                                    // MapPath needs HttpContext.Current, so this path only works
                                    // while handling a web request.
                                    string path = HttpContext.Current.Server.MapPath("~/Image/");
                                    // The file name is the waybill Number plus a timestamp to
                                    // hundredths of a second. Labels for the same bill saved at
                                    // different moments get different names.
                                    string dynamicNum = $"{JunChuanWayBill.Number}_{DateTime.Now.ToString("yyyyMMddHHmmssff")}.png";
                                    Bitmap bitmap = CommonFunctionDALHelper.ImageBase64ConvertBitMap(imgbase64);
                                    if (!Directory.Exists(path))
                                    {
                                        Directory.CreateDirectory(path);
                                    }
                                    // The PNG is written locally, uploaded under the same name,
                                    // and then deleted, so the local file exists only for the
                                    // upload.
                                    bitmap.Save($"{path}{dynamicNum}");
                                    // 上传文件  阿里OSS
                                    OSSHelper.PutObject(dynamicNum, $"{path}{dynamicNum}");
                                    // 删除本地图片
                                    fileoperate.DeleteFile($"{path}{dynamicNum}");
                                    //返回数据存入数据库
                                    var waybillId = JunChuanWayBill.Id;
                                    using (SqlConnection oDapper2 = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                                    {
                                        // This inserts a new image row on every successful push,
                                        // with no existence check. ReprintLabel, by contrast,
                                        // updates an existing DHL row.
                                        string insertImageUrl = "insert T_sal_waybill_I (FWAYBILLID, FWAYBILLNUMBER, FIMAGEURI, FCREATERID, FCREATEDATE,FMODIFYDATE) select @WayBillId, 'DHL', @ImageUri, '0', getdate(),getdate() ";
                                        int count = oDapper2.Execute(insertImageUrl, new { WayBillId = waybillId, ImageUri = (OSSHelper.GetUrl() + dynamicNum).Trim() });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // 处理异常
                                    Console.WriteLine("发生错误: " + ex.Message);
                                }
                                // 记录操作日志
                                CommonDALHelper.WriteOperateLog(new OperationLogModel
                                {
                                    UserId = JunChuanWayBill.ModifierId,
                                    BillId = JunChuanWayBill.Id,
                                    TableName = DBTableName.WAYBILL,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = OperationLogType.Push,
                                    Contents = $"DHL推送,打包单号为{JunChuanWayBill.Number},国际运输单号为{trackingNo}",
                                    JsonData = JsonConvert.SerializeObject(JunChuanWayBill)
                                });
                                //返回
                                return Result;
                            }
                        }
                    }
                }
            }
            else
            {
                // On a non-200 code, the first label's messageDetails is thrown. If no labels come
                // back, nothing is thrown and the method returns false.
                var data = (JArray)jo["labelResponse"]["bd"]["labels"];
                if (data != null && data.Count > 0)
                {
                    foreach (JObject item in data)
                    {
                        throw new Exception(item["responseStatus"]["messageDetails"].ToString());
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// 运单推送(Shipment valid v3 / rest/v3/Shipment)
        /// 用于真正产生面单、运单
        /// </summary>
        /// <param name="JunChuanWayBill"></param>
        /// <param name="userSession"></param>
        /// <param name="oDapper"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static bool BatchCreateShipment(JunChuanWayBillModel JunChuanWayBill, UserSession userSession, SqlConnection oDapper = null, IDbTransaction transaction = null)
        {
            // The two flags are kept separately: a caller may pass a connection without a
            // transaction, in which case a transaction is started and committed or rolled back
            // here.
            bool isIn = oDapper != null;
            bool isTransactionIn = transaction != null;
            if (oDapper == null)
            {
                oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue());
                oDapper.Open();
            }
            if (transaction == null)
            {
                transaction = oDapper.BeginTransaction();
            }
            try
            {
                //创建T_Requestorder token
                string token = getToken();
                if (string.IsNullOrEmpty(token))
                {
                    throw new Exception("获取token失败");
                }
                // CheckWaybill runs on the same connection and transaction, so the bill read is
                // consistent with the writes below. A failed check throws into the catch and rolls
                // back.
                JunChuanWayBill = CheckWaybill(new WayBillModel()
                {
                    Id = JunChuanWayBill.Id
                }, true, oDapper, transaction);
                // Shipment valid v3 推送 /rest/v3/Shipment
                ManifestRequest manifestRequest = GetOrderRequest(JunChuanWayBill, userSession);
                // The token is set after the body is built, and the body is wrapped under
                // "manifestRequest" for the v3 Shipment endpoint.
                manifestRequest.hdr.accessToken = token;
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add("manifestRequest", manifestRequest);
                string content = JsonConvert.SerializeObject(body, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                string requestUrl = Url + "/rest/v3/Shipment";
                string type = "application/json";
                logger.Info($"运单{JunChuanWayBill.Id} DHL Shipment v3 推送{requestUrl}请求报文：{content.Replace(token, "***")}");
                string ret_data = CommonFun.HttpPostData_SF(requestUrl, content, Encoding.UTF8, type, null, "");
                logger.Info($"运单{JunChuanWayBill.Id} DHL Shipment v3 推送{requestUrl}返回信息：{ret_data}");
                JObject jo = JObject.Parse(ret_data);
                string code = (string)jo["manifestResponse"]["bd"]["responseStatus"]["code"];
                if (code != "200")
                {
                    // On a failed response, the first shipment item that has messageDetails or
                    // message decides the exception text. Failing that, the top-level status text
                    // is used, and finally a fixed message.
                    var failedData = (JArray)jo["manifestResponse"]["bd"]["shipmentItems"];
                    if (failedData != null && failedData.Count > 0)
                    {
                        foreach (JObject item in failedData)
                        {
                            string failedMessage = item["responseStatus"]?["messageDetails"]?.ToString() ?? item["responseStatus"]?["message"]?.ToString();
                            if (!string.IsNullOrEmpty(failedMessage))
                            {
                                throw new Exception(failedMessage);
                            }
                        }
                    }
                    string responseMessage = jo["manifestResponse"]["bd"]["responseStatus"]["messageDetails"]?.ToString() ?? jo["manifestResponse"]["bd"]["responseStatus"]["message"]?.ToString();
                    throw new Exception(responseMessage ?? "DHL Shipment v3 推送失败");
                }

                // A 200 response without shipmentItems is treated as a failure, so nothing is
                // written and an owned transaction is rolled back.
                var data = (JArray)jo["manifestResponse"]["bd"]["shipmentItems"];
                if (data == null || data.Count <= 0)
                {
                    throw new Exception("shipmentItems为空");
                }
                // Items are handled in order inside one transaction. A non-200 item throws, which
                // also undoes the updates and inserts already made for earlier items when the
                // transaction is owned here.
                foreach (JObject item in data)
                {
                    string itemCode = (string)item["responseStatus"]["code"];
                    if (itemCode != "200")
                    {
                        string itemMessage = item["responseStatus"]["messageDetails"]?.ToString() ?? item["responseStatus"]["message"]?.ToString();
                        throw new Exception(itemMessage);
                    }

                    string trackingNo = (string)item["deliveryConfirmationNo"];    // 物流追踪号
                    string secondarySortCode = (string)item["secondarySortCode"];  // 二次分拣码
                    string primarySortCode = (string)item["primarySortCode"];      // 一次分拣码
                    string deliveryDepotCode = (string)item["deliveryDepotCode"];  // 派送岛区

                    // 更新运单主表追踪号与任务日期
                    string sql = @"
                    UPDATE T_SAL_WayBill
                    SET FTrackNo = @TrackNo,
                        FORDERID = @OrderId,
                        FDELIVERYDATE = GETDATE()
                    WHERE FNUMBER = @Number";
                    // The bill row is matched by Number and gets the tracking number, its own Id
                    // as OrderId, and the current time as delivery date.
                    oDapper.Execute(sql, new
                    {
                        TrackNo = trackingNo,
                        OrderId = JunChuanWayBill.Id,
                        Number = JunChuanWayBill.Number
                    }, transaction);
                    // The request JSON and the routing codes are stored in T_SAL_WAYBILL_LABEL.
                    // QueryWayBill's label join later returns them as PrimarySortingCode,
                    // AssignedBranch and SecondarySortingCode.
                    sql = @"
                            INSERT INTO T_SAL_WAYBILL_LABEL
                            ( fpostdata,fprimarysortingcode,fassisgnedbranch,fsecondarysortingcode,fsource, fbillid )
                            VALUES
                            ( @PostData,@PrimarySortingCode,@AssignedBranch,@SecondarySortingCode,'DHL', @BillId )";
                    oDapper.Execute(sql, new
                    {
                        PostData = content,
                        PrimarySortingCode = primarySortCode,
                        AssignedBranch = deliveryDepotCode,
                        SecondarySortingCode = secondarySortCode,
                        BillId = JunChuanWayBill.Id
                    }, transaction);

                    // 记录操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = JunChuanWayBill.ModifierId,
                        BillId = JunChuanWayBill.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Push,
                        Contents = "DHL Shipment v3 推送,打包单号为" + JunChuanWayBill.Number + ",国际运输单号为" + trackingNo,
                        JsonData = JsonConvert.SerializeObject(JunChuanWayBill)
                    }, null, null);
                }
                // A transaction passed in by the caller is left for the caller to commit. Only one
                // begun here is committed.
                if (!isTransactionIn)
                {
                    transaction.Commit();
                }
                return true;
            }
            catch(Exception ex)
            {
                // The error is logged and an owned transaction is rolled back. The bare throw then
                // passes the original exception and stack trace up to the caller.
                logger.Error($"运单{JunChuanWayBill.Id} DHL Shipment v3 推送失败,返回信息：{ex.Message}", ex);
                if (!isTransactionIn)
                {
                    transaction?.Rollback();
                }
                throw;
            }
            finally
            {
                // The transaction and connection are disposed only when the connection was opened
                // here.
                if (!isIn)
                {
                    transaction?.Dispose();
                    oDapper?.Dispose();
                }
            }
        }

        /// <summary>
        /// 获取清关面单
        /// </summary>
        /// <returns></returns>
        public static List<V_WayBillLabelModel> GetCustomsPrintInfo(BatchWaybillModel JunChuanWayBill, UserSession userSession)
        {
            // QueryBatchWaybillPrintData throws unless every id is found, pushed and has full
            // recipient data. Each bill then goes through the same request builder as a push, and
            // its bd part is returned as print data, together with the sorting codes stored by
            // BatchCreateShipment.
            var list = QueryBatchWaybillPrintData(JunChuanWayBill);
            List<V_WayBillLabelModel> res = new List<V_WayBillLabelModel>();
            list.ForEach(e =>
            {
                ManifestRequest manifestRequest = GetOrderRequest(e, userSession);
                res.Add(new V_WayBillLabelModel()
                {
                    Marks = e.Marks,
                    BillId = e.Id,
                    TrackNo = e.TrackNo,
                    WaybillNumber = e.Number,
                    Weight = e.Weight,
                    Data = manifestRequest.bd,
                    SecondarySortingCode = e.SecondarySortingCode,
                    PrimarySortingCode = e.PrimarySortingCode,
                    AssignedBranch = e.AssignedBranch,
                });
            });
            return res;
        }

        /// <summary>
        /// 运单打印
        /// </summary>
        /// <param name="JunChuanWayBill"></param>
        /// <returns></returns>
        public static string DHLPrint(JunChuanWayBillModel JunChuanWayBill, UserSession userSession)
        {

            string urlImage = "";
            // A stored DHL image URL is returned when one exists. Only when none exists does
            // ReprintLabel call DHL, upload the label and store its URL.
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                var sql = "select FIMAGEURI from  T_SAL_WayBill_I  where fwaybillId=@Id and FWAYBILLNUMBER='DHL'; ";
                urlImage = oDapper.QueryFirstOrDefault<string>(sql, new { Id = JunChuanWayBill.Id });
                if (string.IsNullOrWhiteSpace(urlImage))
                {
                    //数据库没有重新请求

                    urlImage = ReprintLabel(JunChuanWayBill, userSession);
                }
            }


            return urlImage;
        }


        public static string ReprintLabel(JunChuanWayBillModel junChuanWayBill, UserSession userSession)
        {

            //创建 token
            string token = getToken();
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("获取token失败");
            }
            // The bill is reloaded to get the TrackNo sent as deliveryConfirmationNo and the
            // Number used in the file name. Only bills whose supplier code is DHL are found.
            JunChuanWayBillModel jun = QueryWayBill(new JunChuanWayBillModel() { FormNO = "DHL", Id = junChuanWayBill.Id }, null, null)?.FirstOrDefault();
            if (jun == null)
            {
                throw new Exception(string.Format("未找到运单{0}", junChuanWayBill.Id));
            }

            string result_url = Url + "/rest/v2/Label/Reprint";
            //重打面单请求
            var getThreeCode = new
            {
                labelReprintRequest = new
                {
                    hdr = new
                    {
                        messageType = "LABELREPRINT",
                        messageDateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                        messageVersion = "1.0",
                        accessToken = token
                    },
                    bd = new
                    {
                        pickupAccountId = pickupAccountId,
                        soldToAccountId = soldToAccountId,
                        shipmentItems = new[]
                        {
                            new
                            {
                                deliveryConfirmationNo = jun.TrackNo
                            }
                        }
                    }
                }
            };
            // No null-ignore setting is used here, so a bill without TrackNo is sent with
            // deliveryConfirmationNo set to null.
            string content = JsonConvert.SerializeObject(getThreeCode);
            string type = "application/json";
            logger.Info($"运单{junChuanWayBill.Id} DHL ReprintLabel 请求信息：" + content.Replace(token, "***"));
            string ret_data = CommonFun.HttpPostData_SF(result_url, content, Encoding.UTF8, type, null, "");
            logger.Info($"运单{junChuanWayBill.Id} DHL ReprintLabel 返回信息：" + ret_data);
            JObject jo = JObject.Parse(ret_data);
            string code = (string)jo["labelReprintResponse"]["bd"]["responseStatus"]["code"];
            if (code != "200")
            {
                string failedMessage = jo["labelReprintResponse"]["bd"]["responseStatus"]["messageDetails"]?.ToString() ?? jo["labelReprintResponse"]["bd"]["responseStatus"]["message"]?.ToString();
                throw new Exception("DHL重打面单失败：" + failedMessage);
            }

            var reprintData = jo["labelReprintResponse"]["bd"]["shipmentItems"] as JArray;
            if (reprintData == null || reprintData.Count <= 0)
            {
                throw new Exception("DHL重打面单返回数据为空");
            }
            string urlImage = "";
            // Only the first shipment item is used: it is checked, saved and logged, and then the
            // loop breaks. Any non-200 item code or an empty content throws before anything is
            // stored.
            foreach (JObject item in reprintData)
            {
                string itemCode = (string)item["responseStatus"]["code"];
                if (itemCode != "200")
                {
                    string itemMessage = item["responseStatus"]["messageDetails"]?.ToString() ?? item["responseStatus"]["message"]?.ToString();
                    throw new Exception("DHL重打面单失败：" + itemMessage);
                }
                string imgbase64 = (string)item["content"];
                if (string.IsNullOrEmpty(imgbase64))
                {
                    throw new Exception("DHL重打面单未返回面单内容");
                }

                //单号+时间格式
                imgbase64 = imgbase64.Replace(" ", "");
                string path = HttpContext.Current.Server.MapPath("~/Image/");
                string dynamicNum = $"{jun.Number}_{DateTime.Now.ToString("yyyyMMddHHmmssff")}.png";
                Bitmap bitmap = CommonFunctionDALHelper.ImageBase64ConvertBitMap(imgbase64);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                bitmap.Save($"{path}{dynamicNum}");
                OSSHelper.PutObject(dynamicNum, $"{path}{dynamicNum}");
                // 删除本地图片
                fileoperate.DeleteFile($"{path}{dynamicNum}");
                // The stored URL is the OSSHelper base URL followed by the file name, trimmed of
                // surrounding spaces.
                urlImage = (OSSHelper.GetUrl() + dynamicNum).Trim();
                //通过打包单号ID，判断图片表是否有数据。有就更新，没有就插入
                using (SqlConnection oDapper2 = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This upsert keeps a single DHL image row per waybill, updating its URI and
                    // modify date when the row exists and inserting it otherwise.
                    var addOrUpdateSql = @"if exists(select 1 from T_sal_waybill_I where FWAYBILLID=@Id and FWAYBILLNUMBER='DHL') 
                    update T_sal_waybill_I set FIMAGEURI=@ImageUri,FMODIFYDATE=getdate() where FWAYBILLID=@Id and FWAYBILLNUMBER='DHL'
                    else 
                    insert T_sal_waybill_I (FWAYBILLID,FWAYBILLNUMBER,FIMAGEURI,FCREATERID,FCREATEDATE,FMODIFYDATE) 
                    values(@Id,'DHL',@ImageUri,'0',getdate(),getdate())";
                    oDapper2.Execute(addOrUpdateSql, new { Id = jun.Id, ImageUri = urlImage });
                }
                //操作日志处理↓↓↓
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = junChuanWayBill.ModifierId,
                    BillId = jun.Id,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = OperationLogType.Push,
                    Contents = $"DHL重打面单,打包单号为{jun.Number}",
                    JsonData = ret_data
                });
                //操作日志处理↑↑↑
                break;
            }

            return urlImage;
        }

        /// <summary>
        /// 追踪物流信息
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryTrack(WayBillModel wayBill)
        {
            // Unlike the push methods, a missing token yields an empty list instead of an
            // exception.
            List<V_SupportTrackModel> list = new List<V_SupportTrackModel>();
            //创建T_Requestorder token
            string token = getToken();
            if (string.IsNullOrEmpty(token))
                return list;
            string result_url = Url + "/rest/v3/Tracking";
            string accessToken = token;
            string messageDateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            string messageVersion = "1.0";
            Dictionary<string, object> body = new Dictionary<string, object>();
            var getThreeCode = new
            {
                hdr = new
                {
                    messageType = "TRACKITEM",
                    accessToken = accessToken,
                    messageDateTime = messageDateTime,
                    messageVersion = messageVersion,
                    locale = "en"
                },
                bd = new
                {
                    trackingNumber = new[] { wayBill.TrackNO }
                }
            };
            body.Add("trackItemRequest", getThreeCode);
            string content = JsonConvert.SerializeObject(body);
            string type = "application/json";
            string ret_data = CommonFun.HttpPostData(result_url, content, Encoding.UTF8, type, null, "");
            JObject jo = JObject.Parse(ret_data);
            string code = (string)jo["trackItemResponse"]["bd"]["responseStatus"]["code"];
            // A non-200 response code, or a response without shipmentItems or events, returns an
            // empty list.
            if (code == "200")
            {
                var data = (JArray)jo["trackItemResponse"]["bd"]["shipmentItems"];
                if (data != null && data.Count > 0)
                {
                    foreach (JObject item in data)
                    {
                        // DHL 成功响应结果字段: events
                        var events = (JArray)item["events"];
                        if (events != null && events.Count > 0)
                        {
                            foreach (JObject ev in events)
                            {
                                string status = (string)ev["status"];
                                string description = (string)ev["description"];
                                string secondaryStatus = (string)ev["secondaryStatus"];
                                string secondaryEvent = (string)ev["secondaryEvent"];
                                string dateTime = (string)ev["dateTime"];
                                string timezone = (string)ev["timezone"];
                                string city = (string)ev["address"]["city"];
                                string postCode = (string)ev["address"]["postCode"];
                                string state = (string)ev["address"]["state"];
                                string country = (string)ev["address"]["country"];

                                // description and secondaryEvent are joined with ';' and trailing
                                // semicolons are trimmed. For example, "Delivered" with a null
                                // secondaryEvent gives "Delivered", and "A" with "B" gives "A;B".
                                string trackName = (description + ";" + secondaryEvent).TrimEnd(';');
                                // The same text fills both TrackName and TrackEnName. CreateDate
                                // keeps DHL's dateTime string unchanged.
                                list.Add(new V_SupportTrackModel
                                {
                                    TrackName = trackName,
                                    TrackEnName = trackName,
                                    CreateDate = dateTime,
                                    TrackNo = wayBill.TrackNO,
                                });
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取token
        /// </summary>
        /// <returns></returns>
        private static string getToken()
        {
            // Returns "" when the response has no accessTokenResponse or no token inside it, and
            // callers treat that as failure. A reply that is not JSON makes JObject.Parse throw
            // instead.
            string token = "";
            //获取token
            string result_url = Url + "/rest/v1/OAuth/AccessToken";
            // The credentials are added as query-string parameters exactly as configured, without
            // URL encoding.
            result_url = string.Format(result_url + "?clientId={0}&password={1}&returnFormat=json", DHLKey, DHLToken);
            string ret_data = CommonFun.HttpGetUrl(result_url, Encoding.UTF8);
            JObject jo = JObject.Parse(ret_data);
            if (jo["accessTokenResponse"] != null)
            {
                JObject joToken = (JObject)jo["accessTokenResponse"];
                if (joToken["token"] != null)
                {
                    token = (string)joToken["token"];
                }
            }
            return token;
        }

        /// <summary>
        /// 获取Order 创建参数(Manifest v2 / /rest/v2/Label)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private static ManifestRequest GetOrderRequest(V_WayBillModel model, UserSession userSession)
        {
            // userSession must be non-null, and its LoginCompany must be non-blank before either
            // builder is chosen. The initial new ManifestRequest is always replaced by the
            // builder's result.
            ManifestRequest requstModel = new ManifestRequest();
            if (string.IsNullOrWhiteSpace(userSession.LoginCompany))
            {
                throw new Exception("获取发件地址失败,请联系管理员");
            }
            switch (userSession.LoginCompany)
            {
                // "obredex" uses the second sender profile, with MYR and weight converted from
                // kilograms. Every other company uses the default profile.
                case "obredex":
                    requstModel = GetManifestRequest_CB(model);
                    break;
                default:
                    requstModel = GetManifestRequest(model);
                    break;
            }
            return requstModel;
        }

        /// <summary>
        /// DHL Manifest 请求体（产品编码 PDO；Pickup/ SoldTo 为拣货账户与付费账户）
        /// </summary>
        private static ManifestRequest GetManifestRequest(V_WayBillModel model)
        {
            // A fixed instant is formatted instead of the current time, so every request built
            // here carries the same messageDateTime with a "+08:00" offset.
            DateTimeOffset instant = new DateTimeOffset(2016, 1, 12, 11, 20, 27, TimeSpan.FromHours(8.0));
            string messageDateTime = instant.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
            // VolumeCollection must be set here, as CheckWaybill and QueryBatchWaybillPrintData
            // do. Unlike GetManifestRequest_CB, a null collection throws.
            var billVolume = model.VolumeCollection;
            // Heights are summed across all parcels as if stacked, while length and width take the
            // largest parcel. For example, two boxes 30 cm high send a height of 60. An empty
            // collection gives 0.
            decimal hei = billVolume.Sum(s => s.Height).ToDecimal();
            decimal len = billVolume.Select(s => s.Length).DefaultIfEmpty().Max().ToDecimal();
            decimal wid = billVolume.Select(s => s.Width).DefaultIfEmpty().Max().ToDecimal();
            // Weight is sent as the gram total without scaling. Anything that converts to less
            // than 1 is raised to 1.
            int wei = model.Weight.ToDecimal(0).ToInt();
            if (wei < 1)
            {
                wei = 1;
            }
            ManifestRequest manifestRequest = new ManifestRequest
            {
                hdr = new Header
                {
                    messageType = "SHIPMENT",
                    messageDateTime = messageDateTime,
                    accessToken = string.Empty,
                    messageVersion = "1.0"
                },
                bd = new Body
                {
                    pickupAccountId = pickupAccountId,
                    soldToAccountId = soldToAccountId,
                    pickupAddress = new Address_DHL
                    {
                        name = "Sample Freight",
                        address1 = "Sample Freight 99 Example Road 10150",
                        address2 = "Sample Freight 99 Example Road 10150",
                        city = "Samae Dam, Bang Khun Thian",
                        state = "Bangkok",
                        country = model.PortNumber,
                        postCode = "10150",
                        phone = "000-000-0000"
                    },
                    shipmentItems = new List<ShipmentItem>
                    {
                        new ShipmentItem
                        {
                            // PortNumber fills the country of both the pickup and the consignee
                            // address, and Address is repeated in address1 and address2.
                            consigneeAddress = new Address_DHL
                            {
                                name = model.Consignees,
                                address1 = model.Address,
                                address2 = model.Address,
                                city = model.City,
                                state = model.State,
                                country = model.PortNumber,
                                postCode = model.Postcode,
                                phone = model.Tel
                            },
                            shipmentID = model.Number,
                            packageDesc = string.IsNullOrEmpty(model.Remarks) ? "物品描述" : model.Remarks,
                            totalWeight = wei,
                            totalWeightUOM = "g",
                            dimensionUOM = "CM",
                            height = hei,
                            length = len,
                            width = wid,
                            productCode = "PDO",
                            totalValue = model.TotalAmount.ToDecimal(),
                            currency = "THB",
                            remarks = string.IsNullOrEmpty(model.Remarks) ? "物品描述" : model.Remarks
                        }
                    },
                    label = new
                    {
                        pageSize = "300x500",
                        format = "PNG",
                        layout = "1x1"
                    }
                }
            };
            // The label block asks for one PNG label per page at the 300x500 page size. totalValue
            // comes from TotalAmount, with currency THB.
            return manifestRequest;
        }

        /// <summary>
        /// Builds the alternative manifest body selected by GetOrderRequest. It uses the same fixed
        /// messageDateTime, a different pickup address, PortRemark as the consignee country and
        /// MYR, and requests routing information.
        /// </summary>
        private static ManifestRequest GetManifestRequest_CB(V_WayBillModel model)
        {
            DateTimeOffset instant = new DateTimeOffset(2016, 1, 12, 11, 20, 27, TimeSpan.FromHours(8.0));
            string messageDateTime = instant.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
            // Heights are summed and length and width take the largest parcel, as above. A null
            // VolumeCollection gives 0 for each dimension here instead of throwing.
            decimal hei = model.VolumeCollection?.Sum(s => s.Height).ToDecimal() ?? Decimal.Zero;
            decimal len = model.VolumeCollection?.Select(s => s.Length).DefaultIfEmpty().Max().ToDecimal() ?? Decimal.Zero;
            decimal wid = model.VolumeCollection?.Select(s => s.Width).DefaultIfEmpty().Max().ToDecimal() ?? Decimal.Zero;
            // Weight is multiplied by 1000 before conversion, so 2.35 becomes 2350. A null weight
            // becomes 0 and, like any result below 1, is sent as 1.
            int wei = (model.Weight.GetValueOrDefault() * 1000).ToDecimal(0).ToInt();
            if (wei < 1)
            {
                wei = 1;
            }
            ManifestRequest manifestRequest = new ManifestRequest
            {
                hdr = new Header
                {
                    messageType = "SHIPMENT",
                    messageDateTime = messageDateTime,
                    accessToken = string.Empty,
                    messageVersion = "1.0"
                },
                bd = new Body
                {
                    pickupAccountId = pickupAccountId,
                    soldToAccountId = soldToAccountId,
                    pickupAddress = new Address_DHL
                    {
                        name = "Example Hub",
                        address1 = "1 Example Street 47100",
                        city = "selangor",
                        state = "selangor",
                        country = "MY",
                        postCode = "47100",
                        phone = "0000000000"
                    },
                    shipmentItems = new List<ShipmentItem>
                    {
                        new ShipmentItem
                        {
                            // City and State fall back to "test" when null. CheckWaybill already
                            // rejects blank values when isCheck is true, so the fallback only
                            // matters for unchecked or batch-printed bills.
                            consigneeAddress = new Address_DHL
                            {
                                name = model.Consignees,
                                address1 = model.Address,
                                address2 = model.Address,
                                city = model.City??"test",
                                state = model.State??"test",
                                country = model.PortRemark,
                                postCode = model.Postcode,
                                phone = model.Tel
                            },
                            shipmentID = model.Number,
                            packageDesc = "remark",
                            totalWeight = wei,
                            totalWeightUOM = "g",
                            dimensionUOM = "CM",
                            height = hei,
                            length = len,
                            width = wid,
                            productCode = "PDO",
                            currency = "MYR",
                            remarks = "remark",
                            isRoutingInfoRequired = "Y"
                        }
                    }
                }
            };
            // Unlike GetManifestRequest, no totalValue or label block is set, and packageDesc and
            // remarks are always "remark". isRoutingInfoRequired is "Y".
            return manifestRequest;
        }
    }
}
