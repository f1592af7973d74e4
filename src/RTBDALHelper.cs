/*
 * Loads waybills from SQL Server with Dapper, pushes a single waybill as an order to a remote HTTP
 * service, and fetches a shipping label link for it. BatchCreateOrder calls CheckWaybill, which
 * calls QueryWayBill to reload the waybill by Id and then attaches its volume and express rows.
 * The order is posted as form data, and the returned tracking number is written to
 * T_SAL_WayBill.FTrackNo. RTBPrint later reads that column, so a push must succeed before a label
 * can be requested. All calls share the static endpoint and credentials read from configuration.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;


namespace MIROVIA.Services.LY.DAL
{
    public class RTBDALHelper
    {
        /// <summary>
        /// Used only by BatchCreateOrder, to record the raw response text before it is parsed.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// Read once when the class is initialised. Both createorder and getnewlabel go to this one
        /// URL and are told apart by the serviceMethod form field.
        /// </summary>
        public static string Url = ConfigHelper.GetConfigValue("RTB_TrackUrl");
        public static string Key = ConfigHelper.GetConfigValue("RTB_appKey");
        public static string Token = ConfigHelper.GetConfigValue("RTB_appToken");
        /// <summary>
        /// 查询运单信息
        /// </summary>
        /// <param name="JunChuanWayBill">查询条件</param>
        /// <returns></returns>
        public static List<JunChuanWayBillModel> QueryWayBill(JunChuanWayBillModel JunChuanWayBill)
        {
            List<JunChuanWayBillModel> resultVal = new List<JunChuanWayBillModel>();

            try
            {
                // Status and CustomerName are read before the model is passed on. SalerId and
                // Company are copied out and then set to null on the caller's object, so the
                // explicit clauses below handle them.
                string Status = JunChuanWayBill.Status;
                string SalerId = "";
                // Only a positive SalerId starts a saler filter. Zero or a negative value leaves
                // SalerId empty, and no saler condition is added.
                if (JunChuanWayBill != null && JunChuanWayBill.SalerId != null && JunChuanWayBill.SalerId > 0)
                {
                    SalerId = JunChuanWayBill.SalerId.ToString();
                    JunChuanWayBill.SalerId = null;
                }

                string CustomerName = JunChuanWayBill.CustomerName;
                string CompanyIds = "";
                if (JunChuanWayBill != null && !string.IsNullOrWhiteSpace(JunChuanWayBill.Company))
                {
                    CompanyIds = JunChuanWayBill.Company;
                    JunChuanWayBill.Company = null;
                }

                var SearchFormate = CommonFunctionHelper.GetSearchFormate<JunChuanWayBillModel>(JunChuanWayBill);
                var queryParameters = new DynamicParameters(JunChuanWayBill);

                // " 1=1 " lets every later condition be appended with a leading " and ".
                string dwbno = " 1=1 ";
                // When PKField is set, only the Id clause is used, and its @Id value comes from
                // the model's Id property through DynamicParameters. Otherwise the QueryField text
                // is appended after the "a." alias.
                if (!string.IsNullOrWhiteSpace(SearchFormate.PKField))
                {
                    dwbno += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(SearchFormate.QueryField))
                    dwbno += " and a." + SearchFormate.QueryField;

                // BegEndDate must look like "A - B", with spaces around the dash. A value without
                // that separator splits into a single element, so reading index 1 throws.
                if (!string.IsNullOrWhiteSpace(JunChuanWayBill.BegEndDate))
                {
                    var beginEndDate = JunChuanWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF in days makes the range inclusive at both ends and ignores the time
                    // part of CreateDate.
                    dwbno += " and DATEDIFF(dd,a.CreateDate,@QueryBeginDate)<=0 and DATEDIFF(dd,a.CreateDate,@QueryEndDate)>=0 ";
                    queryParameters.Add("QueryBeginDate", beginEndDate[0]);
                    queryParameters.Add("QueryEndDate", beginEndDate[1]);

                }


                // Keywords is a comma list matched against either Number or Marks. One trailing
                // comma is removed, so "A1,B2," becomes ["A1","B2"], which Dapper expands into the
                // IN list. Pieces are not trimmed, so "A1, B2" keeps the leading space.
                if (!string.IsNullOrWhiteSpace(JunChuanWayBill.Keywords))
                {
                    var numbers = JunChuanWayBill.Keywords;
                    if (numbers.EndsWith(","))
                    {
                        numbers = numbers.Substring(0, numbers.Length - 1);
                    }
                    dwbno += " and (a.Number in @QueryNumbers or a.Marks in @QueryNumbers)";
                    queryParameters.Add("QueryNumbers", numbers.Split(','));
                }
                if (!string.IsNullOrWhiteSpace(CustomerName))
                {
                    // The wildcards are concatenated in SQL around the parameter, so the name is
                    // matched as a substring.
                    dwbno += " and a.CustomerName like '%' + @QueryCustomerName + '%' ";
                    queryParameters.Add("QueryCustomerName", CustomerName);
                }
                if (!string.IsNullOrWhiteSpace(Status))
                {
                    dwbno += " and a.Status in @QueryStatus ";
                    queryParameters.Add("QueryStatus", Status.Split(','));
                }

                if (!string.IsNullOrWhiteSpace(SalerId))
                {
                    // Waybills with no saler (null or 0) also pass the saler filter.
                    dwbno += " and (a.SalerId =@QuerySalerId or isnull(a.SalerId,0)=0)";
                    queryParameters.Add("QuerySalerId", SalerId);
                }
                if (!string.IsNullOrWhiteSpace(CompanyIds))
                {
                    dwbno += " and a.CompanyId in @QueryCompanyIds "; // 取登陆账户所在公司及下属公司
                    queryParameters.Add("QueryCompanyIds", CompanyIds.Split(','));

                }
                // The supplier code is mandatory. Without FormNO the method throws before any
                // connection is opened.
                if (!string.IsNullOrWhiteSpace(JunChuanWayBill.FormNO))
                {
                    dwbno += " and b.SupplierCode =@QuerySupplierCode ";
                    queryParameters.Add("QuerySupplierCode", JunChuanWayBill.FormNO);
                }
                else
                {
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Subquery f picks the smallest volume-row FId per waybill, and e joins that
                    // row. Length, Width and Height therefore come from the first dimension line
                    // only. Rows are returned newest Id first.
                    string strSql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName,a.ActualDeclaredValue
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                ,b.ChannelName as ChannelSupplierName
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0}    order by a.Id desc;", dwbno);

                    resultVal = conn.Query<JunChuanWayBillModel>(strSql, queryParameters).ToList();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultVal;
        }



        /// <summary>
        /// Throws if the Id is missing or not positive, if no waybill matches under supplier code
        /// "RBT", or if the waybill has no volume rows. Otherwise it returns the waybill with both
        /// collections filled.
        /// </summary>
        public static JunChuanWayBillModel CheckWaybill(WayBillModel wayBillModel)
        {

            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            var model = QueryWayBill(new JunChuanWayBillModel { FormNO = "RBT", Id = wayBillModel.Id }).FirstOrDefault();
            if (model == null)
            {
                throw new Exception(string.Format("未找到运单{0},请确认运单是否需要对接RTB", wayBillModel.Id));
            }
            // A null OrderType becomes "" so that ToLower cannot throw. Only the argument object
            // is changed.
            if (wayBillModel.OrderType == null)
            {
                wayBillModel.OrderType = "";
            }
            wayBillModel.OrderType = wayBillModel.OrderType.ToLower();

            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Seq numbers volume rows from 1 by their offset from the waybill's smallest FID.
                // For example, FIDs 40, 41 and 42 give 1, 2 and 3; gaps in FID leave gaps in Seq.
                string strSql = string.Format(@"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FUNITWEIGHT UnitWeight
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a 
						                                        left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=a.FWAYBILLID
						                                        where a.FWAYBILLID=@Id");
                model.VolumeCollection = conn.Query<WayBillVolumeModel>(strSql, new { Id = model.Id }).ToList();
                if (model.VolumeCollection == null || !(model.VolumeCollection.Count > 0))
                {
                    throw new Exception(string.Format("，运单号{0}没有体积信息不可推送", wayBillModel.Id));
                }
                // Express goods are reached through waybill, entry and delivery express rows,
                // newest express first. An empty result is accepted here, unlike the volume rows.
                strSql = @"select t3.FGOODSNAME GoodsName,t3.FPCS as PCS from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                                        where t1.FID=@Id order by t3.FID desc;";
                model.ExpressCollection = conn.Query<WayBillExpressModel>(strSql, new { Id = model.Id }).ToList();

            }



            return model;
        }

        /// <summary>
        /// Only the Id of the incoming model is read. Every order field comes from the copy that
        /// CheckWaybill reloads, so any validation failure there surfaces as an exception.
        /// </summary>
        public static bool BatchCreateOrder(JunChuanWayBillModel JunChuanWayBill, UserSession userSession)
        {
            bool isSuccess = false;
            string url = Url;
            JunChuanWayBill = CheckWaybill(new WayBillModel() { Id = JunChuanWayBill.Id });
            // The service expects four form fields: appToken, appKey, serviceMethod, and
            // paramsJson holding the order as JSON.
            var parameters = new Dictionary<string, string>();
            parameters.Add("appToken", Token);
            parameters.Add("appKey", Key);
            parameters.Add("serviceMethod", "createorder");
            // The waybill Number is sent as shipping_method_no and the channel supplier name as
            // shipping_method_name. The receiver's country code is taken from PortNumber. The
            // sender block is fixed, and there is one detail line.
            var orderRequest = new
            {
                shipping_method_no = JunChuanWayBill.Number,
                shipping_method_name = JunChuanWayBill.ChannelSupplierName,
                weight = JunChuanWayBill.Weight,
                pieces = JunChuanWayBill.QTY,
                sender_address = new
                {
                    sender = "陈先生",
                    country_code = "CN",
                    address = "示例市示例区示例路1号",
                    mobile = "13800000000"
                },
                receiver_address = new
                {
                    receiver = JunChuanWayBill.Consignees,
                    country_code = JunChuanWayBill.PortNumber,
                    address = JunChuanWayBill.Address,
                    post_code = JunChuanWayBill.Postcode,
                    mobile = JunChuanWayBill.Tel
                },
                details = new[]
                    {
                        new
                        {
                            // The goods name is sent as both the Chinese and English declared
                            // name. A declared value that is not positive is replaced by 0.01, so
                            // a unit price of 0 is sent as 0.01 and 3.5 is sent as 3.5.
                            cn_name_declared = JunChuanWayBill.GoodsName,
                            en_name_declared =JunChuanWayBill.GoodsName ,
                            pieces = JunChuanWayBill.QTY,
                            declared_value = Transformation.ToDouble(JunChuanWayBill.UnitPrice,2) <= 0 ? 0.01 : Transformation.ToDouble(JunChuanWayBill.UnitPrice,2),
                        }
                    }
            };
            parameters.Add("paramsJson", JsonConvert.SerializeObject(orderRequest));
            // Values are escaped with Uri.EscapeDataString so that JSON characters survive the
            // form encoding. Keys are written as they are and joined with "&".
            string postData = string.Join("&", parameters.Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value)));
            string contentType = "application/x-www-form-urlencoded";
            string ServiceMsg = CommonFun.HttpPostData(url, postData, Encoding.UTF8, contentType);
            logger.Info("RTB推送返回信息：" + ServiceMsg);

            // Parse throws on a response that is not JSON. The raw text has already been logged by
            // then.
            JObject result = JObject.Parse(ServiceMsg);
            // success must be present and convert to the integer 1. If so, data.shipping_method_no
            // is taken as the tracking number.
            if (result["success"] != null && (int)result["success"] == 1)
            {

                string trackingNumber = result["data"]?["shipping_method_no"]?.ToString();

                if (!string.IsNullOrEmpty(trackingNumber))
                {
                    using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // The row is matched by FNUMBER, and FDELIVERYDATE is set to the database
                        // server's time. isSuccess becomes true only if at least one row is
                        // updated.
                        string strSql1 = @"Update T_SAL_WayBill set FTrackNo=@TrackNo,FDELIVERYDATE=getdate() where FNUMBER=@Number ";
                        int count = conn.Execute(strSql1, new { TrackNo = trackingNumber, Number = JunChuanWayBill.Number.ToString() });
                        isSuccess = count > 0;
                        if (isSuccess)
                        {
                            // The operation log is written only after a successful update, and it
                            // stores the whole reloaded model serialised as JSON.
                            CommonDALHelper.WriteOperateLog(new OperationLogModel()
                            {
                                UserId = JunChuanWayBill.ModifierId,
                                BillId = JunChuanWayBill.Id,
                                TableName = DBTableName.WAYBILL,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Push,
                                Contents = string.Format("软通宝推送,打包单号为{0},国际运输单号为{1}", JunChuanWayBill.Number, trackingNumber),
                                JsonData = JsonConvert.SerializeObject(JunChuanWayBill)
                            });
                            return isSuccess;
                        }
                    }
                }
                else
                {
                    // An empty tracking number is only written to the console. The method then
                    // returns false without an exception.
                    Console.WriteLine("未找到 refrence_no 或值为空");
                }


            }
            else
            {
                // On failure, a non-empty cnmessage is thrown as the exception message. Without
                // one, the method simply returns false.
                if (result["cnmessage"] != null && result["cnmessage"].ToString() != "")
                {
                    throw new Exception(result["cnmessage"].ToString());
                }
            }
            return isSuccess;
        }
        /// <summary>
        /// Reads the tracking number that BatchCreateOrder stored for the waybill Id, requests a
        /// label for it, and returns the label link.
        /// </summary>
        public static string RTBPrint(JunChuanWayBillModel JunChuanWayBill, UserSession userSession)
        {

            try
            {
                string dwdTrackingNo;
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = @"select FTrackNo TrackNo from T_SAL_WayBill where FID=@Id;";

                    dwdTrackingNo = conn.QueryFirstOrDefault<string>(strSql, new { Id = JunChuanWayBill.Id });
                }
                if (string.IsNullOrEmpty(dwdTrackingNo))
                {
                    throw new Exception("未找到RTB运单的跟踪号");
                }


                // In label_contents exactly one flag is "Y", and that flag selects the label
                // layout that is returned. records holds the one tracking number.
                var printRequest = new
                {
                    parameter = new
                    {
                        @operator = "2", // 操作类型：2打印
                        record_num = "1", // 单号类型：1运单号
                        time = "1", // 时间类型：1实时
                        label_contents = new
                        {
                            label_202504151244 = "N", // 标签582
                            label_202503170109 = "N", // 标签A4带图
                            label_202504071840 = "Y", // 标签2x2条标签带图
                            label_202506182149 = "N"  // 标签A4带图（简单版）
                        }
                    },
                    records = new[]
                    {
                        new { tracking_number = dwdTrackingNo}
                    }
                };


                // 构造表单数据
                var parameters = new Dictionary<string, string>
                {
                    { "appToken", Token },
                    { "appKey", Key },
                    { "serviceMethod", "getnewlabel" },
                    { "paramsJson", JsonConvert.SerializeObject(printRequest) }
                };

                string postData = string.Join("&", parameters.Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value)));
                string responseStr = CommonFun.HttpPostData(Url, postData, Encoding.UTF8, "application/x-www-form-urlencoded");

                // 解析返回结果
                JObject result = JsonConvert.DeserializeObject<JObject>(responseStr);
                // success is compared as text, so both a numeric 1 and the string "1" pass. A
                // missing success field fails the check.
                if (result["success"]?.ToString() != "1")
                {
                    throw new Exception("获取标签失败: " + result["cnmessage"]?.ToString());
                }

                // The link is read from the "lable_file" key of the first element of the data
                // array. A missing array or key gives null, which the next check rejects.
                string labelUrl = result["data"]?.First?["lable_file"]?.ToString();
                if (string.IsNullOrEmpty(labelUrl))
                {
                    throw new Exception("API返回的标签链接为空");
                }

                return labelUrl;
            }
            catch (Exception ex)
            {
                // Every error, including the ones thrown above, is rethrown with this prefix. Only
                // the message is kept; the inner exception is not attached.
                throw new Exception("获取RTB标签失败: " + ex.Message);
            }
        }
    }
}
