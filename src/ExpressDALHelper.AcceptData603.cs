/*
 * Registers a scanned parcel for warehouse intake and returns a result object. It logs the input,
 * rejects an empty tracking number, resolves the customer by id or customer number, and sets a
 * default stock from the session. It then normalizes the tracking number and looks up existing
 * records with it. An existing waiting or in-stock record is updated through ModifyExpress;
 * otherwise a new one is created through AcceptExpressData. Success gives code 0; anything else
 * that does not throw ends with code 1 and empty data.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Data.SqlClient;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {

        #region 接单方法

        public static HttpResponseModel AcceptData_603(ExpressModel expressModel, UserSession userSession)
        {
            #region 603v 版本

            var result = new HttpResponseModel();
            // Code starts at 1 (failure) and is set to 0 only on a successful save, which the
            // check at the end relies on.
            result.code = 1;
            bool flag = false;
            logger.Info("603接收到的快递信息0" + JsonConvert.SerializeObject(expressModel));
            if (string.IsNullOrWhiteSpace(expressModel.ExpressNO))
            {
                throw new Exception("快递单号不能为空！");
            }
            int customNumberInt = 0;
            // TryParse leaves 0 for non-numeric input, so "A12" adds no fid clause, while "123"
            // produces " or bc.fid=123 or bc.fnumber='123' ".
            int.TryParse(expressModel.CustomerNumber, out customNumberInt);
            string customNumStr = "";
            if (customNumberInt > 0)
            {
                customNumStr += " or bc.fid=" + customNumberInt.ToString();
            }
            // The literal strings "null" and "0" count as no customer number; single quotes are
            // doubled before being placed in the SQL text.
            if (!string.IsNullOrWhiteSpace(expressModel.CustomerNumber) && expressModel.CustomerNumber != "null" && expressModel.CustomerNumber != "0")
            {
                customNumStr += " or bc.fnumber='" + expressModel.CustomerNumber.Replace("'", "''") + "' ";
            }
            //分单厂快递单的公司ID/名称只传过来 公司号，所以这里需要先获取是那个ID
            #region 获取客户ID
            expressModel.CustomerId = expressModel.CustomerId ?? 0;
            // CustomerId defaults to 0, so when only a number is sent, the match usually comes
            // from the appended OR clauses; only the first returned row is used.
            var customDt = MIROVIA.Services.LY.DAL.ToolClass.SqlHelper.Query($@"select bc.FID,bs.FREMARKS,bs.FNAME from T_BD_CUSTOMER bc 
                            left join T_BD_SUPPORTINFO bs on bs.FID=bc.FCountry
                            where  bc.fid={expressModel.CustomerId.ToString() + customNumStr}").Tables[0];
            logger.Info("select FID from T_BD_CUSTOMER where  fid=" + expressModel.CustomerId + customNumStr + "  公司：" + userSession.LoginCompany);
            if (customDt.Rows.Count > 0)
            {
                expressModel.CustomerId = Convert.ToInt64(customDt.Rows[0]["FID"]);
                var cfname = customDt.Rows[0]["FNAME"].ToString();
                var cfremarks = customDt.Rows[0]["FREMARKS"].ToString();
                // The region code is picked by substring match on the country remarks, checked in
                // this order, and falls back to "4" when none match or no country is joined.
                var cfcounty = cfremarks.Contains("喀山") ? "1" : cfremarks.Contains("叶卡") ? "2" : cfremarks.Contains("白俄") ? "3" : "4";
                result.data = new
                {
                    name = cfname,
                    county = cfcounty,
                };
                // The number is cleared once resolved, so later saves rely on CustomerId alone.
                expressModel.CustomerNumber = null;
            }
            else
            {
                result.data = new
                {
                    name = "",
                    county = "4"
                };
                expressModel.CustomerId = 0;
                expressModel.CustomerNumber = null;
            }
            #endregion
            #region 默认库存
            // Only the first entry of the comma-separated session stock list is used, e.g. "5,8"
            // gives 5; a non-numeric first entry makes Convert.ToInt32 throw.
            if (expressModel.StockId == null || expressModel.StockId <= 0)
            {
                logger.Info("入库操作人信息：" + (Library.StringUtils.JsonToString(userSession)));
                if (!string.IsNullOrEmpty(userSession.Stock))
                {
                    string[] stockArr = userSession.Stock.Split(',');
                    if (stockArr != null && stockArr.Length >= 1)
                    {
                        expressModel.StockId = Convert.ToInt32(stockArr[0]);
                    }
                }
            }
            #endregion
            var expressList = new List<dynamic>();
            using (var _con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Normalization must happen before the lookup so that the query and the later save
                // use the same tracking number.
                expressModel.ExpressNO = UpdateExpressNO(expressModel.ExpressNO, userSession);
                string sql = string.Format("select FEXPRESSNO as ExpressNO,FSTATUS Status,FID Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO");
                expressList = _con.Query(sql, new { ExpressNO = expressModel.ExpressNO }).ToList();
                if (expressList != null && expressList.Count > 0)
                {
                    expressModel.Id = expressList[0].Id;
                }
            }

            var expdetailList = new List<dynamic>();
            string UserCustomerId = "";//登录用户所属客户ID

            if (expressList != null && expressList.Count > 0)
            {
                // Only records already in stock are kept here; this decides between the
                // update-in-stock branch and the intake branch below.
                expdetailList = expressList.Where(i => i.Status == ExpressStatus.Instock).ToList();
                UserCustomerId = Convert.ToString(expressList[0].CustomerId);
            }

            // A customer stored on an existing record overrides the one resolved above.
            if (!string.IsNullOrWhiteSpace(UserCustomerId))
            {
                expressModel.CustomerId = Convert.ToInt32(UserCustomerId);
            }

            if (expdetailList == null || expdetailList.Count < 1)
            {
                if (expressList != null && expressList.Count > 0)
                {
                    // An existing record that is neither in stock nor waiting for stock is treated
                    // as a duplicate and aborts with an exception.
                    if (expressList[0].Status != ExpressStatus.Waitstock)
                    {
                        throw new Exception("快递单号重复！");
                    }
                    expressModel.Id = expressList[0].Id;
                    expressModel.Status = ExpressStatus.Instock;
                    expressModel.StorageDate = DateTime.Now.ToString();
                    // Volume entries are tied to the existing record's Id so that ModifyExpress
                    // saves them against it.
                    if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                    {
                        foreach (var lst in expressModel.VolumeCollection)
                        {
                            lst.ExpressId = expressList[0].Id;
                        }
                    }
                    // If the update returns false, control falls through to AcceptExpressData and
                    // a new record is attempted.
                    if (ModifyExpress(expressModel, userSession))
                    {
                        result.code = 0;
                        result.msg = "录入成功";
                        return result;
                    }
                }
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "603添加快递开始");
                flag = AcceptExpressData(expressModel, userSession);
                if (flag)
                {
                    result.code = 0;
                    result.msg = "录入成功";
                    return result;
                }
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "603添加快递");

            }
            else
            {
                // The first matching record is updated again with the incoming data; a false
                // result only logs and leads to the failure response.
                if (expressList != null && expressList.Count > 0)
                {
                    expressModel.Id = expressList[0].Id;
                    flag = ModifyExpress(expressModel, userSession);
                    if (flag)
                    {
                        result.code = 0;
                        result.msg = "录入成功";
                        return result;
                    }
                    logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "603修改快递");
                }
            }

            // Reached only when no save succeeded; thrown exceptions bypass this and go to the
            // caller.
            if (result.code == 1)
            {
                result.msg = "录入失败";
                result.data = "";
            }

            return result;

            #endregion   
        }

        #endregion

    }
}
