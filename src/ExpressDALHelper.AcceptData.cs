/*
 * Accepts an incoming parcel record and decides whether to insert it or update an existing one. It
 * first resolves the sender to a customer row: by ID or customer number for most login companies,
 * and by a strict ID check for one special-cased company. Company-specific rules decide whether an
 * unmatched customer is rejected or falls back to customer 0. Then it looks up the normalized
 * express number. No match leads to AcceptExpressData, while a waiting-for-stock or in-stock match
 * leads to ModifyExpress; other existing statuses are rejected as duplicates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using MIROVIA.Services.LY.Model;
using System.Data.SqlClient;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using System.Collections.Concurrent;
using Dapper;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        public static bool AcceptData(ExpressModel expressModel, UserSession userSession)
        {
            // Result of the insert or update path; an exception is the only failure signal, since
            // false is never set explicitly here.
            bool flag = false;
            try
            {
                #region
                logger.Info("接收到的快递信息0" + JsonConvert.SerializeObject(expressModel));
                if (string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                {
                    throw new Exception("快递单号不能为空！");
                }
                DataTable dtCustomer = new DataTable();
                if (userSession.LoginCompany != "大管家")
                {
                    int id = 0;
                    // A numeric CustomerNumber doubles as a candidate customer ID; a non-numeric
                    // value leaves id at 0 and skips the fid branch.
                    int.TryParse(expressModel.CustomerNumber, out id);
                    string orstr = "";
                    if (id > 0)
                    {
                        orstr += " or fid=@Id";
                    }
                    // Example: CustomerNumber "1005" gives "fid=@CustomerId or fid=@Id or
                    // fnumber=@CustomerNumber", so the customer matches by either ID or number.
                    if (!string.IsNullOrWhiteSpace(expressModel.CustomerNumber) && expressModel.CustomerNumber != "null" && expressModel.CustomerNumber != "0")
                    {
                        orstr += " or fnumber=@CustomerNumber ";
                    }
                    // A null CustomerId becomes 0 so the @CustomerId parameter always has a value.
                    expressModel.CustomerId = expressModel.CustomerId == null ? 0 : expressModel.CustomerId;
                    string codeSql = "select FID from T_BD_CUSTOMER where  fid=@CustomerId" + orstr;
                    using (SqlConnection customerConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    using (IDataReader reader = customerConn.ExecuteReader(codeSql, new { CustomerId = expressModel.CustomerId, Id = id, CustomerNumber = expressModel.CustomerNumber }))
                    {
                        dtCustomer.Load(reader);
                    }
                    logger.Info(codeSql + "  CustomerId：" + expressModel.CustomerId + "  Id：" + id + "  CustomerNumber：" + expressModel.CustomerNumber + "  公司：" + userSession.LoginCompany);
                }
                else if (userSession.LoginCompany == "大管家")
                {
                    // For this company an explicit ID is required; 0 is allowed and means no
                    // customer.
                    if (expressModel.CustomerId == null) { throw new Exception("客户Id不能为空！"); }
                    if (expressModel.CustomerId == 0)
                    {
                        expressModel.CustomerCode = null;
                    }
                    else
                    {
                        // Loads FCODE so a supplied CustomerCode can be compared against the
                        // stored value below.
                        string codeSql = "select FID,FCODE from T_BD_CUSTOMER where  fid=" + expressModel.CustomerId;
                        dtCustomer = SqlHelper.Query(codeSql).Tables[0];
                        if (string.IsNullOrWhiteSpace(expressModel.CustomerCode))
                        {
                            // Without a code, the ID must carry its own check digit: the char
                            // codes of every digit except the last are summed, and the sum's last
                            // digit must equal the ID's last digit. Example: 129 gives '1'=49 plus
                            // '2'=50, which is 99; the last digit 9 matches 9, so it passes. The
                            // ID 123 fails because 9 is not 3.
                            int sum = 0;
                            string customerId = expressModel.CustomerId.ToString();
                            for (int i = 0; i < customerId.Length - 1; i++)
                            {
                                sum += Convert.ToInt32(customerId[i]);
                            }
                            if (sum.ToString()[sum.ToString().Length - 1] != customerId[customerId.Length - 1])
                            {
                                throw new Exception("客户校验码不正确！");
                            }
                        }
                        else if (expressModel.CustomerCode != dtCustomer.Rows[0]["FCODE"].ToString())
                        {
                            throw new Exception("客户校验码不正确！");
                        }
                        if (expressModel.StockId == null)
                        {
                            // Defaults the stock to 1 when none was given.
                            expressModel.StockId = 1;
                        }
                        // The code is only used for verification and is cleared before saving.
                        expressModel.CustomerCode = null;
                    }
                }
                // For these two companies, a customer whose FFORBIDSTATUS is "1" is rejected. The
                // check uses the incoming CustomerId before it is resolved below.
                if(userSession.LoginCompany == "志通" || userSession.LoginCompany == "六象")
                {
                    string codeSql = "select FFORBIDSTATUS from T_BD_CUSTOMER where  fid=" + expressModel.CustomerId;
                    DataTable dtFId = SqlHelper.Query(codeSql).Tables[0];
                    if(dtFId.Rows.Count > 0)
                    {
                        if (dtFId.Rows[0]["FFORBIDSTATUS"].ToString() == "1")
                        {
                            throw new Exception("客户已被禁用！");
                        }
                    }
                }
                // The first matched row decides the customer; once the ID is resolved, the number
                // is dropped.
                if (dtCustomer.Rows.Count > 0)
                {
                    expressModel.CustomerId = Convert.ToInt64(dtCustomer.Rows[0]["FID"]);
                    expressModel.CustomerNumber = null;
                }
                else
                {
                    // Without a match, these rules decide whether to reject the input or fall back
                    // to customer 0.
                    if (userSession.LoginCompany == "铭盛" || expressModel.Token == "YOUR_TOKEN_HERE")
                    {
                        throw new Exception("客户ID不存在，请检查！");
                    }
                    if ((userSession.LoginCompany == "大猫") && (!string.IsNullOrWhiteSpace(expressModel.CustomerNumber) && expressModel.CustomerNumber.Trim() != "null" && expressModel.CustomerNumber.Trim() != "0"))
                    {
                        throw new Exception("客户ID不存在，请检查！");
                    }
                    // Membership is a substring test against the comma-joined list. These
                    // companies may only omit a customer by sending ID 0.
                    if ((",艺达,豪亿,派达兴,瑞速达").LastIndexOf(userSession.LoginCompany) > -1 && expressModel.CustomerId != 0)
                    {
                        throw new Exception("客户ID不存在，请检查！");
                    }
                    if (expressModel.CustomerNumber != "0" && (userSession.LoginCompany == "志通" || userSession.LoginCompany == "六象"))
                    {
                        throw new Exception("客户ID不存在，请检查！");
                    }
                    expressModel.CustomerId = 0;
                    expressModel.CustomerNumber = null;
                }
                List<dynamic> Info = new List<dynamic>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The rewritten number is used for both the duplicate lookup and the saved
                    // record.
                    expressModel.ExpressNO = UpdateExpressNO(expressModel.ExpressNO, userSession);
                    string sql = string.Format(@"select FEXPRESSNO as ExpressNO,FSTATUS Status,FID Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO");
                    Info = conn.Query(sql, new { ExpressNO = expressModel.ExpressNO }).ToList();
                    if (Info != null && Info.Count > 0)
                    {
                        expressModel.Id = Info[0].Id;
                    }
                }
                List<object> repeatExpress = new List<object>();
                string CustomerID = "";
                if (Info != null && Info.Count > 0)
                {
                    CompanyServerModel companyServerModel = CommonCache.GetSessionCompanyServer();
                    // An existing number counts as a duplicate unless it is still waiting for
                    // stock or the server's company name contains one of the listed names.
                    if (!companyServerModel.CompanyName.Contains("蓝翼") && !companyServerModel.CompanyName.Contains("集豹") && Info[0].Status != ExpressStatus.Waitstock && !companyServerModel.CompanyName.Contains("买呗") && !companyServerModel.CompanyName.Contains("123集运") && !companyServerModel.CompanyName.Contains("浚臣") && !companyServerModel.CompanyName.Contains("蓝鲸灵") && !companyServerModel.CompanyName.Contains("正奇欧美") && !companyServerModel.CompanyName.Contains("大管家"))
                    {
                        throw new Exception("快递单号重复！");
                    }
                    // Collects the existing records that are already in stock; these are updated
                    // in place instead of being re-accepted.
                    repeatExpress = Info.Where(i => i.Status == ExpressStatus.Instock).ToList();//是否存在同一单号,在库的快递
                    CustomerID = Convert.ToString(Info[0].CustomerId);
                }
                // An existing record's customer overrides the customer resolved above.
                if (!string.IsNullOrWhiteSpace(CustomerID))
                {
                    expressModel.CustomerId = Convert.ToInt32(CustomerID);
                }
                if (repeatExpress == null || repeatExpress.Count < 1)
                {
                    if (Info != null && Info.Count > 0)
                    {
                        // With no in-stock match, an existing record must be waiting for stock; it
                        // is then received by moving it to in-stock with the current storage date.
                        if (Info[0].Status != ExpressStatus.Waitstock) { throw new Exception("快递单号重复！"); }
                        expressModel.Id = Info[0].Id;
                        expressModel.Status = ExpressStatus.Instock;
                        if (userSession.LoginCompany == "大管家")
                        {
                            // For this login company the status is left null instead of being set
                            // to in-stock.
                            expressModel.Status = null;
                        }
                        expressModel.StorageDate = DateTime.Now.ToString();
                        if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                        {
                            // Binds volume entries to the existing record's Id so ModifyExpress
                            // attaches them to the right parcel.
                            foreach (var vitem in expressModel.VolumeCollection)
                            {
                                vitem.ExpressId = Info[0].Id;
                            }
                        }
                        return ModifyExpress(expressModel, userSession);
                    }
                    else
                    {
                        // The millisecond timestamps before and after the insert allow its
                        // duration to be read from the log.
                        logger.Info((DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "添加快递开始"));
                        flag = AcceptExpressData(expressModel, userSession);
                        logger.Info((DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "添加快递"));
                    }
                }
                else
                {
                    // At least one in-stock record exists with this number, which is only
                    // reachable for the companies exempted above, so the record is updated again.
                    flag = ModifyExpress(expressModel, userSession);
                    logger.Info((DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "修改快递"));
                }

                return flag;
                #endregion
            }
            catch (Exception ex)
            {
                // Logs the full input and then rethrows, so callers still see the original
                // exception and stack.
                logger.Error("接收包裹失败," + JsonConvert.SerializeObject(expressModel), ex);
                throw;
            }
        }
    }
}
