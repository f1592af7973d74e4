/*
 * Creates one waybill from a caller-supplied model: first it validates and enriches the model,
 * then it writes the header and all child rows inside a single SQL transaction, commits, and
 * finally runs follow-up updates that happen after the commit. Before the transaction, checks go
 * through ToolClass.SqlHelper and other helper queries, and each can throw to stop the add before
 * anything is written. Inside the transaction, the model is resolved further: salesperson,
 * company, channel, supplier and postcode. The header is then inserted with an id taken from
 * getWaybillId, and that id is reused as the foreign key for the volume, clearance, express-link
 * and declaration rows and for the fee rows written by AddWaybillFee. Most branches depend on
 * userSession.LoginCompany, so the same call behaves differently per tenant. Every exception is
 * logged and rethrown, and the method returns true only when the header insert affected at least
 * one row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        #region AddWaybill

        /// <summary>
        /// 新增运单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static bool AddWayBill(UserSession userSession, WayBillModel wayBillModel
            )
        {
            // Stays false unless the header insert reports at least one affected row. That value
            // is what the method returns at the end.
            bool result = false;

            // Discards any SHIPPINGIDS value the caller sent, so every later step, including both
            // GetSearchFormate calls that build the insert, sees null.
            wayBillModel.SHIPPINGIDS = null;

             // Stays null until the connection is opened inside the using block. It is committed
             // only in the success path further down, and none of the pre-transaction checks touch
             // it.
             IDbTransaction tran = null;
            try
            {
                //邮编校验
                if (wayBillModel.PortId != null && wayBillModel.PortId > 0 && !string.IsNullOrEmpty(wayBillModel.Postcode)
                    && userSession.LoginCompany == "蓝翼")
                {
                    // The filter sets only Id, and the session is passed as null. Only the first
                    // returned row is used to decide the postcode rule.
                    SupportInfoModel supportInfoModel = new SupportInfoModel() { Id = wayBillModel.PortId };

                    SupportInfoModel supportTemp = CommonDALHelper.QuerySupportInfo(supportInfoModel, null).FirstOrDefault();

                    if (supportTemp != null)
                    {
                        // For destination number "MY" the postcode must be numerically below
                        // 87000: "86999" gives 86999 and passes, while "87000" throws.
                        if (supportTemp.Number == "MY")
                        {
                            if (ToolClass.Transformation.ToDecimal(wayBillModel.Postcode) >= 87000)
                            {
                                throw new Exception(string.Format("目的地为{0},邮编需小于87000", supportTemp.Name));
                            }
                        }
                        // The opposite rule applies for "KK" and "KU": "87000" passes and "86999"
                        // throws. Any other destination number skips both checks.
                        if (supportTemp.Number == "KK" || supportTemp.Number == "KU")
                        {
                            if (ToolClass.Transformation.ToDecimal(wayBillModel.Postcode) < 87000)
                            {
                                throw new Exception(string.Format("目的地为{0},邮编需大于等于87000", supportTemp.Name));
                            }
                        }
                    }
                }

                //蓝翼校验运单所属公司不可为空
                if (wayBillModel.CustomerId != null && wayBillModel.CustomerId > 0 && userSession.LoginCompany == "蓝翼")
                {
                    // Reads the customer's company column outside any transaction, using the
                    // shared SqlHelper rather than the connection opened later.
                    string sql = "select FCOMPANY from T_BD_CUSTOMER where FID =" + wayBillModel.CustomerId;
                    var result1 = ToolClass.SqlHelper.Query(sql);
                    // A customer id with no matching row stops the add here, before any write.
                    if (result1.Tables[0].Rows.Count == 0)
                    {
                        throw new Exception("该客户没有公司ID");
                    }
                    // The stored company always wins. For example, with model CompanyId 5 and
                    // FCOMPANY "7", CompanyId becomes 7. An empty or non-numeric FCOMPANY makes
                    // long.Parse throw, which aborts the add.
                    var FCOMPANY = result1.Tables[0].Rows[0]["FCOMPANY"].ToString();
                    if (FCOMPANY != wayBillModel.CompanyId?.ToString())
                    {
                        wayBillModel.CompanyId = long.Parse(FCOMPANY);
                    }
                }

                // Marks are normalized first, so every later lookup compares the trimmed
                // upper-case form. For example, " ab12 " becomes "AB12".
                if (!string.IsNullOrWhiteSpace(wayBillModel.Marks))
                {
                    wayBillModel.Marks = wayBillModel.Marks.Trim().ToUpper();
                    //检查客户公司
                    if (wayBillModel.OrderType == "传统运单")
                    {
                        // Only a check result of exactly 1 blocks this order type; any other value
                        // lets the add continue.
                        var marksCheckResult = CheckCustomerByMarks(wayBillModel.Marks);
                        if (marksCheckResult == 1)
                        {
                            throw new Exception("集运客户不可创建传统运单");
                        }
                    }
                    // For this tenant the customer id is prefixed, so CustomerId 42 with marks
                    // "AB12" gives "42-AB12". All later mark lookups and the stored mark use the
                    // prefixed value.
                    if (userSession.LoginCompany == "603" &&
                        wayBillModel.CustomerId != null && wayBillModel.CustomerId > 0)
                    {
                        //唛头前加上客户ID
                        wayBillModel.Marks = wayBillModel.CustomerId + "-" + wayBillModel.Marks.Trim().ToUpper();
                    }
                    // For these tenants, a missing salesperson or customer is resolved from the
                    // shipping-mark list. When a match is found, both CustomerId and SalerId are
                    // overwritten, even if one of them was already set.
                    if (userSession.LoginCompany == "ENT" || userSession.LoginCompany == "正奇" ||
                        userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam" || userSession.LoginCompany == "亚泽")
                    {
                        if (wayBillModel.SalerId == null || wayBillModel.SalerId < 1 || wayBillModel.CustomerId == null ||
                            wayBillModel.CustomerId < 1)
                        {
                            ShippingMarksModel model = new ShippingMarksModel();
                            // Loads whatever QueryShippingMarks returns for a blank filter. All
                            // matching below happens in memory against that list, and the first
                            // match in list order wins.
                            var list = QueryShippingMarks(model, null);
                            ShippingMarksModel markModel = list.Where(w => w.Number == wayBillModel.Marks).FirstOrDefault();
                            if (markModel != null)
                            {
                                wayBillModel.CustomerId = markModel.CustomerId;
                                wayBillModel.SalerId = markModel.SaleerId;
                            }
                            else
                            {
                                // Second attempt: the marks are compared with the mark's customer
                                // number instead of the mark number.
                                ShippingMarksModel markModelTemp = list.Where(w => w.CustomerNumber == wayBillModel.Marks).FirstOrDefault();
                                if (markModelTemp != null)
                                {
                                    wayBillModel.CustomerId = markModelTemp.CustomerId;
                                    wayBillModel.SalerId = markModelTemp.SaleerId;
                                }
                                else
                                {
                                    if (userSession.LoginCompany == "威达")
                                    {
                                        // Last attempt, for one tenant only, is a prefix match.
                                        // Marks "AB" would match a mark numbered "AB12"; if
                                        // nothing matches, CustomerId and SalerId stay as they
                                        // were.
                                        ShippingMarksModel markModelWeiDa =
                                            list.Where(w => w.Number.StartsWith(wayBillModel.Marks)).FirstOrDefault();
                                        if (markModelWeiDa != null)
                                        {
                                            wayBillModel.CustomerId = markModelWeiDa.CustomerId;
                                            wayBillModel.SalerId = markModelWeiDa.SaleerId;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Runs only when the marks have at least three characters and no customer has
                    // been resolved by the steps above.
                    if (userSession.LoginCompany == "威达" && wayBillModel.Marks.Length >= 3 &&
                        (wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1))
                    {
                        // The double negation reads as: the marks contain "AFU" or "WIN", or they
                        // contain "ZQ0". The first three characters are then used as the customer
                        // number, so "AFU123" looks up "AFU" and "XWIN9" looks up "XWI".
                        if (!(wayBillModel.Marks.IndexOf("AFU") <= -1 && wayBillModel.Marks.IndexOf("WIN") <= -1) ||
                            wayBillModel.Marks.IndexOf("ZQ0") > -1)
                        {
                            CustomerModel model = CustomerDALHelper.QueryCustomerNumber(new CustomerModel()
                            {
                                Number = wayBillModel.Marks.Substring(0, 3)
                            }, userSession).FirstOrDefault();
                            // When no customer has that number, CustomerId stays unset, and the
                            // later channel and company steps run without a customer.
                            if (model != null)
                            {
                                wayBillModel.CustomerId = model.Id;
                            }
                        }
                    }
                    if (userSession.LoginCompany == "骐盛")
                    {
                        bool b = CheckWayBillMarksComplete(userSession, wayBillModel);
                    }
                }



                string strSql;
                DataTable dt;
                //校验目的国家 是否已停止服务
                strSql = "select fid from T_BD_SUPPORTINFO where fid=" + wayBillModel.PortId + " and FFORBIDSTATUS=0";
                dt = ToolClass.SqlHelper.Query(strSql).Tables[0];
                if (dt.Rows.Count == 0)
                {
                    throw new Exception("已不支持该国家，请联系客服！");
                }
                // A blank status is normalized to NotArrived. Only in that case are the attached
                // express records checked, and CheckExpressStatus receives the model by ref so it
                // can replace it.
                if (string.IsNullOrWhiteSpace(wayBillModel.Status) ||
                    wayBillModel.Status == WayBillStatus.NotArrived)
                {

                    wayBillModel.Status = WayBillStatus.NotArrived;
                    if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                    {
                        // Because of the ref argument, everything after this line works on
                        // whatever model instance CheckExpressStatus leaves behind.
                        CheckExpressStatus(wayBillModel.ExpressCollection, userSession, ref wayBillModel);
                    }
                }

                if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "正奇")
                {
                    // A null STOCKID becomes 0 before conversion. The value returned by
                    // QueryStockId then replaces the original stock id.
                    wayBillModel.STOCKID = wayBillModel.STOCKID == null ? 0 : wayBillModel.STOCKID;
                    wayBillModel.STOCKID = QueryStockId(userSession, Convert.ToInt64(wayBillModel.STOCKID));
                }

                if (string.IsNullOrWhiteSpace(wayBillModel.OrderType))
                {
                    // Defaults the order type. A later branch compares OrderType against the
                    // one-click value, so this default never takes that branch.
                    wayBillModel.OrderType = "集运运单";
                }

                // Logs the full model and session as JSON before the insert, which records the
                // state after the pre-transaction enrichment.
                logger.Info("AddWayBill新增运单开始" + Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModel) + "，AddWayBill操作人：" + Newtonsoft.Json.JsonConvert.SerializeObject(userSession));
                // Falls back to the session company only when nothing set CompanyId earlier and
                // the session company is positive.
                if (wayBillModel.CompanyId == null && userSession.Company > 0)
                {
                    wayBillModel.CompanyId = userSession.Company;
                }

                //入仓单号由系统生成，除非公司要求手动输入
                bool autoWayBillNumber = ",飞越,合盛".LastIndexOf(userSession.LoginCompany) == -1;
                if (!autoWayBillNumber)
                {
                    if (string.IsNullOrWhiteSpace(wayBillModel.Number) || string.IsNullOrWhiteSpace(wayBillModel.Number.Trim()))
                        throw new Exception("入仓单号不可为空");
                }

                //查询默认渠道
                if (wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId <= 0)
                {
                    // Without a channel, the default channel for the shipping method is the one
                    // whose Remark is "默认". One tenant is excluded here and uses the
                    // method-plus-port search below instead.
                    if (wayBillModel.ShippingMethodId != null && wayBillModel.ShippingMethodId > 0 && userSession.LoginCompany != "八通")
                    {
                        V_ShippingChannelModel channelModel = CommonDALHelper.QueryShippingChannel(new V_ShippingChannelModel() { ShippingMethodId = wayBillModel.ShippingMethodId, Remark = "默认" }).FirstOrDefault();
                        if (channelModel != null)
                        {
                            wayBillModel.ShippingChannelId = channelModel.Id;
                        }


                        // For this tenant, a method with no default channel is an error. For other
                        // tenants the channel simply stays empty and may be rejected later.
                        if (channelModel == null && userSession.LoginCompany == "德羽")
                        {
                            throw new Exception(string.Format(@"无销售渠道或未设置默认渠道.", ""));
                        }
                    }
                    else if (wayBillModel.ShippingMethodId != null && wayBillModel.ShippingMethodId > 0 &&
                             wayBillModel.PortId != null && wayBillModel.PortId > 0 &&  userSession.LoginCompany == "八通")
                    {
                        // Takes the first channel returned for the method and port. An empty
                        // result leaves ShippingChannelId unset.
                        var resultData = CommonDALHelper.SearchShippingChannel(wayBillModel, userSession);
                        if (resultData.Count > 0)
                        {
                            wayBillModel.ShippingChannelId = resultData[0].ChannelId;
                        }
                    }
                }

                // Every write from here until the commit shares this connection and transaction.
                // If an exception escapes before tran.Commit, disposing the connection ends the
                // transaction without committing.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    // A zero creator id is replaced with 1, so the operation logs and the
                    // channel-number update below record a nonzero user.
                    if (wayBillModel.CreaterId == 0)
                    {
                        wayBillModel.CreaterId = 1;
                    }

                    #region 蓝翼.

                    if (userSession.LoginCompany == "蓝翼" && wayBillModel.ExpressCollection != null)
                    {
                        // Builds a comma-joined list of the non-null express ids. When the list is
                        // empty, the query at the next step is skipped instead of running with an
                        // empty IN list.
                        var strExpIds = string.Join(",", wayBillModel.ExpressCollection
                            .Where(x => x.ExpressId != null)
                            .Select(x => x.ExpressId));
                        var ss = $@"
                                    select FBILLREMARKS 
                                    FROM T_SAL_DELIVERYEXPRESS 
                                    WHERE FID IN({strExpIds})
                                  ";
                        var qwes = string.IsNullOrEmpty(strExpIds) ? new List<string>() : conn.Query<string>(ss, null, tran, true).ToList();
                        if (qwes.Count > 0)
                        {
                            // The non-blank remarks of the linked express records replace
                            // BillRemarks. For example, remarks "A", "" and "B" give "A,B".
                            wayBillModel.BillRemarks = string.Join(",", qwes.Where(x => !string.IsNullOrWhiteSpace(x)));

                        }
                    }

                    #endregion

                    #region 新增运单
                    // This first build serves only as a null guard. It is rebuilt further down
                    // after all the enrichment so that the insert reflects the final model.
                    SearchFormateModel formateModel = CommonFunctionHelper.GetSearchFormate(wayBillModel);
                    if (formateModel == null) throw new Exception("插入内容不能为空！");

                    // When express records are attached, the waybill number becomes the first
                    // express's ExpressNO, replacing any number the caller supplied, including one
                    // required by the manual-number check.
                    if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0) wayBillModel.Number = wayBillModel.ExpressCollection[0].ExpressNO;

                    string strInsertSql = string.Empty;
                    #region 设置后台运单渠道自动获取物流商
                    // When a channel is known but its supplier is not, both ShippingMethodId and
                    // ChannelSupplierId are taken from the channel view, overriding any shipping
                    // method chosen earlier.
                    if ((wayBillModel.ChannelSupplierId == null || wayBillModel.ChannelSupplierId < 1)
                        && wayBillModel.ShippingChannelId != null && wayBillModel.ShippingChannelId > 0)
                    {
                        // 获取快递渠道对应的快递主键 
                        strInsertSql = $@"select ShippingMethodId,ChannelSupplierId  from V_BD_AllShippingChannel where ShippingChannelId =@ChannelId; ";
                        var shippingChannel = conn.QueryFirstOrDefault<V_AllShippingChannelModel>(strInsertSql, new
                        {
                            ChannelId = wayBillModel.ShippingChannelId
                        }, tran);

                        wayBillModel.ShippingMethodId = shippingChannel.ShippingMethodId;
                        wayBillModel.ChannelSupplierId = shippingChannel.ChannelSupplierId;
                    }
                    #endregion

                    #region 集豹运单不可以是到付
                    if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "集豹")
                    {
                        // For this tenant, PaymentMethod "1" is refused when the shipping method's
                        // code is "DB" or "LD". Other codes and other payment methods pass.
                        if (wayBillModel.PaymentMethod != null && wayBillModel.PaymentMethod == "1" && wayBillModel.ShippingMethodId != null && wayBillModel.ShippingMethodId != 0)
                        {
                            string myValue = CommonDALHelper.GetShipMethodById(wayBillModel.ShippingMethodId);/*快递方式*/
                            if (myValue == "DB")
                            {
                                throw new Exception("海运大包的渠道暂时不支持到付，请选择预付！");
                            }
                            if (myValue == "LD")
                            {
                                throw new Exception("陆运大包的渠道暂时不支持到付，请选择预付！");
                            }
                        }
                    }
                    #endregion

                    #region 成本单号必填
                    // For these tenants, the oldest unused cost number (ordered by FID) for the
                    // supplier becomes TrackNO. It is marked used inside the same transaction, so
                    // a later failure also releases it. When no unused number exists, TrackNO is
                    // left unchanged.
                    if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "银合" || userSession.LoginCompany == "飞鸟"))
                    {

                        string costSN = null;

                        // 获取未使用的成本渠道单号
                        strInsertSql = $@"select top 1 FEXPRESSNO as ExpressNO,FUSED as Used from T_BD_CHANNELNO where FUSED=0 and FSHIPPINGCHANNELID=@ChannelSupplierId
                                                               order by FUSED,FID;";
                        var res = conn.QueryFirstOrDefault(strInsertSql, new
                        {
                            ChannelSupplierId = wayBillModel.ChannelSupplierId
                        }, tran);

                        if (res != null)
                        {
                            if (res.Used == 1) throw new Exception("成本渠道单号已经用完或者没设置，请检查！");
                            wayBillModel.TrackNO = res.ExpressNO;
                            costSN = res.ExpressNO;

                            // 成本渠道单号已经使用之后要修改
                            conn.Execute(@"update T_BD_CHANNELNO set FUSED='1',FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FEXPRESSNO=@ExpressNO;", new
                            {
                                ModifierId = wayBillModel.CreaterId,
                                ExpressNO = res.ExpressNO
                            }, tran);
                        }

                    }

                    #endregion


                    #region 邮编校验
                    // For this tenant, a postcode found in T_BD_POSTCODE must match the City field
                    // by its Chinese, Thai or English name. An unknown postcode is not checked.
                    if (!string.IsNullOrWhiteSpace(wayBillModel.Postcode) && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "伦凯")
                    {
                        strInsertSql = $@"select FCityName as  CityName,FCityThName CityThName,FCityEnName CityEnName from T_BD_POSTCODE where FPOSTCODE=@PostCode";
                        PostCodeModel postCodeModel = conn.QueryFirstOrDefault<PostCodeModel>(strInsertSql, new
                        {
                            PostCode = wayBillModel.Postcode
                        }, tran);

                        string tempCity = wayBillModel.City;
                        if (postCodeModel != null && postCodeModel.CityName != tempCity && postCodeModel.CityThName != tempCity && postCodeModel.CityEnName != tempCity)
                        {
                            throw new Exception("传入的邮编和城市不匹配，请检查");
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(wayBillModel.Postcode) && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "KEC")
                    {
                        // For this tenant the rule is stricter: the postcode itself must exist in
                        // T_BD_POSTCODE, otherwise the add stops.
                        strInsertSql = $@"select FPOSTCODE PostCode from T_BD_POSTCODE where FPOSTCODE=@PostCode ";
                        var postCodeModel = conn.QueryFirstOrDefault<PostCodeModel>(strInsertSql, new
                        {
                            PostCode = wayBillModel.Postcode
                        }, tran);

                        if (postCodeModel == null || string.IsNullOrWhiteSpace(postCodeModel.PostCode))
                        {
                            throw new Exception("传入的邮编不匹配，请检查");
                        }
                    }

                    #endregion

                    #region 创建运单时查询客户的业务员编号
                    // Looks up the customer's salesperson when the model has none. One tenant
                    // always does the lookup, and there a customer without a salesperson is
                    // rejected even when the model already carries a SalerId.
                    if (wayBillModel.CustomerId != null && wayBillModel.CustomerId > 0 && (wayBillModel.SalerId == null || wayBillModel.SalerId <= 0 || userSession.LoginCompany == "集豹"))
                    {
                        strInsertSql = $@"select FSALEERID as SalerId from T_BD_CUSTOMER where FID=@CustomerId;";
                        string salerId = conn.QueryFirstOrDefault<string>(strInsertSql, new
                        {
                            CustomerId = wayBillModel.CustomerId
                        }, tran);

                        if (string.IsNullOrWhiteSpace(salerId) && (wayBillModel.SalerId == null || wayBillModel.SalerId <= 0 || userSession.LoginCompany == "集豹"))
                        {
                            throw new Exception(string.Format(@"所选客户没有销售员，请设置客户的业务员再下单", ""));
                        }
                        else if (!string.IsNullOrWhiteSpace(salerId))
                        {
                            // A salesperson found on the customer replaces the model's SalerId.
                            // The stored string is converted with Convert.ToInt32.
                            wayBillModel.SalerId = Convert.ToInt32(salerId);

                        }
                    }
                    #endregion 

                    #region 创建运单时查询客户的公司编号

                    // For all but the three excluded tenants, the customer's stored company
                    // replaces CompanyId, and a customer with no company stops the add.
                    if (wayBillModel.CustomerId != null && wayBillModel.CustomerId > 0 &&
                        userSession.LoginCompany != "闽菲"
                        && userSession.LoginCompany != "ENT" && userSession.LoginCompany != "银合"
                        )
                    {
                        strInsertSql = $@"select FCOMPANY as Company from T_BD_CUSTOMER where FID=@CustomerId;";
                        string salerId = conn.QueryFirstOrDefault<string>(strInsertSql, new
                        {
                            CustomerId = wayBillModel.CustomerId
                        }, tran);

                        if (string.IsNullOrWhiteSpace(salerId) )
                        {
                            throw new Exception(string.Format(@"所选客户没有销售员，请设置客户的公司再下单", ""));
                        }
                        else 
                        {
                            wayBillModel.CompanyId = Convert.ToInt32(salerId);
                        }
                    }
                    #endregion

                    #region 闽菲 创建运单时查询唛头的收货信息
                    if (wayBillModel.CustomerId != null && wayBillModel.CustomerId > 0)
                    {
                        // For this tenant a blank consignee is filled from the customer's first
                        // shipping mark: contact, phone, postcode and address always, state and
                        // city only when non-blank. Nothing is copied unless that first mark
                        // belongs to the same customer.
                        if (userSession.LoginCompany == "闽菲" && string.IsNullOrWhiteSpace(wayBillModel.Consignees))
                        {
                            ShippingMarksModel shippingMarksModel = new ShippingMarksModel();
                            shippingMarksModel.CustomerId = wayBillModel.CustomerId;
                            List<ShippingMarksModel> shippingMarkList = QueryShippingMarks(shippingMarksModel, null);
                            if (shippingMarkList != null && shippingMarkList.Count > 0)
                            {
                                if (shippingMarkList[0].CustomerId == wayBillModel.CustomerId)
                                {
                                    wayBillModel.Consignees = shippingMarkList[0].ShipToContact;
                                    wayBillModel.Tel = shippingMarkList[0].ShipToTel;
                                    wayBillModel.Postcode = shippingMarkList[0].ShipToPostCode;
                                    wayBillModel.Address = shippingMarkList[0].ShipToAddr;
                                    if (!string.IsNullOrWhiteSpace(shippingMarkList[0].ShipToState))
                                        wayBillModel.State = shippingMarkList[0].ShipToState;
                                    if (!string.IsNullOrWhiteSpace(shippingMarkList[0].ShipToCity))
                                        wayBillModel.City = shippingMarkList[0].ShipToCity;
                                }
                            }
                        }
                    }

                    #endregion

                    // Forecast waybills get no storage date; every other status gets the current
                    // local time as a string.
                    if (wayBillModel.Status != WayBillStatus.Forecast) wayBillModel.StorageDate = DateTime.Now.ToString();

                    //检测当前国家的省和城市是否有设置代码
                    wayBillModel = CheckedWaybill(wayBillModel, userSession);

                    // A channel is mandatory except for the tenants handled in the first two
                    // branches. One of those only fills in shipping method id 16 when no method is
                    // set.
                    if (wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId <= 0)
                    {
                        if (userSession.LoginCompany == "顺意达" || userSession.LoginCompany == "亚泽")
                        {
                            //随意令出货渠道为非必选项
                        }
                        else if (userSession.LoginCompany == "东马")
                        {
                            if (wayBillModel.ShippingMethodId == null || wayBillModel.ShippingMethodId <= 0)
                            {
                                wayBillModel.ShippingMethodId = 16;
                            }
                        }
                        else
                        {
                            throw new Exception("请选择出货渠道");
                        }
                    }

                    // Rebuilt from the fully enriched model. Replace acts on every "(", so a
                    // single leading parenthesis such as "(A,B)" becomes "(FID,A,B)", and the
                    // values list gets the pre-generated id in the matching position.
                    formateModel = CommonFunctionHelper.GetSearchFormate(wayBillModel);
                    long result_id = getWaybillId();
                    formateModel.InsertField = formateModel.InsertField.Replace("(", "(FID,");
                    formateModel.InsertValue = formateModel.InsertValue.Replace("(", "(" + result_id + ",");

                    strInsertSql = $@"insert T_SAL_WAYBILL {formateModel.InsertField}
                                                                values {formateModel.InsertValue};SELECT SCOPE_IDENTITY();";

                    // Dapper's Execute returns the affected-row count, not the SCOPE_IDENTITY
                    // value. One inserted row sets result to true and switches iResult to the
                    // pre-generated id, which is then used as the key for every child row.
                    int iResult = conn.Execute(strInsertSql, wayBillModel, tran);
                    result = iResult > 0;
                    if (result) iResult = Convert.ToInt32(result_id);
                    // The create log is written in the same transaction, so it disappears together
                    // with the header if a later step throws before the commit.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = wayBillModel.CreaterId,
                        BillId = iResult,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Create,
                        Contents = $"新增运单{wayBillModel.Id}",
                        JsonData = ""
                    }, conn, tran);
                    logger.Info("AddWayBill新增运单3" + Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModel));
                    #endregion

                    #region 插入子集
                    // Child rows, fees and post-commit work run only when the header insert
                    // succeeded. Otherwise the method falls through and returns false.
                    if (result)
                    {
                        logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModel));
                        //新增运单材积
                        string sqlStr = "";
                        // For this tenant only, the express volume query below is limited to
                        // records whose FEXPRESSTYPE is '大件货'.
                        if (userSession.LoginCompany == "蓝翼")
                        {
                            //兰翼传大件货空运才获取快递
                            sqlStr = " and t1.FEXPRESSTYPE='大件货' ";
                        }
                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                        {
                            // Dapper expands the id list for "in @Ids". An express with several
                            // volume rows in T_SAL_DELIVERYEXPRESS_V produces several items, each
                            // carrying that express's number and goods name.
                            strInsertSql = $@"select t1.FID as ExpressId, t2.FLENGTH as Length,t2.FWIDTH as Width,t2.FHEIGHT as Height
                                                            ,t2.FVOLUME as Volume,t2.FWeight as Weight,t2.FQTY as QTY,t2.FISFULLVOLUME as IsFullVolume 
                                                            ,FExpressNo as ExpressNumber,' ' as WayBillNumber,t1.FGOODSNAME GoodsName
                                                            from T_SAL_DELIVERYEXPRESS t1 
                                                            inner join T_SAL_DELIVERYEXPRESS_V t2 on t1.FID=t2.FEXPRESSID  
                                                            where t1.FID in @Ids {sqlStr}";
                            List<WayBillVolumeModel> resultExpressCollection =
                                conn.Query<WayBillVolumeModel>(strInsertSql, new
                                {
                                    Ids =
                                        wayBillModel.ExpressCollection.Select(i => i.ExpressId)
                                }, tran, true).ToList();

                            if (resultExpressCollection != null && resultExpressCollection.Count > 0)
                            {
                                if (wayBillModel.VolumeCollection == null) wayBillModel.VolumeCollection = new List<WayBillVolumeModel>();

                                foreach (var item in resultExpressCollection)
                                {
                                    //商品名称长度限制
                                    if (item.GoodsName != null && item.GoodsName.Length > 98)
                                    {
                                        item.GoodsName = item.GoodsName.Substring(0, 98);
                                    }

                                    item.WayBillId = iResult;
                                    // 快递进行下单的时候不允许重量为空
                                    if (userSession.LoginCompany == "603" &&
                                         (item.Weight is null || item.Weight <= 0))
                                    {
                                        // 直接抛错
                                        throw new Exception($@"快递{item.ExpressNumber}未录入重量不可下单");
                                    }
                                    if (userSession.LoginCompany == "易时顺" || userSession.LoginCompany == "易喜顺")
                                    {
                                        //易时顺允许材积为空
                                    }
                                    else
                                    {
                                        // The && operator binds tighter than ||. A row is kept
                                        // when all three dimensions are positive, or when this
                                        // tenant has a positive weight, or always for the four
                                        // tenants listed last. For example, dimensions 10, 0 and 5
                                        // are dropped for every other tenant.
                                        if (item.Length > 0 && item.Width > 0 && item.Height > 0
                                            || userSession.LoginCompany == "603" && item.Weight > 0
                                            || userSession.LoginCompany == "艺达" || userSession.LoginCompany == "豪亿"
                                            || userSession.LoginCompany == "派达兴" || userSession.LoginCompany == "瑞速达")
                                        {
                                            wayBillModel.VolumeCollection.Add(item);
                                        }
                                    }
                                }
                            }

                        }
                        // Caller-supplied volume rows and express-derived rows are copied into new
                        // objects. Weight and UnitWeight default to 0, PCS defaults to 1, and
                        // GoodsName is cut to 200 characters.
                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            var volList = wayBillModel.VolumeCollection.Select(item => new WayBillVolumeModel()
                            {
                                WayBillId = iResult,
                                Length = item.Length,
                                Width = item.Width,
                                Height = item.Height,
                                Volume = item.Volume,
                                Weight = item.Weight ?? 0,
                                QTY = item.QTY,
                                IsFullVolume = item.IsFullVolume,
                                ExpressNumber = item.ExpressNumber,
                                WayBillNumber = item.WayBillNumber,
                                GoodsName = string.IsNullOrWhiteSpace(item.GoodsName) || item.GoodsName.Length <= 200
                                    ? item.GoodsName
                                    : item.GoodsName.Substring(0, 200),
                                GoodsEnName = item.GoodsEnName,
                                PCS = item.PCS == null ? 1 : item.PCS,
                                Picture = item.Picture,
                                Remarks = item.Remarks,
                                UnitWeight = item.UnitWeight ?? 0
                            }).ToList();
                            strInsertSql =
                                @"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER,FGoodsName,FGoodsEnName,FPCS,FPicture,FRemarks,FUnitWeight)
                                                            values(@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume,@ExpressNumber,@WayBillNumber,@GoodsName,@GoodsEnName,@PCS,@Picture,@Remarks,@UnitWeight);";
                            logger.Info(strInsertSql + "参数：" + StringUtils.JsonToString(volList));
                            // With a list argument, Dapper runs the insert once per element, all
                            // inside the transaction.
                            conn.Execute(strInsertSql, volList, tran);
                        }

                        if (wayBillModel.CustomsClearanceCollection != null && wayBillModel.CustomsClearanceCollection.Count > 0)
                        {
                            // Only UEN and company name are copied; every clearance row is tied to
                            // the new waybill id.
                            List<CustomsClearanceModel> customList = wayBillModel.CustomsClearanceCollection.Select(
                                item => new CustomsClearanceModel
                                {
                                    WayBillId = iResult,
                                    UEN = item.UEN,
                                    CompanyName = item.CompanyName

                                }).ToList();
                            strInsertSql =
                                @"insert T_SAL_WAYBILL_Q(FWAYBILLID,FUEN,FCOMPANYNAME)
                                                            values(@WayBillId,@UEN,@CompanyName);";
                            conn.Execute(strInsertSql, customList, tran);
                        }

                        logger.Info("AddWayBill新增运单4" + Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModel));

                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                        {
                            //去除重复的快递
                            wayBillModel.ExpressCollection = wayBillModel.ExpressCollection
                                .Where((x, i) =>
                                    wayBillModel.ExpressCollection.FindIndex(z => z.ExpressId == x.ExpressId) ==
                                    i).ToList();
                            strInsertSql =
                                @"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID)
                                                            values(@WayBillId,@ExpressId)";
                            var wayBillExpress = wayBillModel.ExpressCollection.Select(item => new WayBillExpressModel()
                            {
                                WayBillId = iResult,
                                ExpressId = item.ExpressId,
                            }).ToList();

                            // These deduplicated ids drive both the link rows and the status
                            // update that follows.
                            var expressIds = wayBillModel.ExpressCollection.Select(a => a.ExpressId).ToList();
                            conn.Execute(strInsertSql, wayBillExpress, tran);
                            var part = "";
                            //捷腾跟弘丰无需到客户端操作快递提交申请发货，故下单加自动申请发货
                            if ((userSession.LoginCompany == "捷腾" || userSession.LoginCompany == "弘丰") ||
                                (string.IsNullOrWhiteSpace(wayBillModel.IsComplete) == false && wayBillModel.IsComplete == "1"))
                            {
                                part = $",FSTATUS='{ExpressStatus.FinishPacking}'";
                            }

                            conn.Execute($"update T_SAL_DELIVERYEXPRESS set FISORDER=@Status {part} where FID in @Ids;",
                                new
                                {
                                    Status = ExpressStatus.ApplyforShipment,
                                    Ids = expressIds
                                }, tran);

                            // 快递下单明细
                            conn.Execute(@"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY) 
                                            select b.FWAYBILLID,a.FPRODUCTNAME,a.FQTY,a.FUNITPRICE,(a.FUNITPRICE*a.FQTY)as FAmount,c.FId as  FCURRENCYID,1 as FEXCHANGERATE,
                                            'others' as FDeclareEnName ,1 as FOutQTY
                                            from T_BD_CURRENCY c, T_SAL_DELIVERYEXPRESS_P a 
                                            left join T_SAL_WAYBILL_E b on b.FEXPRESSID=A.FEXPRESSID
                                                WHERE b.FWAYBILLID=@Id and c.FNAME='人民币'
                                                            ", new
                                {
                                    Id = iResult
                                }, tran);
                            // Writes one order-placed log per linked express, each carrying the
                            // whole model as JSON. oplist is recreated on every pass, so each call
                            // logs a single entry.
                            foreach (var item in wayBillExpress)
                            {
                                List<OperationLogModel> oplist = new List<OperationLogModel>();
                                oplist.Add(new OperationLogModel()
                                {
                                    UserId = wayBillModel.CreaterId,
                                    BillId = item.ExpressId,
                                    TableName = DBTableName.DeliveryExpress,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = OperationLogType.OrderPlaced,
                                    Contents = $"快递下单到运单{item.WayBillId}",
                                    JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModel),
                                    Remarks = ""
                                });
                                CommonDALHelper.WriteOperateLog_E(oplist, conn, null);
                                logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(oplist));
                            }


                        }
                        // Numbering is generated only in automatic mode. The three tenants named
                        // on this line keep a non-blank caller number; everyone else gets the SQL
                        // built by UpdateWaybillNumberSql, executed in the transaction.
                        if (autoWayBillNumber)
                        {
                            //1.顺意达的追踪单号等于运单号，如果已经存在，则等于实际的追踪单号
                            //亚泽和泛亚的追踪单号只能输入，不允许系统自动生成
                            if ((userSession.LoginCompany == "顺意达" || userSession.LoginCompany == "亚泽" || userSession.LoginCompany == "泛亚") &&
                                !string.IsNullOrWhiteSpace(wayBillModel.Number))
                            {
                                //跳过
                            }
                            else
                            {
                                conn.Execute(UpdateWaybillNumberSql(iResult, userSession, conn, tran, wayBillModel), null, tran);
                            }
                        }

                        if (wayBillModel.DeclareCollection != null && wayBillModel.DeclareCollection.Count > 0)
                        {
                            // Caller-supplied declaration lines are added alongside the ones
                            // copied from express products, field by field and keyed to the new
                            // id.
                            var delList = wayBillModel.DeclareCollection.Select(item => new WayBillDeclareModel
                            {
                                WayBillId = iResult,
                                DeclareName = item.DeclareName,
                                QTY = item.QTY,
                                Price = item.Price,
                                Amount = item.Amount,
                                CurrencyId = item.CurrencyId,
                                ExchangeRate = item.ExchangeRate,
                                DeclareEnName = item.DeclareEnName,
                                OutQTY = item.OutQTY
                            }).ToList();
                            strInsertSql =
                                @"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY)
                                                            values(@WayBillId,@DeclareName,@QTY,@Price,@Amount,@CurrencyId,@ExchangeRate,@DeclareEnName,@OutQTY);";
                            conn.Execute(strInsertSql, delList, tran);
                        }
                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            // Header quantity, weight and volume are recomputed from the volume
                            // rows, and customer volume starts equal to volume. For these tenants
                            // a full-volume row counts as 1, so rows (qty 3, full) and (qty 2, not
                            // full) give 3 instead of 5.
                            if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "正奇" || userSession.LoginCompany == "迦德利")
                            {
                                conn.Execute(@"update t1 set FQTY=ISNULL((select sum(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0),
                                                        FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = iResult }, tran);
                            }
                            else
                            {
                                conn.Execute(@"update t1 set FQTY=ISNULL((select sum(FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0),
                                                        FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = iResult }, tran);
                            }
                        }

                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            // When the customer has a positive addition coefficient and the
                            // shipping method's support number is 'DB', customer volume is scaled
                            // by that percentage. Volume 2 with coefficient 10 gives 2 × 1.1 =
                            // 2.2.
                            conn.Execute(@"update t1 set t1.FCUSTOMERVOLUME=t1.FVOLUME*(1+isnull(t2.FAdditionCoefficient,0)*0.01) 
                            from T_SAL_WAYBILL as t1 
                            left join T_BD_CUSTOMER as t2 on t1.FCUSTOMERID=t2.FID
                            where isnull(t2.FADDITIONCOEFFICIENT,0)>0 and t1.FSHIPPINGMETHODID in
                            (select FID from T_BD_SUPPORTINFO where FNUMBER='DB') and t1.FID=@Id", new
                            { Id = iResult }, tran);
                        }

                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                        {
                            //更新运单自动关联快递状态为已下单
                            conn.Execute(@"update T_SAL_DELIVERYEXPRESS set FISORDER=@Status where FID in @Ids;", new
                            {
                                Status = ExpressStatus.ApplyforShipment,
                                Ids = wayBillModel.ExpressCollection.Select(i => i.ExpressId).ToList()
                            }, tran);
                        }

                        // If the header still has no salesperson, it takes the customer's
                        // FSALEERID when that value is positive.
                        conn.Execute(@"update t1 set FSALERID=(select isnull(FSALEERID,0) as FSALERID from T_BD_CUSTOMER t2 where FID= t1.FCUSTOMERID and isnull(FSALEERID,0)>0 )
                                            from T_SAL_WAYBILL t1 
                                            where isnull(FSALERID,0)<1 and isnull(FCUSTOMERID,0)>0 and t1.FID=@Id
                                                         ", new { Id = iResult }, tran);

                        #region 加载保险服务信息、商品保险费
                        // Insurance cost is the goods nature's Code multiplied by the declared
                        // value: Code "0.003" and value 1000 give 3. SingleOrDefault throws if two
                        // goods natures share the same id.
                        if ((userSession.LoginCompany == "艺达" || userSession.LoginCompany == "蓝鲸灵") && wayBillModel.IsInsurance == "1" && wayBillModel.TotalDeclaredValue > 0)
                        {
                            SupportInfoModel s = new SupportInfoModel();
                            s.ForbidStatus = "0";
                            s.SupportInfoTypeId = 4;
                            var goodsNatures = CommonDALHelper.QuerySupportInfo(s, userSession);
                            if (goodsNatures.Count > 0)
                            {
                                var goodsNature = goodsNatures.Where(a => a.Id == wayBillModel.GoodsNatureId).SingleOrDefault();
                                if (goodsNature != null)
                                {

                                    if (ToolClass.Transformation.ToDecimal(goodsNature.Code) > 0)
                                    {
                                        wayBillModel.InsuranceCost = ToolClass.Transformation.ToDecimal(goodsNature.Code) * wayBillModel.TotalDeclaredValue;
                                    }
                                }
                            }
                        }
                        #endregion
                        // The model only gets its id here, so the fee, one-click, post-commit and
                        // file steps below all read the new id from wayBillModel.Id.
                        wayBillModel.Id = iResult;


                        //重新计算关税
                        if (userSession.LoginCompany == "Exteam" && wayBillModel.ExpressCollection != null)
                        {
                            // Sums the clearance fees of the linked express records into the model
                            // before fees are added. Sum skips nulls, so [10, null, 5] gives 15.
                            var strExpIds = string.Join(",", wayBillModel.ExpressCollection
                           .Where(x => x.ExpressId != null)
                           .Select(x => x.ExpressId));
                            var ss = $@"
                                    select FCustomsClearanceFee 
                                    FROM T_SAL_DELIVERYEXPRESS 
                                    WHERE FID IN({strExpIds})
                                  ";
                            var qwes = string.IsNullOrEmpty(strExpIds) ? new List<decimal?>() : conn.Query<decimal?>(ss, null, tran, true).ToList();
                            if (qwes.Count > 0)
                            {
                                wayBillModel.CustomsClearanceFee = qwes.Sum();

                            }
                        }
                        // Fee rows are written in the same transaction, and a false result throws
                        // so that nothing from this add is committed.
                        bool operationResult = AddWaybillFee(wayBillModel, tran, conn, userSession);
                        if (!operationResult)
                        {
                            throw new Exception("添加运单运费信息失败");
                        }

                        // 一键代发调用物流商接口
                        if (wayBillModel.OrderType == "一键代发" && wayBillModel.ChannelSupplierId != null)
                        {
                           // One-click orders need a resolvable supplier. Only a supplier numbered
                           // "DHL" triggers a shipment call, made inside the transaction with the
                           // pre-generated id; any other supplier does nothing here.
                           var channelSupplier = CommonDALHelper.QuerySupportInfo(new SupportInfoModel() { Id = wayBillModel.ChannelSupplierId }, userSession)?.FirstOrDefault();

                            if (channelSupplier == null)
                            {
                                throw new Exception("运单已保存成功,但物流商渠道异常,请联系相关人员");
                            }
                            switch (channelSupplier.Number)
                            {
                                case "DHL":
                                    DHLDALHelper.BatchCreateShipment(new JunChuanWayBillModel { Id = result_id }, userSession, conn, tran);

                                    break;


                            }
                        }

                        #region 提交事务并释放事务变量，否则接下来的逻辑出现异常后没有提交事务且事务没有释放，导致检索SQL死锁.

                        // Everything above becomes durable here. Later exceptions still reach the
                        // caller, but the waybill and its child rows stay saved.
                        tran.Commit();

                        // These follow-up steps run after the commit and receive only the id or
                        // the model, not the transaction.
                        if (userSession.LoginCompany == "EMS")
                            GouZoonDALHelper.CreateLogisticOrder(wayBillModel, userSession);
                        UpdateSubOrder(iResult, userSession);
                        InsertWayBillStatistics(iResult);

                        //更新运单统计表
                        UpdateWayBillStatistics(iResult);

                        // By De Morgan's law, the first part is true when LoginCompany is one of
                        // the seven listed names; the last tenant is added by the trailing OR.
                        if (!(userSession.LoginCompany != "闽菲" && userSession.LoginCompany != "华顺国际" &&
                              userSession.LoginCompany != "伦凯" && userSession.LoginCompany != "八通" &&
                              userSession.LoginCompany != "威达"
                             && userSession.LoginCompany != "Exteam" &&
                              userSession.LoginCompany != "弘丰马来") || userSession.LoginCompany == "德羽")       //德羽新增添加商品名
                        {
                            UpdateWayBillGoodsName(iResult);
                        }
                        // NotArrived waybills get no initial track. Forecast waybills get the
                        // "EIBF" support entry, and every other status gets "YDRK".
                        if (wayBillModel.Status != WayBillStatus.NotArrived)
                        {
                            //预约单的运单状态应该为“运单创建”，并自动生成一条支持轨迹记录“预约单”的记录
                            SupportInfoModel item = new SupportInfoModel();
                            if (!string.IsNullOrWhiteSpace(wayBillModel.Status) &&
                                wayBillModel.Status == WayBillStatus.Forecast)
                            {
                                item = CommonCache.GetSupportInfoBySupportInfoNumber("EIBF");
                            }
                            else
                            {
                                item = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
                            }

                            TrackDALHelper.AddWayBillTrack(
                                new SupportTrackModel()
                                {
                                    WayBillId = iResult,
                                    TrackId = item.Id,
                                    Token = wayBillModel.Token
                                }, userSession);
                        }

                        //如果单号存在特殊字符 F,那么标记就不需要做处理
                        wayBillModel.Marks = appendWaybillNO2Mark(wayBillModel.Marks, wayBillModel.Id, true);

                        #region 签收图片
                        if (userSession.LoginCompany == "德羽")
                        {
                            // For this tenant, the existing waybill file rows of this type are
                            // deleted and then one row per sign-for image is inserted, so the
                            // stored set matches the collection.
                            if (wayBillModel.SignForCollection.Count > 0)
                            {
                                List<object> delList = new List<object>();
                                foreach (var item in wayBillModel.SignForCollection)
                                {
                                    var InsertModel = new
                                    {
                                        WaybillId = wayBillModel.Id,
                                        ImageUri = item.fileUrl,
                                        TYPE = "WayBillFile",
                                        FORTABLE = "T_SAL_WAYBILL"
                                    };
                                    delList.Add(InsertModel);
                                }
                                strInsertSql = $@"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_SAL_WAYBILL' and TYPE = @Type  ;";
                                conn.Execute(strInsertSql, new
                                {
                                    Number = wayBillModel.Id,
                                    Type = "WayBillFile"
                                }, tran);
                                strInsertSql = "insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@WaybillId,@ImageUri,@TYPE,@FORTABLE);";
                                int insertResult = conn.Execute(strInsertSql, delList, tran);
                            }
                        }
                        #endregion

                        #endregion
                    }

                    #endregion


                }
                // Runs after the connection has been disposed. For this tenant the port's support
                // number is prepended to FNumber, with single quotes doubled, so support number
                // "CN" and FNumber "123" give "CN123".
                if (userSession.LoginCompany == "GXD")
                {
                    var portid = wayBillModel.PortId;
                    if (portid != null && portid != 0)
                    {
                        SupportInfoModel supportInfoModel = new SupportInfoModel() { Id = portid };

                        SupportInfoModel supportTemp = CommonDALHelper.QuerySupportInfo(supportInfoModel, userSession).FirstOrDefault();

                        if (supportTemp != null && supportTemp.Number != null)
                        {
                            string strSql3 = $@"UPdate  T_SAL_WAYBILL set FNumber= '{supportTemp.Number.Replace("'", "''")}'+FNumber  where FID={wayBillModel.Id} ;";
                            ToolClass.SqlHelper.ExecuteSQL(strSql3);
                        }

                    }
                }




                
            }
            catch (Exception ex)
            {

                // The exception is logged and rethrown, so callers see the failure instead of a
                // false result.
                logger.Error(ex.Message, ex);
                throw ex;//不能直接返回布尔类.
            }

            // Returns true only after the header insert and every step that follows have completed
            // without throwing.
            return result;
        }

        #endregion
    }
}
