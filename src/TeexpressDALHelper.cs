/*
 * Reads dispatch orders from the local database, pushes one order to a remote courier HTTP API,
 * and reads that order's tracking times back from the same API. BatchCreateOrder builds a JSON
 * payload through CreateOrderData, posts it, and on success writes the order number into FTRACKNO.
 * The _WAIT_PUSH and _DONE_PUSH filters in QueryDiPaiOrderFromTeexpress split orders on whether
 * that column is blank. QueryTeexpressTrack posts a number to the API and turns the returned
 * pickup and delivery times into bilingual track rows. Each database query opens its own
 * connection from ConfigHelper.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static System.Net.Mime.MediaTypeNames;

namespace MIROVIA.Services.LY.DAL
{
   public class TeexpressDALHelper
    {
        /// <summary>
        /// Base address of the remote API; each method appends an endpoint path to it, so it must
        /// end with a slash.
        /// </summary>
        public static string OrderUrl = "https://app.teexpress.com.au/api/";
        private static readonly ILog logger = LogManager.GetLogger("logger");

        #region 获取TEExpress派件单
        /// <summary>
        /// 获取TEExpress派件单
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static List<DiPaiOrderModel> QueryDiPaiOrderFromTeexpress(DiPaiOrderModel order)
        {
            List<DiPaiOrderModel> diPaiOrders = new List<DiPaiOrderModel>();
            try
            {

                string Status = order.Status;
                string FilterName = "";
                string FilterNames = "";
                string[] keywordList = null;

                SearchFormateModel searchFormateDto = CommonFunctionHelper.GetSearchFormate(order);

                // Filters are appended as SQL text to a clause that starts as 1=1, so every later
                // clause can begin with "and"; the values themselves are bound as parameters.
                string strWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateDto.PKField))
                {
                    // The Id value does not come from searchFormateDto; @Id is bound from the
                    // order's own Id property through the DynamicParameters template below.
                    strWhere += string.Format(" and sd.FId=@Id");
                }
               if (!string.IsNullOrWhiteSpace(order.Keywords))
                {
                    string toListingNumStr = order.Keywords;
                    // Only one trailing comma is removed: "A,B," becomes ["A","B"], while "A,,B"
                    // keeps an empty entry that matches blank numbers.
                    if (toListingNumStr.EndsWith(","))
                    {
                        toListingNumStr = toListingNumStr.Substring(0, toListingNumStr.Length - 1);
                    }

                    keywordList = toListingNumStr.Split(',');

                    // Dapper expands the string array bound to @KeywordList into one parameter per
                    // element, so the IN list grows with the number of keywords.
                    strWhere += " and (sd.FNUMBER in @KeywordList)";

                }
                if (!string.IsNullOrWhiteSpace(order.FormNO))
                {
                    // The suffix selects orders by push state and is then stripped from the
                    // caller's object, so "X_WAIT_PUSH" leaves FormNO as "X". A FormNO with
                    // neither suffix adds no filter here.
                    if (order.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        strWhere += " and isnull(sd.FTRACKNO,'') = '' ";
                        var indexD = order.FormNO.IndexOf("_WAIT_PUSH");
                        order.FormNO = order.FormNO.Substring(0, indexD);
                    }
                    else if (order.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        strWhere += " and isnull(sd.FTRACKNO,'') <> '' ";
                        var indexD = order.FormNO.IndexOf("_DONE_PUSH");
                        order.FormNO = order.FormNO.Substring(0, indexD);
                    }
                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select sd.FID Id,sd.FSTATUS Status,sd.FNUMBER Number,sd.FORDERTYPE OrderType
                                            ,sd.FQTY as QTY,sd.FLENGTH Length,sd.FWIDTH Width,sd.FHEIGHT Height,isnull(sd.FVolume,0) Volume,isnull(sd.FWeight,0) Weight 
                                            --,ForbidStatus,ForbidderName,Forbiddate
                                            ,mbs.FNAME ModiferName,Convert(nvarchar,sd.FModifyDate,20) ModifyDate,cbs.FNAME CreaterName,Convert(nvarchar,sd.FCREATEDATE,20) CreateDate
                                            ,sd.FShipToCountry ShipToCountry,cbsi.FNAME ShipToCountryName ,sd.FSHIPTOSTATE ShipToState,sd.FSHIPTOCITY ShipToCity,sd.FSHIPTOADDR ShipToADDR
                                            ,sd.FSHIPTOCONTACT ShipToContact,sd.FSHIPTOTEL ShipToTel,sd.FShipToPostCode ShipToPostCode,sd.FREMARKS Remarks
                                            ,Convert(nvarchar,sd.FSTORAGEDATE,20) StorageDate,bsd.FNAME StartDeliveryName,Convert(nvarchar,sd.FSTARTDELIVERYDATE,20) StartDeliveryDate
                                            ,bsa.FNAME AbnormalName,Convert(nvarchar,sd.FAbnormalDATE,20) AbnormalDate,bsq.FNAME SignForName,Convert(nvarchar,sd.FSignForDATE,20) SignForDate
                                            ,psbs.FNAME DeliveryMethodName ,FDeliveryMethodId DeliveryMethodId,FPARTITIONAREA PartitionArea,sd.FISDEDUCTION IsDeduction,sd.FTRACKNO as TrackNo
                                            ,sd.FContainerNo ContainerNo
                                            from T_SAL_DIPAIORDER sd
                                            left join T_BD_STAFF cbs on sd.FCREATERID=cbs.FId --创建人
                                            left join T_BD_STAFF mbs on sd.FMODIFIERID=mbs.FId --修改人
                                            left join T_BD_SUPPORTINFO cbsi on sd.FShipToCountry=cbsi.FID --收件人国家
                                            left join T_BD_STAFF bsa on sd.FABNORMALID=bsa.FId --异常操作人
                                            left join T_BD_STAFF bsd on sd.FSTARTDELIVERYID=bsd.FId --开始派送
                                            left join T_BD_STAFF bsq on sd.FSIGNFORID=bsq.FId --签收
                                            left join T_BD_SUPPORTINFO psbs on sd.FDeliveryMethodId=psbs.FID --派送方式
                                                                where  {0} order by sd.FId desc ;", strWhere);
                    // Using the order as a template exposes its public properties as parameters,
                    // which lets @Id resolve without an explicit Add; the keyword array is added
                    // separately because it is not a property of the model.
                    DynamicParameters parameters = new DynamicParameters(order);
                    if (keywordList != null)
                    {
                        parameters.Add("KeywordList", keywordList);
                    }
                    diPaiOrders = conn.Query<DiPaiOrderModel>(strSql, parameters).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return diPaiOrders;
        }
        #endregion

        #region 批量创建订单
        /// <summary>
        /// 批量创建订单
        /// </summary>
        /// <param name="order"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool BatchCreateOrder(DiPaiOrderModel order, UserSession userSession)
        {
            bool result = false;
            string strSql = "";
            string values = "";
            string columnIds = "";
            string uploadUrl = "v1/615eba8ea1455";
            string totalUrl =  OrderUrl+uploadUrl;//订单接口地址
            // CreateOrderData also loads the order's volume rows and stores them on
            // order.OrderVolumes as a side effect.
            string requestData = CreateOrderData(order, userSession);
            string contentType = "application/json";//上传文件类型
            string replyValue = CommonFun.HttpPostData(totalUrl, requestData, System.Text.Encoding.UTF8, contentType);
            JObject responseData = JsonConvert.DeserializeObject<JObject>(replyValue);
            // A code of "1" counts as success, and any other code throws with the API's msg text.
            // A reply with no code field fails on the null before either branch runs.
            if (responseData["code"].ToString().ToLower().Equals("1"))
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string updateSql = "Update T_SAL_DIPAIORDER set FTrackNo=@TrackNo where FNUMBER=@Number ";
                    // The order number itself is stored as the track number. This makes FTRACKNO
                    // non-blank and moves the order into the _DONE_PUSH set. The result is true
                    // only when at least one row with that FNUMBER was updated.
                    int k = conn.Execute(updateSql, new { TrackNo = order.Number.ToString(), Number = order.Number.ToString() });
                    result = k > 0 ? true : false;
                }
            }
            else
            {
                throw new Exception(responseData.Value<string>("msg"));
            }
            return result;
        }
        /// <summary>
        /// 创建订单数据
        /// </summary>
        /// <param name="order"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        private static string CreateOrderData(DiPaiOrderModel order, UserSession userSession)
        {
            TeexpressOrderModel teexpressOrderModel;
            List<TeexpressOrderModel> teexpressOrderModels = new List<TeexpressOrderModel>();
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Volume rows are the child records whose FWAYBILLID equals the order's Id; here
                // they only feed the measurement string built below.
                string vSql = string.Format(@"select FID as Id,a.FWAYBILLID,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,
                            a.FQTY as QTV ,a.FVOLUME as Volume,a.FWEIGHT as Weight
                            from T_SAL_DIPAIORDER_V a where a.FWAYBILLID=@Id");
                order.OrderVolumes = conn.Query<DiPaiOrderVolume>(vSql, new { Id = order.Id }).ToList();
            }
            #region
            // The order number fills several reference fields, while the sender fields and
            // customer_id are fixed constants that are the same for every order.
            teexpressOrderModel = new TeexpressOrderModel();
            teexpressOrderModel.order_no = order.Number;
            teexpressOrderModel.goods_name = order.Number;
            teexpressOrderModel.goods_weight = order.Weight.ToString();
            teexpressOrderModel.goods_num = order.QTY.ToString();
            teexpressOrderModel.user_name = "SampleSender";
            teexpressOrderModel.from_mobile = "10000000000";
            teexpressOrderModel.from_area = "SampleCity SampleDistrict";
            teexpressOrderModel.from_address = "Sample Road 1";
            teexpressOrderModel.from_post_code= "000000";
            teexpressOrderModel.get_code = order.Number;
            teexpressOrderModel.send_code = order.Number;
            teexpressOrderModel.to_user_name = order.ShipToContact;
            teexpressOrderModel.to_mobile = order.ShipToTel;
            teexpressOrderModel.to_area = order.PartitionArea;
            teexpressOrderModel.to_address = order.ShipToADDR;
            teexpressOrderModel.to_post_code = order.ShipToPostCode;
            teexpressOrderModel.customer_id = "CUSTOMER_ID_PLACEHOLDER";
            teexpressOrderModel.remark_code = order.ContainerNo;
            teexpressOrderModel.email = "sender@mail.example";
            teexpressOrderModel.bar_code = "";
            teexpressOrderModel.volume = order.Volume.ToString();
            string measurement = "";
            // Each volume row adds Length*Width*Height, each rounded to two decimals, followed by
            // a semicolon. For example, 10.456, 20 and 5 give "10.46*20*5;". If there are no rows,
            // the string stays empty.
            foreach (var number in order.OrderVolumes)
            {
                measurement += Math.Round((double)number.Length, 2).ToString() + "*" + Math.Round((double)number.Width, 2).ToString() + "*" + Math.Round((double)number.Height, 2).ToString() + ";";
            }
            teexpressOrderModel.measurement = measurement;
            teexpressOrderModels.Add(teexpressOrderModel);
            #endregion
            // The payload wraps the single built entry in a list property, giving
            // {"list":[{...}]}.
            return JsonConvert.SerializeObject(new { list= teexpressOrderModels });
        }
        #endregion

        #region 物流轨迹查询
        /// <summary>
        /// 物流轨迹查询
        /// </summary>
        /// <returns></returns>
        public static List<V_DiPaiOrderTrackModel> QueryTeexpressTrack(string TrackNo)
        {
            List<V_DiPaiOrderTrackModel> list = new List<V_DiPaiOrderTrackModel>();
            string values = "";
            string columnIds = "";
            string uploadUrl = "v1/612d907c1c2a5";
            string totalUrl = OrderUrl + uploadUrl;//物流轨迹查询
            string contentType = "application/json";//上传文件类型
            // The request body carries only the number, under the key no.
            string requestData = JsonConvert.SerializeObject(new { no = TrackNo });
            string replyValue = CommonFun.HttpPostData(totalUrl, requestData, System.Text.Encoding.UTF8, contentType);
            JObject responseData = JsonConvert.DeserializeObject<JObject>(replyValue);
            // Unlike BatchCreateOrder, a non-success code raises nothing here; the method returns
            // an empty list.
            if (responseData["code"].ToString().ToLower().Equals("1"))
            {
                JArray data = responseData.Value<JArray>("data");
                // Each data item can add up to two rows, pickup first and then delivery, so rows
                // keep that order within each item.
                foreach (JToken item in data)
                {
                    // Times that are blank or contain 1970 are skipped, so an item with no real
                    // pickup time adds no row. A missing get_time key throws on the null.
                    if (item["get_time"].ToString() != "" && item["get_time"].ToString().IndexOf("1970") == -1 )
                    {
                        V_DiPaiOrderTrackModel diPaiOrderTrack = new V_DiPaiOrderTrackModel();
                        diPaiOrderTrack.TrackName = "取货时间:" + item["get_time"].ToString();
                        diPaiOrderTrack.TrackEnName = "Pickup time:" + item["get_time"].ToString();
                        diPaiOrderTrack.CreateDate = item["get_time"].ToString();
                        list.Add(diPaiOrderTrack);
                    }
                    // The delivery time is also skipped when its text contains False, so a boolean
                    // false from the API adds no row, because Json.NET renders false as "False".
                    if (item["send_time"].ToString() != "" && item["send_time"].ToString().IndexOf("1970") == -1 && item["send_time"].ToString().IndexOf("False")==-1)
                    {
                        V_DiPaiOrderTrackModel diPaiOrderTrack = new V_DiPaiOrderTrackModel();
                        diPaiOrderTrack.TrackName = "送货时间:" + item["send_time"].ToString();
                        diPaiOrderTrack.TrackEnName = "Delivery time:" + item["send_time"].ToString();
                        diPaiOrderTrack.CreateDate = item["send_time"].ToString();
                        list.Add(diPaiOrderTrack);
                    }
                }
            }
            return list;
        }
        #endregion
    }
}
