/*
 * Queries waybills whose channel supplier is coded 'FB', pushes them to a remote carrier API and
 * fetches their label files, using the base URL, account and password from app settings.
 * QueryWayBillInfo builds a SQL filter from the model and reads one page of results. FBPush sends
 * one waybill per signed request. On success it stores the returned tracking number and inserts a
 * 'PDF' row in T_SAL_WAYBILL_I, which QueryWayBillInfo reads back as FIMAGEURI. Print gets a fresh
 * token from GetToken, requests the label by tracking number and raises the print count that the
 * HavePrint filter tests. Failures surface as thrown Exceptions carrying the service's or a fixed
 * message.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.DAL.ToolDAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 飞贝运单对接处理
    /// </summary>
    public class FBDALHelper
    {
        /// <summary>
        /// Read once when the type is first used, and a missing key falls back to the default.
        /// Service paths such as LoginService.php are appended directly, so the value needs its
        /// trailing slash.
        /// </summary>
        public static string FBPostUrl = ConfigurationManager.AppSettings["FBPostUrl"] == null ? "http://203.0.113.10:8611/" : ConfigurationManager.AppSettings["FBPostUrl"];
        /// <summary>
        /// Sent as the login username in GetToken, as custNo in FBPush and as UserNo in Print.
        /// </summary>
        public static string FBAPIZH= ConfigurationManager.AppSettings["FBAPIZH"] == null ? "YOUR_FB_ACCOUNT" : ConfigurationManager.AppSettings["FBAPIZH"];//飞贝账户
        /// <summary>
        /// Sent as the login password, and also appended to the JSON before hashing to form the
        /// push signature.
        /// </summary>
        public static string FBAPIMM = ConfigurationManager.AppSettings["FBAPIMM"] == null ? "YOUR_FB_PASSWORD" : ConfigurationManager.AppSettings["FBAPIMM"];//飞贝密码

       
        /// <summary>
        /// 查询运单
        /// </summary>

        public static DataTable QueryWayBillInfo(FBModel FBModel, out int count)
        {
            // The WHERE clause starts always true and each filter appends an ' and ...' term, so
            // every filter is optional. Text values have single quotes doubled before they are
            // embedded.
            string _where = " 1=1 ";
            string username = "";
            // A positive SalerId filters by that saler (waybills with no saler stay visible) and is
            // cleared on the model, so the caller's FBModel is changed by this method.
            if (FBModel != null && FBModel.SalerId > 0)
            {
                username = FBModel.SalerId.ToString();
                _where += " and (a.SalerId=" + username + " or isnull(a.SalerId,0)=0)";
                FBModel.SalerId = null;
            }
            if (FBModel.Id != null)
            {
                _where += " and a.Id=" + FBModel.Id;
            }

            // BegEndDate holds two values joined by ' - '. The first keeps rows created on or
            // after that day and the second keeps rows created on or before it. A value without
            // the separator has no second element, and indexing it throws.
            if (!string.IsNullOrWhiteSpace(FBModel.BegEndDate))
            {
                string[] arrDate = FBModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                _where += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", arrDate[0].Replace("'", "''"), arrDate[1].Replace("'", "''"));
            }
            if (!string.IsNullOrWhiteSpace(FBModel.Keywords))
            {
                // The keyword is matched as a substring of the number, marks, tracking number or
                // customer name.
                _where += string.Format(" and (a.Number like '%{0}%' or a.Marks like '%{0}%'  or a.TrackNo like '%{0}%' or a.CustomerName like '%{0}%') ", FBModel.Keywords.Replace("'", "''"));
            }
            // '-1' turns the print filter off and '1' keeps printed waybills. Any other value,
            // null included, keeps only waybills never printed.
            if (FBModel.HavePrint != "-1")
            {
                if (FBModel.HavePrint == "1")
                {
                    _where += string.Format(" and  PrintCount>0");
                }
                else
                {
                    _where += string.Format(" and  PrintCount=0");
                }
            }

            // FormNO is required. A '_WAIT_PUSH' suffix keeps waybills still lacking a tracking
            // number and '_DONE_PUSH' keeps those that have one. The suffix is then cut off the
            // model's FormNO, so 'X_WAIT_PUSH' becomes 'X'.
            if (!string.IsNullOrWhiteSpace(FBModel.FormNO))
            {
                if (FBModel.FormNO.EndsWith("_WAIT_PUSH"))
                {
                    _where += " and isnull(a.TrackNo,'') = '' ";
                    int index = FBModel.FormNO.IndexOf("_WAIT_PUSH");
                    FBModel.FormNO = FBModel.FormNO.Substring(0, index);
                }
                else if (FBModel.FormNO.EndsWith("_DONE_PUSH"))
                {
                    _where += " and isnull(a.TrackNo,'') <> '' ";
                    int index = FBModel.FormNO.IndexOf("_DONE_PUSH");
                    FBModel.FormNO = FBModel.FormNO.Substring(0, index);
                }
            }
            else
            {
                throw new Exception("数据异常，必须传入物流商代码！");
            }
            // A limit of 0 asks for everything, as one page of up to 1,000,000 rows.
            if (FBModel.limit == 0)
            {
                FBModel.limit = 1000000;
                FBModel.page = 1;
            }



            string fields = @"a.orderid, a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,ActualDeclaredValue
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,b.ChannelName ChannelSupplierName  
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,PrintCount,PortName,d.FIMAGEURI";
            // d is the waybill's image row, and the left join keeps waybills that have none.
            string tablename = @" V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id  left join T_SAL_WAYBILL_I d on a.id=d.FWAYBILLID";

            // Only waybills of the supplier coded 'FB' are listed, with either no image row or the
            // 'PDF' row that FBPush inserts.
            _where += @"   and b.supplierCode='FB' and (d.FID is null or d.FWAYBILLNUMBER='PDF')";

            // GetPageList does the paging and returns the total row count through count, with the
            // newest id first.
            return CurrencyDALHelper.GetPageList(fields, tablename, _where, out count, FBModel.page, FBModel.limit, "  a.id desc");
        }






        /// <summary>
        /// 获取token
        /// </summary>
        /// <returns></returns>
        public static string GetToken()
        {
            // Logs in with the configured account and returns the 'token' member of the JSON
            // reply. A reply without that member throws when it is dereferenced.
            var p = new { username = FBDALHelper.FBAPIZH, password = FBDALHelper.FBAPIMM };
            string jsonString = JsonConvert.SerializeObject(p);
            var result = WayBillDALHelper.HttpPostData(FBDALHelper.FBPostUrl + "LoginService.php", jsonString, Encoding.UTF8, "application/json");
            JObject jo = result.ToJObject();
            return jo["token"].ToString();
        }

        public static ILog  logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 推送
        /// </summary>
        /// <param name="FBModel"></param>
        /// <returns></returns>
        public static bool FBPush(FBModel FBModel)
        {
            var push = new FBPush();
            bool result = false;
            // The ids are validated first, so only parsed numbers reach the IN lists built below.
            string idList = ToIdList(FBModel.ids);
            // The request below carries one waybill with its declared goods, so several ids are
            // pushed one at a time.
            if (idList.Contains(","))
            {
                // Duplicate ids are pushed once, and the return value is that of the last id. An
                // exception stops the loop, with the earlier ids already pushed.
                foreach (string id in idList.Split(',').Distinct())
                {
                    result = FBPush(new FBModel { ids = id });
                }
                return result;
            }
            // Three statements run in one batch and give three result tables: the waybill with its
            // channel, its package dimensions, and its declared goods with their currency code.
            string sql = @" select b.FACCOUNT,a.id,a.Number, a.GoodsNatureId,a.GoodsNatureName,a.PortNumber,a.PortName ,a.WEIGHT ,a.QTY ,GoodsName,ActualDeclaredValue ";
            sql += @",'' hs_code,Address,Consignees,Tel,Postcode,City,Area,State,b.FACCOUNT,a.CHANNELSUPPLIERID,b.FCHANNELNAME";

            sql += @"  from V_SAL_WayBill a 
 left join T_BD_CHANNEL_SUPPLIER b on a.CHANNELSUPPLIERID=b.fid  
 left join V_BD_SupportInfo c  on  c.SupportInfoTypeId=3 and c.id=a.PortId   where a.id in("+ idList+") ";
            sql += @" select  FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT ,FWEIGHT,FQTY  from T_SAL_WayBill_V where FWAYBILLID in(" + idList + ");";
            sql += @"select a.*,b.FNUMBER CurrencyNumber from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID where FWAYBILLID in(" + idList + ");";
            var ds = SqlHelper.Query(sql);
            // idList holds one id here, so the first row is that waybill and the goods are its own.
            if (ds.Tables[0].Rows.Count == 0)
            {
                throw new Exception("推送失败：找不到需要推送的运单");
            }
            DataRow wb = ds.Tables[0].Rows[0];
            DataTable wayBillVT = ds.Tables[1];//取得运单体积
            DataTable DeclareInfoDT= ds.Tables[2];//获取申报信息
            List<FBWayBillData> fbl = new List<FBWayBillData>();
            var waybill = new FBWayBillData();
            // The waybill number serves as both orderId and billCode, and the channel's FACCOUNT
            // becomes channelCode.
            waybill.orderId = wb["Number"].ToString();
            waybill.billCode = wb["Number"].ToString();
            waybill.channelName = wb["FCHANNELNAME"].ToString();
            waybill.channelCode = wb["FACCOUNT"].ToString();
            waybill.pieceNumber = wb["QTY"].ToInt();
            waybill.billWeight = wb["Weight"].ToDecimal();
            waybill.acceptMan = wb["Consignees"].ToString();
            waybill.acceptManPhone = wb["Tel"].ToString();
            waybill.acceptZipCode = wb["Postcode"].ToString();
            waybill.acceptManAddress = wb["Address"].ToString();
            waybill.acceptCounty = wb["PortName"].ToString();
            waybill.acceptCountyCode = wb["PortNumber"].ToString();
            waybill.cargoType = "包裹";

          
            List<GoodsItem> glist = new List<GoodsItem>();
            // One GoodsItem is built per declaration row, so an empty declaration table sends an
            // empty goods list.
            for (int i=0;i< DeclareInfoDT.Rows.Count;i++)
            {
                GoodsItem g = new GoodsItem();
                DataRow r= DeclareInfoDT.Rows[i];
                g.goodNameCn = r["FDECLARENAME"].ToString();
                g.goodNameEn = r["FDECLAREENNAME"].ToString();
                g.priceCurrency = r["CurrencyNumber"].ToString();
                g.netPrice = r["FPRICE"].ToDouble();
                g.htsNumber = r["FQTY"].ToInt();
                g.price = r["FAMOUNT"].ToDouble();
                glist.Add(g);
            }
            waybill.goods = glist;
            fbl.Add(waybill);
            // A one-element list is serialized, and this exact string is both signed and sent, so
            // it must not be rebuilt between the two.
            string jsondata = Newtonsoft.Json.JsonConvert.SerializeObject(fbl);
            // The signature is the MD5 of the JSON followed by FBAPIMM, lowercased.
            var sign = Md5.md5(jsondata + FBAPIMM, 32).ToLower();
            // The JSON travels in the query string, escaped so that '+', '&' or '#' in it arrive
            // as signed, and the POST body is empty.
            string url = FBPostUrl + "FeiBeiOrderInterface/recieve.do?custNo=" + FBAPIZH + "&method=order&sign=" + sign + "&version=1.0&data=" + Uri.EscapeDataString(jsondata);
            var res= WayBillDALHelper.HttpPostData(url, "", Encoding.UTF8, "application/json");
            JObject jo = res.ToJObject();

            // '100' is the success code, and any other code throws with the service's reason.
            if (jo["resultCode"].ToString() == "100")
            {
                // retData arrives as JSON text holding an array, and only its first entry is read,
                // matching the single waybill sent.
                JArray code = JArray.Parse(jo["retData"].ToString());
                JObject retdata = (JObject)code[0];

                // The tracking number is set only where fTrackNo is empty or NULL; an existing
                // number is left unchanged. The statement also marks the waybill complete and
                // dated.
                sql = "update T_SAL_WAYBILL set fTrackNo = '" + retdata["orderNo"]?.ToString().Replace("'", "''") +"' ,FISCOMPLETE=1,FMODIFYDATE=GETDATE(),FDELIVERYDATE=GETDATE() where fnumber='"+  wb["Number"].ToString().Replace("'", "''")  +"' and isnull(fTrackNo,'') =''";
                // Batched with the update so both run in one ExecuteSQL call. The insert runs
                // whether or not the update changed a row.
                sql += "INSERT INTO [dbo].[T_SAL_WAYBILL_I]([FWAYBILLID],[FIMAGEURI],[FWAYBILLNUMBER])    VALUES(" + ToIdList(wb["id"].ToString()) + ",'" + retdata["pdfUrl"]?.ToString().Replace("'", "''") + "','PDF')";
                SqlHelper.ExecuteSQL(sql);
                result = true;
            }

            else
            {
                throw new Exception("推送失败：" + jo["reason"].ToString());
            }
            return result;
        }

        /// <summary>
        /// Turns a comma list into canonical numbers: empty entries are dropped, spaces trimmed and
        /// any non-number throws, so ' 12, 007,' gives '12,7'. Null or blank input gives an empty
        /// string.
        /// </summary>
        private static string ToIdList(string ids)
        {
            var list = new List<string>();
            foreach (var part in (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                long id;
                if (!long.TryParse(part.Trim(), out id))
                {
                    throw new Exception("数据异常，运单ID无效！");
                }
                list.Add(id.ToString());
            }
            return string.Join(",", list);
        }

        //获取面单
        public static string Print(FBModel FBModel)
        {
            var push = new FBPush();
            bool result = false;
            // A new token is fetched on every call.
            push.Token = FBDALHelper.GetToken();
            push.UserNo = FBAPIZH;
            push.Logo = false;
            List<FBWayBillData> fwb = new List<FBWayBillData>();
            // The label is asked for by the waybill's tracking number.
            FBWayBillData wbd = new FBWayBillData();
            wbd.WayBillNo = FBModel.FTRACKNO;

            fwb.Add((wbd));
            push.WayBillData = fwb;
            string jsonString = JsonConvert.SerializeObject(push);
            Dictionary<string, string> DDic = new Dictionary<string, string>();


            // Posted as 'application/text'. The reply's 'result' is an array whose first entry
            // carries code, url and msg.
            var result1 = WayBillDALHelper.HttpPostData(FBDALHelper.FBPostUrl + "getWaybillPdfService.php", jsonString, Encoding.UTF8, "application/text");
            JObject jo = result1.ToJObject();
            JArray code = JArray.Parse(jo["result"].ToString());
            JObject retdata = (JObject)code[0];
            // Code 1 is success. Every waybill with this tracking number has its print count
            // raised by one, with NULL becoming 1, which feeds the HavePrint filter of
            // QueryWayBillInfo, and the label URL is returned.
            if (retdata["code"].ToInt()==1)
            {
                SqlHelper.ExecuteSQL("update T_SAL_WAYBILL set fprintcount=case when fprintcount is null then 1 else fprintcount+1 end where FTRACKNO='" + FBModel.FTRACKNO?.Replace("'", "''") + "'");
                return retdata["url"].ToString();
            }
            else
            {
                // Any other code throws with the service's message.
                throw new Exception(retdata["msg"].ToString());
            }
        }
    }
}
