/*
 * Pushes waybill data to an external package service over HTTP and records each push attempt in
 * the database. Pust_YC builds one package from a waybill, its express entries and a customer
 * number looked up by customer id, posts it, and returns whether the first reply entry reports
 * success. UpdateContainerId and UpdateStatus work from a queued push row. Each first increments
 * that row's FPUSHCOUNT, then sends a PUT, and marks the row ISPUSH only when the reply's success
 * flag is 1. Exceptions raised inside their request blocks are logged and end in false instead of
 * being thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Every member is static, so callers need no instance, and the logger is the only state the
    /// methods share.
    /// </summary>
    public class SyviZoPushDALHelper
    {
        public static log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 推送快递羊城
        /// </summary>
        /// <param name="wayBillModel"></param>
        public static bool Pust_YC(Model.WayBillModel wayBillModel)
        {
            // Blank goods names become a fixed placeholder so the package title is never empty.
            var goodsName = wayBillModel.GoodsName;
            if (string.IsNullOrEmpty(goodsName)) { goodsName = "No GoodsName";}
            Dictionary<string, string> headerList = new Dictionary<string, string>();
            headerList.Add("x-api-key", "YOUR_API_KEY");
            // Only non-blank express numbers are kept, joined by commas. For example, entries
            // "A1", " " and "B2" give "A1,B2".
            string string_tracking_numbers = string.Join(",", wayBillModel.ExpressCollection
            .Where(x => !string.IsNullOrWhiteSpace(x.ExpressNO))
            .Select(x => x.ExpressNO));

            try
            {
                string url = "https://package-erp.example/api/method/hfl_app.api.package_api.insert_hfl_package";

                string customerCode = "";
                // The customer id is put straight into the query. With no matching row,
                // customerCode stays empty and the package customer becomes "NoCustomer".
                DataTable customerData = SqlHelper.Query("select FNumber from T_BD_Customer where fid=" + wayBillModel.CustomerId.ToString()).Tables[0];
                if (customerData != null && customerData.Rows.Count > 0)
                {
                    customerCode = customerData.Rows[0]["FNumber"].ToString();
                }
                // Container, warehouses, size unit, dimension and prices are fixed values. Only
                // code, date, title, customer, tracking numbers, volume, weight, pricing list and
                // items come from the waybill.
                PackageDict packageModel = new PackageDict
                {
                    code = wayBillModel.Number,
                    shipping_date = wayBillModel.CreateDate == null ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : DateTime.Parse(wayBillModel.CreateDate).ToString("yyyy-MM-dd HH:mm:ss"),
                    title = goodsName,
                    customer = string.IsNullOrEmpty(customerCode) ? "NoCustomer" : customerCode,
                    tracking_number = string_tracking_numbers,
                    container_id = "-1",
                    from_warehouse = "GuangZhou - HFL",
                    to_warehouse = "Sensok - HFL",
                    size_uom = "cm",
                    volume = wayBillModel.Volume.ToDouble(),
                    weight = wayBillModel.Weight.ToDouble(),
                    package_dimension = "",
                    pricing_list = wayBillModel.ShippingChannelEName,
                    price = 0,
                    package_item = wayBillModel.ExpressCollection.Select(p => new PackageItem
                    {
                        item_code = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString(),
                        item = string.IsNullOrEmpty(p.GoodsName) ? "none" : p.GoodsName,
                        qty = Transformation.ToInt(p.QTY) == 0 ? 1 : Transformation.ToInt(p.QTY),
                        uom = "",
                        price = 0
                    }).ToArray()
                };

                PackgeList packageList = new PackgeList();
                // The service takes a list, so the single package is wrapped in package_list.
                packageList.package_list.Add(packageModel);

                // Newtonsoft ignores the System.Text.Json JsonPropertyName attribute on
                // PackgeList, but the property name already gives the same "package_list" key.
                string validatestr = JsonConvert.SerializeObject(packageList);
                byte[] bytes = Encoding.UTF8.GetBytes(validatestr);

                //使用SHA256生成一个散列码
                byte[] hash = null;
                using (SHA256 sha256 = SHA256.Create())
                {
                    hash = sha256.ComputeHash(bytes);
                }

                //将字节数组转换为16进制字符串
                StringBuilder strB = new StringBuilder();
                foreach (byte b in hash)
                {
                    strB.Append(b.ToString("x2"));
                }
                string str = strB.ToString();

                string httpMethod = "application/json";
                // The JSON body is posted with the x-api-key header. The returned text is logged
                // and then parsed, so it must be JSON for a true result.
                string resultStr = CommonFun.HttpPostData_SF(url, validatestr, System.Text.Encoding.UTF8, httpMethod, headerList, "");

                logger.Info("HLF杨成推送单号：" + wayBillModel.Number + "结果：" + resultStr + ",数据" + JsonConvert.SerializeObject(wayBillModel.Remarks) + "," + JsonConvert.SerializeObject(wayBillModel) + "");
                // Read like the container update's reply: only a package marked success counts; an
                // HTTP error body (HttpPostData_SF returns it) or a rejection gives false.
                return (JObject.Parse(resultStr)["message"]?[0]?["success"]?.Value<int>() ?? 0) == 1;
            }
            catch (Exception ex)
            {
                // Database lookup, date parsing, HTTP and reply parsing errors all end here as
                // false.
                logger.Info("HFL快递推送返回信息：" + ex.Message);
                return false;
            }
        }

        public static bool UpdateContainerId(EvmedorPushData pushModel)
        {
            logger.Info("HFL进入更新柜子推送任务，推送请求体：" + JsonConvert.SerializeObject(pushModel));

            // The waybill number is used as the package code, and the waybill id text when the
            // number is null. UpdateStatus uses the same fallback.
            string code = pushModel.WayBillNumber == null ? pushModel.WayBillId.ToString() : pushModel.WayBillNumber;
            string container_id = pushModel.ForMno;
            string Ename = pushModel.PushContent == null ? "NoEname" : pushModel.PushContent;

            // When the push row carries no warehouse name, it is looked up through the waybill's
            // shipping channel. If no row is found, "NoEname" is sent as to_warehouse.
            if (Ename == "NoEname")
            {
                string DestContainerId = String.Format(@"
                         SELECT d.FEName
                         FROM T_SAL_WAYBILL a
                         LEFT JOIN T_BD_SHIPPINGCHANNELENTRY d on a.FShippingChannelId = d.FID
                         where a.FNumber='{0}'", code.Replace("'", "''"));


                DataTable PrintPart = SqlHelper.Query(DestContainerId).Tables[0];
                if (PrintPart.Rows.Count > 0)
                {
                    Ename = PrintPart.Rows[0]["FEName"].ToString() == null ? "NoEname" : PrintPart.Rows[0]["FEName"].ToString();
                }
            }

            bool result = false;
            //更新推送次数
            string sql4 = String.Format(@"UPDATE T_BD_WAYBILLPUSH SET FPUSHCOUNT = FPUSHCOUNT+1 WHERE FID = {0}", pushModel.ID);
            // The attempt counter goes up before the request, so failed and unsuccessful attempts
            // are counted too.
            SqlHelper.Query(sql4);


            Dictionary<string, string> headerList = new Dictionary<string, string>
            {
                { "X-Api-Key", "YOUR_API_KEY" }
            };

            string url = "https://package-erp.example/api/method/hfl_app.api.package_api.update_package_container_id"; 

            try
            {
                // The body is an update_containers array holding one entry, with an empty
                // tracking_number.
                var updateContainers = new List<object> {
                    new {
                        code = code,
                        container_id = container_id.ToString(),
                        to_warehouse = Ename,
                        tracking_number=""
                    }
                };

                var data = new
                {
                    update_containers = updateContainers
                };

                string httpMethod = "application/json";

                string postStr = JsonConvert.SerializeObject(data);
                string resultStr = CommonFun.HttpPutData(url, postStr, System.Text.Encoding.UTF8, httpMethod, headerList);

                JObject json = JObject.Parse(resultStr);
                // A missing message array, first entry or success field reads as 0, so the row
                // stays unmarked.
                int flag = json["message"]?[0]?["success"]?.Value<int>() ?? 0;

                logger.Info("HFL更新柜子推送任务请求体：" + postStr);
                if (flag == 1)
                {
                    string sql = String.Format(@"UPDATE T_BD_WAYBILLPUSH SET ISPUSH='已推送'WHERE FID = {0}", pushModel.ID);
                    SqlHelper.Query(sql);
                }

                logger.Info("HFL更新柜子推送任务结果：" + resultStr);

                // The result is true whenever the PUT and reply parsing complete, even when
                // success is not 1. Only the ISPUSH column reflects the service's success flag.
                result = true;
            }
            catch (Exception ex)
            {
                logger.Info("HFL快递推送报错信息：" + ex.Message);
            }

            return result;
        }

        public static bool UpdateStatus(EvmedorPushData pushModel)
        {
            logger.Info("HFL更新轨迹状态，推送任务开始：" + JsonConvert.SerializeObject(pushModel));
            // ForMno carries the status value here, while UpdateContainerId reads it as the
            // container id.
            string code = pushModel.WayBillNumber == null ? pushModel.WayBillId.ToString() : pushModel.WayBillNumber;
            string FStatusID = pushModel.ForMno;
            bool result = false;
            //更新推送次数
            string sql4 = String.Format(@"UPDATE T_BD_WAYBILLPUSH SET FPUSHCOUNT = FPUSHCOUNT+1 WHERE FID = {0}", pushModel.ID);
            // As with container updates, the counter is raised once per call whatever the outcome.
            SqlHelper.Query(sql4);


            Dictionary<string, string> headerList = new Dictionary<string, string>
            {
                { "X-Api-Key", "YOUR_API_KEY" }
            };

            string url = "https://package-erp.example/api/method/hfl_app.api.package_api.update_package_status";



            try
            {
                // The body is a single object with code and status, not a list.
                var data = new
                {
                    code = code,
                    status  = FStatusID
                };

                string httpMethod = "application/json";

 

                string postStr = JsonConvert.SerializeObject(data);
                string resultStr = CommonFun.HttpPutData(url, postStr, System.Text.Encoding.UTF8, httpMethod, headerList);

                JObject json = JObject.Parse(resultStr);
                // Unlike the container update reply, success is read directly under message and
                // not from its first array entry.
                int flag = json["message"]?["success"]?.Value<int>() ?? 0;
                if (flag == 1)
                {
                    string sql = String.Format(@"UPDATE T_BD_WAYBILLPUSH SET ISPUSH='已推送'WHERE FID = {0}", pushModel.ID);
                    SqlHelper.Query(sql);
                }

                logger.Info("HLF杨成更新轨迹状态信息：快递号：" + code + "，结果：" + resultStr);
                // true only means no exception occurred. A reply without success 1 still returns
                // true but leaves ISPUSH unchanged.
                result = true;
            }
            catch (Exception ex)
            {
                logger.Info("HFL快递推送更新轨迹状态返回错误信息：" + ex.Message);
            }

            return result;
        }
    }

    public class UpdateContainer
    {
        public string code { get; set; }
        public string container_id { get; set; }
    }

    /// <summary>
    /// Root object of the Pust_YC request body. The list starts empty so packages can be added
    /// without a null check.
    /// </summary>
    public class PackgeList
    {
        [JsonPropertyName("package_list")]
        public List<PackageDict> package_list { get; set; } = new List<PackageDict>();
    }
}
