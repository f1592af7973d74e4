/*
 * Creates a new waybill from operator input and returns its id. The model is first normalised and
 * enriched by rules keyed on the session's LoginCompany: intercept checks, goods names, customer
 * and salesperson lookup by shipping mark, status defaults and channel matching. One SqlConnection
 * and transaction then carry the main insert, the volume, express, declaration and photo child
 * rows, number generation, total recalculation and fee creation, ending in Commit. Later steps run
 * after the commit and outside the transaction: sub-order and goods-name updates, the track entry,
 * in-stock push messages, statistics, and a port prefix or status update done through
 * ToolClass.SqlHelper. Fee fields are held in locals while the row is inserted and put back before
 * AddWaybillFee.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单业务控制类
    /// </summary>
    public partial class WayBillDALHelper
    {
        #region 操作员开单

        /// <summary>
        /// 操作员开单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static long AddWayBillByOperator(UserSession userSession, WayBillModel wayBillModel)
        {
            // Holds the new waybill id once the insert has run. Every child insert, log entry and
            // post-commit step uses it as the waybill key. It is an int, and it is widened to long
            // on return.
            var iResult = -1;
            // Set only when the customer-sales lookup by mark succeeds, to that match's
            // ShortCompanyName. It is read again near the end, where a value of "ST" sets the
            // Company on one login company's in-stock push.
            string marks = "";
            // Assigned once the connection is open. Every write inside the using block passes it,
            // so those writes commit together at Commit. If an exception leaves the block first,
            // disposing the connection rolls them back.
            IDbTransaction tran = null;
            // Strips carriage returns, line feeds and tabs before trimming, so " AB\r\nC12\t "
            // becomes "ABC12". A null or empty Marks is left unchanged. The value is uppercased
            // later, inside the mark block.
            wayBillModel.Marks = !string.IsNullOrEmpty(wayBillModel.Marks) ? wayBillModel.Marks.Replace("\r", "").Replace("\n", "").Replace("\t", "").Trim() : wayBillModel.Marks;
            // Logs the request as received. Only the mark cleanup above has been applied at this
            // point, which makes this entry the reference for what the caller actually sent.
            logger.Info("操作员开单，接收到的参数;" + Library.StringUtils.JsonToString(wayBillModel));
            try
            {
                // Stays 0 until getWaybillId supplies the explicit FID just before the insert
                // statement is built.
                long waybillId = 0L;

                #region 拦截无法下单的运单

                // For the two login companies named here, a waybill whose Number appears in the
                // intercept table is refused before anything is written. The number is embedded as
                // a literal with single quotes doubled. A null Number is treated as "".
                if (userSession.LoginCompany == "东马" || userSession.LoginCompany == "菲律宾测试")
                {
                    string sqlStr = string.Format(@"SELECT FWaybillNumber as WaybillNumber,FREASON as Reason
                         FROM T_SAL_WAYBILL_Intercept
                         WHERE  FWaybillNumber = '{0}'", (wayBillModel.Number ?? "").Replace("'", "''"));
                    // Tables[0] is the single result set of the SELECT. An empty table means the
                    // number is not intercepted.
                    DataTable resultDt = ToolClass.SqlHelper.Query(sqlStr).Tables[0];
                    if (resultDt.Rows.Count > 0)
                    {
                        string Number = resultDt.Rows[0]["WaybillNumber"].ToString();
                        string Reason = resultDt.Rows[0]["Reason"].ToString();
                        // The exception carries the stored reason, so the operator sees why the
                        // number is blocked. A matched row with an empty number column does not
                        // block.
                        if (!string.IsNullOrEmpty(Number))
                        {
                            throw new Exception("此运单已被拦截，拦截原因:" + Reason);
                        }
                    }
                }


                #endregion

                #region 货物名称和货物属性处理

                // For one login company, the header goods name is rebuilt from the volume lines.
                // The first three non-blank line names are joined with commas, so lines "A", "",
                // "B", "C", "D" give "A,B,C". GoodsNatureId becomes the first line's nature that
                // has a value, or null if no line has one.
                if (userSession.LoginCompany == "顺意达" && wayBillModel.VolumeCollection != null)
                {
                    //写死报关时货物名称至多3行
                    wayBillModel.GoodsName = string.Join(",", wayBillModel.VolumeCollection.Where(x => !string.IsNullOrWhiteSpace(x.GoodsName)).Take(3).Select(x => x.GoodsName));
                    //写死运单中货物属性为第一行的值
                    wayBillModel.GoodsNatureId = wayBillModel.VolumeCollection.FirstOrDefault(x => x.Goodsnature.HasValue)?.Goodsnature;
                }

                #endregion

                #region 货物名称为空的时候 自动翻译货物名称

                // For one login company only, an empty English goods name is filled by translating
                // the Chinese goods name (zh-CHS to en). Nothing is translated when both names are
                // empty, or when an English name was supplied.
                if (userSession.LoginCompany == "六象")
                {
                    if (string.IsNullOrEmpty(wayBillModel.GoodsEnName))
                    {
                        if (!string.IsNullOrEmpty(wayBillModel.GoodsName))
                        {
                            wayBillModel.GoodsEnName = CommonFunctionDALHelper.Translate(wayBillModel.GoodsName, "zh-CHS", "en");
                        }
                    }
                }

                #endregion

                #region 代理公司，客户选择确定了操作公司

                // For one login company, a chosen customer decides the operating company. The
                // customer's FCOMPANY replaces CompanyId. A missing customer row throws, and
                // long.Parse throws if the stored value is not a number.
                if ((wayBillModel.CustomerId ?? 0) > 0 && userSession.LoginCompany == "蓝翼")
                {
                    string sql = "select FCOMPANY from T_BD_CUSTOMER where FID =";
                    sql += wayBillModel.CustomerId;
                    var dt = ToolClass.SqlHelper.Query(sql).Tables[0];
                    if (dt.Rows.Count == 0)
                    {
                        throw new Exception("该客户没有公司ID");
                    }
                    string strFCOMPANY = dt.Rows[0]["FCOMPANY"].ToString();
                    // The values are compared as strings. For example, FCOMPANY "12" with
                    // CompanyId null gives "12" != null, so CompanyId becomes 12. An equal value
                    // is left as it is.
                    if (strFCOMPANY != wayBillModel.CompanyId?.ToString())
                    {
                        wayBillModel.CompanyId = long.Parse(strFCOMPANY);
                    }
                }

                #endregion

                #region 下单时唛头不为空的情况

                // Everything up to the fee section runs only when a mark was entered. The mark is
                // resolved here to customer, salesperson and ship-to data, using a rule per login
                // company.
                if (!string.IsNullOrWhiteSpace(wayBillModel.Marks))
                {
                    #region 传统运单

                    // Uppercasing here means every later lookup, and the AFU/WIN/ZQ0 substring
                    // test, sees the mark in one consistent case.
                    wayBillModel.Marks = wayBillModel.Marks.Trim().ToUpper();

                    if (wayBillModel.OrderType == "传统运单")
                    {
                        // For one login company with no customer, a traditional order's mark must
                        // match exactly one shipping-mark record. That record fills customer,
                        // address, consignee, postcode and phone. Zero or several matches throw.
                        if ((userSession.LoginCompany == "ETA") && ((wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1)))
                        {
                            //根据唛头拿到客户的地址
                            var shippingResult = QueryShippingMarks(new ShippingMarksModel() { Number = wayBillModel.Marks }, userSession, false, true);
                            if (shippingResult != null && shippingResult.Count==1)
                            {
                                wayBillModel.CustomerId = shippingResult[0].CustomerId;
                                wayBillModel.Address = shippingResult[0].ShipToAddr;
                                wayBillModel.Consignees = shippingResult[0].ShipToContact;
                                wayBillModel.Postcode = shippingResult[0].ShipToPostCode;
                                wayBillModel.Tel = shippingResult[0].ShipToTel;
                            }
                            else
                            {
                                throw new Exception(string.Format("唛头{0}未关联客户，请输入有关联客户的唛头",wayBillModel.Marks));
                            }
                        }
                        // This runs for every login company on this order type. A result of 1
                        // marks a consolidation customer, who may not create this type of waybill.
                        long b = CheckCustomerByMarks(wayBillModel.Marks);
                        if (b == 1L)
                        {
                            throw new Exception("集运客户不可创建传统运单");
                        }
                    }
                    #endregion

                    #region 校验唛头规则
                    // For one login company, the mark format is validated only while no customer
                    // is set yet.
                    if ((userSession.LoginCompany == "WQ") && ((wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1)))
                    {
                        CheckWayBillMarks_WQ(wayBillModel.Marks);
                    }
                    #endregion

                    #region
                    if (userSession.LoginCompany == "骐盛" && !string.IsNullOrWhiteSpace(wayBillModel.Marks))
                    {
                        // The check receives the whole model as well as the session, so it may
                        // adjust or reject the model as a whole.
                        CheckWayBillMarksComplete(userSession, wayBillModel);
                    }
                    #endregion

                    #region 根据唛头拿到客户的地址
                    // For one login company, the first record matching the mark wins whenever any
                    // record matches. It overwrites customer, salesperson, address, city,
                    // consignee, postcode and phone, even if the caller supplied them.
                    if (userSession.LoginCompany == "Exteam")
                    {
                        var shippinglist = QueryShippingMarks(new ShippingMarksModel() { Number = wayBillModel.Marks }, userSession, false, true);
                        if (shippinglist != null && shippinglist.Count > 0)
                        {
                            wayBillModel.CustomerId = shippinglist[0].CustomerId;
                            wayBillModel.SalerId = shippinglist[0].SaleerId;
                            wayBillModel.Address = shippinglist[0].ShipToAddr;
                            wayBillModel.City = shippinglist[0].ShipToCity;
                            wayBillModel.Consignees = shippinglist[0].ShipToContact;
                            wayBillModel.Postcode = shippinglist[0].ShipToPostCode;
                            wayBillModel.Tel = shippinglist[0].ShipToTel;
                        }
                    }
                    #endregion

                    #region 不存在唛头关联客户，根据唛头查询客户ID然后反写到运单

                    // Runs for login companies not in this list, and only while the salesperson or
                    // the customer is still missing. The first attempt treats the mark as a
                    // shipping-mark number through QueryCustomerSales. If that finds nothing, the
                    // mark is retried as a customer number. The first match fills CustomerId and
                    // SalerId.
                    if (!(userSession.LoginCompany == "ENT" ||
                        userSession.LoginCompany == "亚泽" ||
                        userSession.LoginCompany == "正奇" ||
                        userSession.LoginCompany == "银合" ||
                        userSession.LoginCompany == "ETA" ||
                        userSession.LoginCompany == "凯普" ||
                        userSession.LoginCompany == "德羽" ||
                        userSession.LoginCompany == "志通" ||
                        userSession.LoginCompany == "飞鸟" ||
                        userSession.LoginCompany == "中运" ||
                        userSession.LoginCompany == "威达" ||
                        userSession.LoginCompany == "Exteam" ||
                        userSession.LoginCompany == "泛亚" ||
                        userSession.LoginCompany == "松树" ||
                        userSession.LoginCompany == "WQ" ||
                        userSession.LoginCompany == "六象" ||
                        userSession.LoginCompany == "东马") &&
                        (wayBillModel.SalerId == null || wayBillModel.SalerId < 1 || (wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1)))
                    {
                        #region 部分公司不需要走这边
                        ShippingMarksModel shippingMarks = new ShippingMarksModel();
                        shippingMarks.Number = wayBillModel.Marks;
                        // This is the only path that sets the local marks value, which is
                        // consulted after the commit for one login company's in-stock push.
                        var listShipps = QueryCustomerSales(shippingMarks, null);

                        if (listShipps != null && listShipps.Count > 0)
                        {
                            wayBillModel.CustomerId = listShipps[0].CustomerId;
                            wayBillModel.SalerId = listShipps[0].SaleerId;
                            marks = listShipps[0].ShortCompanyName;
                        }
                        else
                        {
                            // Number is cleared so the second query filters by CustomerNumber
                            // alone, not by both values together.
                            shippingMarks.Number = null;
                            shippingMarks.CustomerNumber = wayBillModel.Marks;
                            var listSpeed = QueryShippingMarks(shippingMarks, null, false, true);
                            if (listSpeed != null && listSpeed.Count > 0)
                            {
                                wayBillModel.CustomerId = listSpeed[0].CustomerId;
                                wayBillModel.SalerId = listSpeed[0].SaleerId;
                            }
                        }
                        #endregion
                    }
                    #endregion

                    // This second log shows the model after all mark-based enrichment, so it can
                    // be compared with the first log entry.
                    logger.Info("查询唛头后" + Library.StringUtils.JsonToString(wayBillModel));

                    #region 将唛头存为入仓单号
                    if (userSession.LoginCompany == "大马物流")
                    {
                        // For one login company, the uppercased mark replaces any Number sent by
                        // the caller. The inbound-number checks later in the method therefore see
                        // the mark.
                        wayBillModel.Number = wayBillModel.Marks;
                    }
                    #endregion

                    #region 唛头包含AFU,WIN,ZQ0时 保存下单客户为公司账号默认的

                    // For one login company with no customer, a mark containing AFU, WIN or ZQ0
                    // anywhere selects a customer by the mark's first three characters. For
                    // example, "WIN123" looks up customer number "WIN". The customer stays unset
                    // if nothing is found.
                    if (userSession.LoginCompany == "威达" && wayBillModel.Marks.Length >= 3 && (wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1))
                    {
                        if (wayBillModel.Marks.IndexOf("AFU") > -1 || wayBillModel.Marks.IndexOf("WIN") > -1 || wayBillModel.Marks.IndexOf("ZQ0") > -1)
                        {
                            var model = CustomerDALHelper.QueryCustomerNumber(new CustomerModel() { Number = wayBillModel.Marks.Substring(0, 3) }, userSession).FirstOrDefault();
                            if (model != null)
                            {
                                wayBillModel.CustomerId = model.Id;
                            }
                        }
                    }
                    #endregion
                }
                #endregion

                #region 冻干费 保险费 清关费处理
                // Fumigation, insurance and customs fees are copied into locals, with null
                // becoming 0. They are then nulled on the model so the generic insert does not
                // write them. After the insert, each one is restored only if greater than zero,
                // before AddWaybillFee reads them.
                decimal decFumigationCost = wayBillModel.FumigationCost.HasValue ? Convert.ToDecimal(wayBillModel.FumigationCost) : 0;
                decimal decInsuranceCost = wayBillModel.InsuranceCost.HasValue ? Convert.ToDecimal(wayBillModel.InsuranceCost) : 0;
                decimal decCustomsClearanceFee = wayBillModel.CustomsClearanceFee.HasValue ? Convert.ToDecimal(wayBillModel.CustomsClearanceFee) : 0;
                wayBillModel.FumigationCost = null;
                wayBillModel.InsuranceCost = null;
                wayBillModel.CustomsClearanceFee = null;
                #endregion

                #region 公共处理部分，在上面的用户和唛头之后得到的信息处理

                #region  入仓单号去空格并转为大写
                //唛头一般为全大写，客户发过来的入仓单号是未处理的，在此统一处理成大写 
                if (userSession.LoginCompany == "凯普" ||
                    userSession.LoginCompany == "亚泽" ||
                    userSession.LoginCompany == "捷腾" ||
                    userSession.LoginCompany == "正奇" ||
                    userSession.LoginCompany == "八通" ||
                    userSession.LoginCompany == "弘丰马来" ||
                    userSession.LoginCompany == "德羽" ||
                    userSession.LoginCompany == "ETA")
                {
                    // For the listed login companies, a null or blank inbound number becomes ""
                    // and is then trimmed and uppercased, so " ab12 " becomes "AB12". This keeps
                    // it comparable with the uppercased marks.
                    if (string.IsNullOrWhiteSpace(wayBillModel.Number)) wayBillModel.Number = "";
                    wayBillModel.Number = wayBillModel.Number.Trim().ToUpper();
                }
                #endregion

                #region 入仓单号是否已存在校验
                if (userSession.LoginCompany == "德羽" || userSession.LoginCompany == "弘丰马来" || userSession.LoginCompany == "八通")
                {
                    // For three login companies, any existing waybill with the same inbound number
                    // rejects the order. This check runs even when the number is empty.
                    V_WayBillModel wayBillModel1 = QueryWayBillDetailByNumber(wayBillModel.Number, null);
                    if (wayBillModel1 != null)
                    {
                        throw new Exception("入仓单号已存在");
                    }
                }

                #endregion

                #region 单号是否已存在校验
                //入仓单号不能重复 这里做校验
                if ((userSession.LoginCompany == "亚泽" || userSession.LoginCompany == "六象" || userSession.LoginCompany == "三达" || userSession.LoginCompany == "泛亚") && !string.IsNullOrEmpty(wayBillModel.Number))
                {
                    // For four login companies, the same duplicate test runs, but only when a
                    // number was supplied. A blank number is allowed through here.
                    var number = QueryWayBillDetailByNumber(wayBillModel.Number, null);
                    if (number != null)
                    {
                        throw new Exception("单号已存在");
                    }
                }
                #endregion

                #region 空运运输方式必须选择
                // Every order needs a positive ShippingMethodId, because the support-info lookup
                // and channel matching below depend on it.
                if (wayBillModel.ShippingMethodId == null || wayBillModel.ShippingMethodId <= 0)
                {
                    throw new Exception("请选择运输方式");
                }
                #endregion

                #region 获取运输方式
                //当运输方式是海运小包时下单后直接修改状态为”待装柜“ 
                SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(wayBillModel.ShippingMethodId));
                // For the small-parcel shipping method, matched by name or by either number code,
                // a missing status defaults to WaitCabinet. Four login companies use WaitSip
                // instead. One login company is excluded from this default.
                if ((supportInfoModel.Name == "海运小包" || supportInfoModel.Number == "LYXB" || supportInfoModel.Number == "XB") && string.IsNullOrWhiteSpace(wayBillModel.Status) && userSession.LoginCompany != "大马物流")
                {
                    wayBillModel.Status = WayBillStatus.WaitCabinet;
                    if (userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "鑫成" || userSession.LoginCompany== "顺途" || userSession.LoginCompany == "东马")//部分公司小包下单时直接进入海外仓库,不再是 待装柜
                    {
                        wayBillModel.Status = WayBillStatus.WaitSip;
                    }
                }
                #endregion

                #region 状态处理
                //没有并单号的运单如果没有传状态过来，自动给待入仓状态
                if (string.IsNullOrEmpty(wayBillModel.CombineNO) && string.IsNullOrWhiteSpace(wayBillModel.Status))
                {
                    // Any waybill still without a status and without a combine number becomes
                    // WaitSip. The two rules after this one ignore the status already set: one
                    // login company always gets WaitMeasured, and another gets Forecast when the
                    // session's PostName is blank.
                    wayBillModel.Status = WayBillStatus.WaitSip;
                }
                //单号不确定的时候给待测量状态 在打印差额面单时用此状态进行控制
                if (userSession.LoginCompany == "启顺")
                {
                    wayBillModel.Status = WayBillStatus.WaitMeasured;
                }
                //部分公司业务暂时是没有预报的 先做特殊处理
                if (userSession.LoginCompany == "诚邦" && string.IsNullOrWhiteSpace(userSession.PostName))
                {
                    wayBillModel.Status = WayBillStatus.Forecast;
                }
                #endregion

                #region 操作公司处理
                // An operating company not set by the caller or by the customer lookup falls back
                // to the session's company.
                if (wayBillModel.CompanyId == null || wayBillModel.CompanyId <= 0) wayBillModel.CompanyId = userSession.Company;
                #endregion

                #region 自动识别渠道
                //根据输入的唛头和客户和最新的运输方式尝试自动识别运输渠道
                wayBillModel = AutomaticRecodeShippingChannel(wayBillModel, userSession);
                #endregion

                #region 获取仓库ID
                // The channel's stock id, or 0 when none is set. It is only an input to
                // QueryStockId for the two login companies below.
                long channelStockId = !(wayBillModel.STOCKID == null) ? Convert.ToInt32(wayBillModel.STOCKID) : 0;

                if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "正奇")
                {
                    // For two login companies, STOCKID is replaced by the stock chosen from the
                    // session and the channel's stock. Other companies keep the value that channel
                    // recognition set.
                    long stockId = QueryStockId(userSession, channelStockId);
                    wayBillModel.STOCKID = stockId;
                }
                #endregion

                #region 自动寻找渠道
                //根据查询条件自动匹配出渠道  
                if (wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId <= 0)
                {
                    // Runs only when no channel has been chosen. One login company needs both a
                    // method and a port, and takes the first result of the freight channel search.
                    // Every other company with a method queries channels by method and takes the
                    // first match.
                    if (wayBillModel.ShippingMethodId != null && wayBillModel.ShippingMethodId > 0 && wayBillModel.PortId != null && wayBillModel.PortId > 0 && userSession.LoginCompany == "八通")
                    {
                        List<TryFreightResultModel> list = CommonDALHelper.SearchShippingChannel(wayBillModel, userSession);
                        if (list.Count > 0)
                        {
                            wayBillModel.ShippingChannelId = list[0].ChannelId;
                        }
                    }
                    else if (wayBillModel.ShippingMethodId != null && wayBillModel.ShippingMethodId > 0 && userSession.LoginCompany != "八通")
                    {
                        V_ShippingChannelModel item = new V_ShippingChannelModel();
                        item.ShippingMethodId = wayBillModel.ShippingMethodId;
                        if (userSession.LoginCompany == "WQ" || userSession.LoginCompany == "WQ")
                        {
                            // Channels for the login company named here are narrowed by goods
                            // nature when one is set. All other companies filter on the remark
                            // value used for default channels.
                            if (wayBillModel.GoodsNatureId != null && wayBillModel.GoodsNatureId > 0)
                            {
                                item.GoodsNatureId = wayBillModel.GoodsNatureId;
                            }
                        }
                        else
                        {
                            item.Remark = "默认";
                        }
                        V_ShippingChannelModel result = CommonDALHelper.QueryShippingChannel(item).FirstOrDefault();
                        if (result != null)
                        {
                            wayBillModel.ShippingChannelId = result.Id;
                        }
                    }
                }
                #endregion

                // From here until Commit, all reads and writes use this connection and tran. A
                // throw before Commit therefore discards every row this method inserted.
                using (SqlConnection conn = new SqlConnection(Library.ConfigHelper.GetDBConnectionValue()))
                {
                    // A freshly constructed SqlConnection is closed, so in practice this always
                    // opens it.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();

                    #region 做一个邮编是否符合城市的判断
                    string strSql = "";

                    // Postcode checks run only when a postcode is present. For one login company,
                    // a known postcode must match City against one of three name columns, and an
                    // unknown postcode passes. For another, the postcode must exist in the table.
                    if (!string.IsNullOrWhiteSpace(wayBillModel.Postcode) && !string.IsNullOrWhiteSpace(userSession.LoginCompany))
                    {
                        if (userSession.LoginCompany == "伦凯")
                        {
                            strSql = string.Format(@"select FCityName as  CityName,FCityThName CityThName,FCityEnName CityEnName from T_BD_POSTCODE where FPOSTCODE=@PostCode");
                            var postcodeModel = conn.QueryFirstOrDefault<PostCodeModel>(strSql, new { PostCode = wayBillModel.Postcode }, transaction: tran);
                            var City = wayBillModel.City;
                            // The comparison is exact and case-sensitive. For example, a row with
                            // CityEnName "Bangkok" rejects City "bangkok" unless another name
                            // column equals it.
                            if (postcodeModel != null && postcodeModel.CityName != City && postcodeModel.CityThName != City && postcodeModel.CityEnName != City)
                            {
                                throw new Exception("传入的邮编和城市不匹配，请检查");
                            }
                        }
                        else if (userSession.LoginCompany == "KEC")
                        {
                            strSql = string.Format(@"select FPOSTCODE PostCode from T_BD_POSTCODE where FPOSTCODE=@PostCode ");
                            var postcodeModel = conn.QueryFirstOrDefault<PostCodeModel>(strSql, new { PostCode = wayBillModel.Postcode }, transaction: tran);
                            if (postcodeModel == null || string.IsNullOrWhiteSpace(postcodeModel.PostCode))
                            {
                                throw new Exception("传入的邮编不匹配，请检查");
                            }
                        }
                    }

                    #endregion

                    #region 获取成本渠道单号 
                    // For two login companies, the unused tracking number with the lowest FID for
                    // the channel supplier becomes TrackNO and is marked used in the same
                    // transaction, so a rollback releases it. If no unused number exists, TrackNO
                    // is left untouched.
                    if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "银合" || userSession.LoginCompany == "飞鸟" ))
                    {
                        string strExpressNO = null;
                         strSql = string.Format(@"select top 1 FEXPRESSNO as ExpressNO,FUSED as Used from T_BD_CHANNELNO where FUSED=0 and FSHIPPINGCHANNELID=@ChannelSupplierId
                                                               order by FUSED,FID;");

                        var objBillInfo = conn.QueryFirstOrDefault<dynamic>(strSql, new { ChannelSupplierId = wayBillModel.ChannelSupplierId }, transaction: tran);
                        if (objBillInfo != null)
                        {
                            if (objBillInfo.Used == 1) throw new Exception("成本渠道单号已经用完或者没设置，请检查！");
                            wayBillModel.TrackNO = objBillInfo.ExpressNO;
                            strExpressNO = objBillInfo.ExpressNO;

                            strSql = @"update T_BD_CHANNELNO set FUSED='1',FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FEXPRESSNO=@ExpressNO;";
                            conn.Execute(strSql, new { ModifierId = wayBillModel.CreaterId, ExpressNO = objBillInfo.ExpressNO }, transaction: tran);
                        }

                    }
                    #endregion

                    #region 单号不能重复
                    // Customer order numbers must be unique across all waybills, except for one
                    // login company. Any existing row with the same FCUSTNUMER aborts the order.
                    if (!string.IsNullOrWhiteSpace(wayBillModel.CustNumer) && userSession.LoginCompany != "伦凯")
                    {
                        strSql = string.Format(@"select FID from T_SAL_WAYBILL where FCUSTNUMER=@CustNumer");

                        var count = conn.QueryFirstOrDefault<long?>(strSql, new { CustNumer = wayBillModel.CustNumer }, transaction: tran);
                        if (count != null && count > 0)
                        {
                            throw new Exception($"客户单号{wayBillModel.CustNumer}不可重复插入.");
                        }
                    }
                    #endregion

                    #region 通过客户ID，拿到客户的销售员
                    // A customer without a salesperson is filled from the customer record. A null
                    // customer fails the > 0 test and is skipped. A blank stored salesperson
                    // throws, and the value is converted with Convert.ToInt32.
                    if (wayBillModel.CustomerId > 0 && (wayBillModel.SalerId == null || wayBillModel.SalerId <= 0))
                    {
                        strSql = string.Format("select FSALEERID as SalerId from T_BD_CUSTOMER where FID=@CustomerId;");

                        var count = conn.QueryFirstOrDefault<string>(strSql, new { CustomerId = wayBillModel.CustomerId }, transaction: tran);
                        //反写销售员数据到运单 
                        if (string.IsNullOrWhiteSpace(count))
                        {
                            throw new Exception($"所选客户没有销售员，请设置客户的业务员再下单");
                        }
                        else
                        {
                            wayBillModel.SalerId = Convert.ToInt32(count);
                        }
                    }
                    #endregion

                    #region 对公司的运单插入收货人信息处理
                  
                    //当存在客户时，如果没有收货人信息，就从客户收货信息简报表里面带出来发货人和联系方式
                    if ((wayBillModel.CustomerId ?? 0) > 0)       //客户收货信息需要在直客下单时自动带入 根据客户获取客户收货信息简报表的发货人信息
                    {
                        // For one login company with an empty consignee, the customer's first
                        // shipping-mark record supplies consignee, phone, postcode and address.
                        // State and city are overwritten only when the record's values are not
                        // blank. The record must belong to the same customer.
                        if (userSession.LoginCompany == "闽菲")
                        {
                            if (string.IsNullOrWhiteSpace(wayBillModel.Consignees)) 
                            { 
                                    ShippingMarksModel shippingMarks = new ShippingMarksModel();
                                    shippingMarks.CustomerId = wayBillModel.CustomerId;
                                    var listShipps = QueryShippingMarks(shippingMarks, null, false, true);

                                    if (listShipps != null && listShipps.Count > 0 && listShipps[0].CustomerId == wayBillModel.CustomerId)
                                    {
                                        
                                            wayBillModel.Consignees = listShipps[0].ShipToContact;
                                            wayBillModel.Tel = listShipps[0].ShipToTel;
                                            wayBillModel.Postcode = listShipps[0].ShipToPostCode;
                                            wayBillModel.Address = listShipps[0].ShipToAddr;
                                            if (!string.IsNullOrWhiteSpace(listShipps[0].ShipToState)) wayBillModel.State = listShipps[0].ShipToState;
                                            if (!string.IsNullOrWhiteSpace(listShipps[0].ShipToCity)) wayBillModel.City = listShipps[0].ShipToCity;
                                        
                                    }
                                
                            }
                        }
                        //客户多数是代理，运单收件人电话使用客户电话，方便派送
                        if(userSession.LoginCompany == "六象")
                        {
                            // For one login company, the customer's own phone always replaces Tel,
                            // even when the caller gave a consignee phone.
                            CustomerModel customer = CustomerDALHelper.QueryCustomerNumber(new CustomerModel() { Id = wayBillModel.CustomerId }, userSession).FirstOrDefault();
                            if(customer != null)
                            {
                                wayBillModel.Tel = customer.Tel;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(wayBillModel.Marks))
                    {
                        // For one login company with a mark and no consignee, ship-to details are
                        // copied only when exactly one mark record matches. Several matches leave
                        // the consignee fields as they are.
                        if (userSession.LoginCompany == "ENT")  //自动关联客户无收件人时从唛头带出收件人信息
                        {
                            if (string.IsNullOrWhiteSpace(wayBillModel.Consignees))
                            {
                                ShippingMarksModel shippingMarks = new ShippingMarksModel();
                                shippingMarks.Number = wayBillModel.Marks;

                                var SingListShipps = QueryShippingMarks(shippingMarks, null, false, true);

                                if (SingListShipps != null && SingListShipps.Count > 0)
                                {
                                    if(SingListShipps.Count == 1)
                                    {
                                        wayBillModel.Consignees = SingListShipps[0].ShipToContact;
                                        wayBillModel.Tel = SingListShipps[0].ShipToTel;
                                        wayBillModel.Postcode = SingListShipps[0].ShipToPostCode;
                                        wayBillModel.Address = SingListShipps[0].ShipToAddr;
                                        if (!string.IsNullOrWhiteSpace(SingListShipps[0].ShipToState)) wayBillModel.State = SingListShipps[0].ShipToState;
                                        if (!string.IsNullOrWhiteSpace(SingListShipps[0].ShipToCity)) wayBillModel.City = SingListShipps[0].ShipToCity;
                                    }
                                }
                            }
                        }
                    }

                    #endregion

                    #region 以下公司入仓单号为必填 排除这些公司下单就不检查
                    // Every login company outside this list must supply an inbound number. The
                    // second Trim test adds nothing beyond IsNullOrWhiteSpace.
                    if (!(userSession.LoginCompany == "大马物流" ||
                        userSession.LoginCompany == "亚泽" ||
                        userSession.LoginCompany == "凯普" ||
                        userSession.LoginCompany == "捷腾" ||
                        userSession.LoginCompany == "八通" ||
                        userSession.LoginCompany == "志通" ||
                        userSession.LoginCompany == "六象" ||
                        userSession.LoginCompany == "松树")
                        )
                    {
                        if (string.IsNullOrWhiteSpace(wayBillModel.Number) || string.IsNullOrWhiteSpace(wayBillModel.Number.Trim())) throw new Exception("入仓单号不可为空");
                    }
                    if (userSession.LoginCompany == "诚邦")
                    {
                        if (!string.IsNullOrWhiteSpace(wayBillModel.Number))
                        {
                            // This copy happens after the customer-number uniqueness query above,
                            // so the copied value is not checked against existing waybills.
                            wayBillModel.CustNumer = wayBillModel.Number;
                        }
                    }
                    #endregion

                    #region 运单公共检查部分
                    // The common checks return the model that is used from here on, so any
                    // normalisation they apply reaches the insert.
                    wayBillModel = CheckedWaybill(wayBillModel, userSession);
                    #endregion

                    #region 叉车入库费以运输方式来区分
                    // For one login company, the forklift fee is held aside and cleared on the
                    // model so the insert does not store it. It is restored after the insert when
                    // greater than zero, before AddWaybillFee.
                    long? forkliftFreight = 0l;
                    if (userSession.LoginCompany == "捷腾")
                    {
                        //获取该客户该运输方式的叉车入库费
                        forkliftFreight = wayBillModel.ForkliftFee;
                        //将运费设置为0
                        wayBillModel.ForkliftFee = null;
                    }
                    #endregion

                    #region 正式插入运单部分


                    // Builds the column list and value list from the model's populated properties.
                    // A null result, meaning nothing to insert, throws.
                    SearchFormateModel formate = CommonFunctionHelper.GetSearchFormate<WayBillModel>(wayBillModel);
                    if (formate == null) throw new Exception("插入内容不能为空！");
                    waybillId = getWaybillId();
                    // String.Replace changes every "(" in the text, so this relies on each
                    // generated list containing only its opening parenthesis. For example, with id
                    // 1001, "(FNUMBER,...)" becomes "(FID,FNUMBER,...)" and the values become
                    // "(1001,...)".
                    formate.InsertField = formate.InsertField.Replace("(", "(FID,");
                    formate.InsertValue = formate.InsertValue.Replace("(", "(" + waybillId.ToString() + ",");
                    strSql = String.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", formate.InsertField, formate.InsertValue);

                    // The model supplies the parameter values. The affected-row count returned by
                    // Execute is overwritten on the next line by the generated id.
                    iResult = conn.Execute(strSql, wayBillModel, transaction: tran);
                    // Convert.ToInt32 throws OverflowException for an id above the int range.
                    // Inside the try, that aborts and rolls back the order.
                    iResult = Convert.ToInt32(waybillId);
                    #endregion

                    // The creation log is written on the same connection and transaction, so it
                    // disappears together with the waybill on rollback.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel() { UserId = wayBillModel.CreaterId, BillId = iResult, TableName = DBTableName.WAYBILL, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.Create, Contents = $"操作录单新增运单{wayBillModel.Id}", JsonData = "" }, conn, tran);
                    logger.Info("操作录单新增运单参数" + JsonConvert.SerializeObject(wayBillModel));


                    // All child rows, number generation, fees and the commit happen only for a
                    // positive id.
                    if (iResult > 0)
                    {

                        #region 媒体数据处理 照片数据处理
                        // For one login company, each photo with a non-empty URI becomes one
                        // insert into the image table. Single quotes are doubled, and all the
                        // inserts are sent as a single batch.
                        if (userSession.LoginCompany == "蓝翼")
                        {
                            var WayBillPhoto = wayBillModel.PhotoCollection;
                            if (iResult > 0)
                            {
                                if (WayBillPhoto != null)
                                {
                                    if (WayBillPhoto.Count > 0)
                                    {
                                        string strSqlImages = "";
                                        for (int i = 0; i < WayBillPhoto.Count; i++)
                                        {
                                            var item = WayBillPhoto[i];
                                            if (!string.IsNullOrEmpty(item.ImageUri))
                                                strSqlImages += $"insert  T_SAL_WAYBILL_I select {iResult},'','{item.ImageUri.Replace("'", "''")}','{userSession.UserId}',getdate(),getdate();";
                                        }
                                        if (!string.IsNullOrEmpty(strSqlImages))
                                            conn.Execute(strSqlImages, transaction: tran);
                                    }
                                }
                            }
                        }
                        //单号规则要求按运单ID生成，保证单号唯一
                        if (userSession.LoginCompany == "六象")
                        {
                            // For one login company, a blank number is generated from the new id
                            // by the statement UpdateWaybillNumberSql returns. Null is passed in
                            // place of the model.
                            if (string.IsNullOrWhiteSpace(wayBillModel.Number))
                            {
                                conn.Execute(UpdateWaybillNumberSql(iResult, userSession, conn, tran, null), transaction: tran);
                            }
                        }
                        #endregion

                        #region 统计费用及插入相关表

                        // Statistics for the new id are created here. Only the id is passed, not
                        // the open connection or tran.
                        InsertWayBillStatistics(iResult);
                        #region 明细子表处理，根据下单返回的运单ID插入到明细表里面
                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            // Maps the volume lines to rows for the new waybill. Null weight
                            // becomes 0, null PCS becomes 1, and goods names are cut to 200
                            // characters. UnitWeight falls back to Weight and then to 0, so
                            // UnitWeight null with Weight 2.5 gives 2.5.
                            List<WayBillVolumeModel> volumes = wayBillModel.VolumeCollection.Select(item => new WayBillVolumeModel()
                            {
                                ExpressNumber = item.ExpressNumber,
                                WayBillId = iResult,
                                Length = item.Length,
                                Width = item.Width,
                                Height = item.Height,
                                Volume = item.Volume,
                                Weight = item.Weight == null ? 0 : item.Weight,
                                QTY = item.QTY,
                                IsFullVolume = item.IsFullVolume,
                                //201905309 有些外国语言字符大于200时会报错导致不成功
                                GoodsName = String.IsNullOrWhiteSpace(item.GoodsName) || item.GoodsName.Length <= 200 ? item.GoodsName : item.GoodsName.Substring(0, 200),
                                GoodsEnName = item.GoodsEnName,
                                PCS = item.PCS == null ? 1 : item.PCS,
                                Picture = item.Picture,
                                Remarks = item.Remarks,
                                UnitWeight = item.UnitWeight == null ? item.Weight==null? 0 : item.Weight : item.UnitWeight,
                                Goodsnature = item.Goodsnature,
                            }).ToList();

                            #region 体积计算再次转换(使用取上值三位小数)
                            //体积计算再次转换(使用取上值三位小数)
                            if (userSession.LoginCompany == "东马" || userSession.LoginCompany == "菲律宾测试")
                            {
                                // For two login companies, each line's volume is recomputed as
                                // Length × Width × Height × QTY / 1,000,000, rounded up to three
                                // decimals. For example, 33×27×19×1 = 16929 gives 0.016929, and
                                // Ceiling(16.929)/1000 gives 0.017.
                                foreach (var item in volumes)
                                {
                                    decimal? l = item.Length * item.Width;
                                    decimal? k = l * item.Height;
                                    decimal? i1 = item.QTY;
                                    decimal? j = i1 * k;
                                    decimal values = ToolClass.Transformation.ToDecimal(j);
                                    decimal a = values / 1000000;
                                    var data = Math.Ceiling(a * 1000) / 1000;
                                    item.Volume = data;
                                }
                            }
                            #endregion

                            // Dapper runs this insert once for each element of volumes.
                            conn.Execute(@"insert T_SAL_WAYBILL_V(FExpressNumber,FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FGOODSNAME,FGoodsEnName,FPCS,FPicture,FRemarks,FUnitWeight,FGoodsnature)
                                                            values(@ExpressNumber,@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume,@GoodsName,@GoodsEnName,@PCS,@Picture,@Remarks,@UnitWeight,@Goodsnature)", param: volumes, transaction: tran);
                        }
                        #endregion

                        #region 下单后添加表体
                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                        {
                            //根据expressId去重
                            wayBillModel.ExpressCollection = wayBillModel.ExpressCollection.Where((x, i) => wayBillModel.ExpressCollection.FindIndex(z => z.ExpressId == x.ExpressId) == i).ToList();
                            List<WayBillExpressModel> WayBillExpress = wayBillModel.ExpressCollection.Select(item => new WayBillExpressModel()
                            {
                                WayBillId = iResult,
                                ExpressId = item.ExpressId
                            }).ToList();

                            List<long?> expressIds = wayBillModel.ExpressCollection.Select(a => a.ExpressId).ToList();
                            string strSQL = string.Format("select FEXPRESSNO as ExpressNo  from T_SAL_DELIVERYEXPRESS where FID in @ExpressId and isnull(FISORDER,'') <>'';");
                            // If any linked express already has a non-empty FISORDER, the order
                            // throws with that express number, rolling back everything in tran.
                            var expressNO = conn.QueryFirstOrDefault<string>(strSQL, new { ExpressId = expressIds }, transaction: tran);
                            if (!string.IsNullOrEmpty(expressNO))
                            {
                                throw new Exception(string.Format("单号{0}已申请打包，不能重复申请打包！", expressNO));
                            }

                            // The link rows must exist before the declaration copy below, which
                            // joins through T_SAL_WAYBILL_E on this waybill id.
                            conn.Execute(@"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID)
                                                            values(@WayBillId,@ExpressId)", param: WayBillExpress, transaction: tran);

                            // Linked express orders are flagged ApplyforShipment, but only when
                            // the waybill has no combine number.
                            if (string.IsNullOrEmpty(wayBillModel.CombineNO))
                                conn.Execute("update T_SAL_DELIVERYEXPRESS set FISORDER=@Status where FID in @Ids;", new { Status = ExpressStatus.ApplyforShipment, Ids = expressIds }, transaction: tran);

                            // Copies the product lines of every linked express into declaration
                            // rows. Amount is unit price × quantity, the currency row is picked by
                            // name, and the exchange rate and out quantity are fixed at 1. The
                            // English name is fixed at 'others'.
                            conn.Execute(@"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY) 
                                            select b.FWAYBILLID,a.FPRODUCTNAME,a.FQTY,a.FUNITPRICE,(a.FUNITPRICE*a.FQTY)as FAmount,c.FId as  FCURRENCYID,1 as FEXCHANGERATE,
                                            'others' as FDeclareEnName ,1 as FOutQTY
                                            from T_BD_CURRENCY c, T_SAL_DELIVERYEXPRESS_P a 
                                            left join T_SAL_WAYBILL_E b on b.FEXPRESSID=A.FEXPRESSID
                                                WHERE b.FWAYBILLID=@Id and c.FNAME='人民币'
                                                            ", new { Id = iResult }, transaction: tran);

                            // One operation log is written per linked express, recording the
                            // express id against this waybill, with the whole model serialised as
                            // JsonData.
                            foreach (var item in WayBillExpress)
                            {
                                List<OperationLogModel> operationLog = new List<OperationLogModel>();
                                operationLog.Add(new OperationLogModel() { UserId = wayBillModel.CreaterId, BillId = item.ExpressId, TableName = DBTableName.DeliveryExpress, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.OrderPlaced, Contents = $"快递下单到运单{item.WayBillId}", JsonData = JsonConvert.SerializeObject(wayBillModel), Remarks = "" });
                                CommonDALHelper.WriteOperateLog_E(operationLog, conn);
                                logger.Info(JsonConvert.SerializeObject(operationLog));
                            }
                        }
                        #endregion

                        #region 下单后添加报关数据子表
                        if (wayBillModel.DeclareCollection != null && wayBillModel.DeclareCollection.Count > 0)
                        {
                            // Declaration lines sent with the order are inserted after the rows
                            // copied from express products, under the same waybill id.
                            List<WayBillDeclareModel> Declares = wayBillModel.DeclareCollection.Select(item => new WayBillDeclareModel()
                            {
                                WayBillId = iResult,
                                DeclareName = item.DeclareName,
                                QTY = item.QTY,
                                Price = item.Price,
                                Amount = item.Amount,
                                CurrencyId = item.CurrencyId,
                                ExchangeRate = item.ExchangeRate,
                                DeclareEnName = item.DeclareEnName,
                                OutQTY = item.OutQTY,
                            }).ToList();

                            conn.Execute(@"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY)
                                                            values(@WayBillId,@DeclareName,@QTY,@Price,@Amount,@CurrencyId,@ExchangeRate,@DeclareEnName,@OutQTY)", param: Declares, transaction: tran);
                        }

                        #endregion

                        // Login companies not in the first list get a generated number. Five of
                        // them keep a number the caller supplied. Every other case has its number
                        // written from the id and the model by UpdateWaybillNumberSql.
                        if (userSession.LoginCompany != "大马物流" && userSession.LoginCompany != "亚泽" &&
                            userSession.LoginCompany != "凯普" && userSession.LoginCompany != "捷腾" && userSession.LoginCompany != "正奇" && userSession.LoginCompany != "八通"
                            && userSession.LoginCompany != "弘丰马来" && userSession.LoginCompany != "六象" && userSession.LoginCompany != "德羽" && userSession.LoginCompany != "志通" && userSession.LoginCompany != "松树")
                        {
                            if ((userSession.LoginCompany == "ETA" || userSession.LoginCompany == "WQ" || userSession.LoginCompany == "顺意达" || userSession.LoginCompany == "三达"  || userSession.LoginCompany == "泛亚" ) && !string.IsNullOrWhiteSpace(wayBillModel.Number))
                            {
                                //自定义单号
                            }
                            else
                            {
                                conn.Execute(UpdateWaybillNumberSql(iResult, userSession, conn, tran, wayBillModel), transaction: tran);
                            }
                        }
                        #region 没有重量和体积的情况直接用客户输入的总体积和重量
                        // All three branches rebuild header quantity, weight, volume and customer
                        // volume from the volume rows, and copy the channel's supplier id when it
                        // is non-zero. In this first branch a full-volume line counts as 1, so
                        // lines (QTY 3, full) and (QTY 2) give 3, where the other branches give 5.
                        if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "正奇" || userSession.LoginCompany == "迦德利")
                        {
                            //运单重量和体积 分为系统赋值和客户赋值两种，如果没有重量和体积，就取客户输入的总体积和总重量
                            conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id;
                                                        update a  set a.FCHANNELSUPPLIERID = b.FCHANNELSUPPLIERID
                                                        from T_SAL_WAYBILL a left
                                                        join T_BD_SHIPPINGCHANNELENTRY b on
                                                        a.FSHIPPINGCHANNELID = b.FID  where a.FID = @Id and isnull(b.FCHANNELSUPPLIERID,0)<> 0", new { Id = iResult }, transaction: tran);
                        }
                        //按入仓单号来计算重量和体积
                        else if (userSession.LoginCompany == "WQ" || userSession.LoginCompany == "WQ")
                        {
                            // Differs from the other branches only in quantity: when no volume
                            // rows exist, ISNULL keeps the stored FQTY instead of setting 0.
                            conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),FQTY)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id;
                                                        update a  set a.FCHANNELSUPPLIERID = b.FCHANNELSUPPLIERID
                                                        from T_SAL_WAYBILL a left
                                                        join T_BD_SHIPPINGCHANNELENTRY b on
                                                        a.FSHIPPINGCHANNELID = b.FID  where a.FID = @Id and isnull(b.FCHANNELSUPPLIERID,0)<> 0", new { Id = iResult }, transaction: tran);
                        }
                        else
                        {
                            // This default branch sets quantity, weight and volume to 0 when the
                            // waybill has no volume rows.
                            conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id;
                                                        update a  set a.FCHANNELSUPPLIERID = b.FCHANNELSUPPLIERID
                                                        from T_SAL_WAYBILL a left
                                                        join T_BD_SHIPPINGCHANNELENTRY b on
                                                        a.FSHIPPINGCHANNELID = b.FID  where a.FID = @Id and isnull(b.FCHANNELSUPPLIERID,0)<> 0", new { Id = iResult }, transaction: tran);
                        }
                        #endregion

                        #region 客户下单的运单不为空的情况更新运单体积为 计费体积=实际体积*（1+体积调节系数*0.01）
                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            // When volume lines were given, the shipping method has number 'DB'
                            // and the customer's coefficient is above zero, customer volume
                            // becomes volume × (1 + coefficient × 0.01). For example, 2.0 with a
                            // coefficient of 10 gives 2.2.
                            conn.Execute(@"update t1 set t1.FCUSTOMERVOLUME=t1.FVOLUME*(1+isnull(t2.FAdditionCoefficient,0)*0.01) 
                            from T_SAL_WAYBILL as t1 
                            left join T_BD_CUSTOMER as t2 on t1.FCUSTOMERID=t2.FID
                            where isnull(t2.FADDITIONCOEFFICIENT,0)>0 and t1.FSHIPPINGMETHODID in
                            (select FID from T_BD_SUPPORTINFO where FNUMBER='DB') and t1.FID=@Id", new { Id = iResult }, transaction: tran);
                        }
                        #endregion

                        #region 产生快递下单关联运单时更新快递下单状态为已申请打包
                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0 && string.IsNullOrEmpty(wayBillModel.CombineNO))
                        {
                            //有并单的不让更新状态为已申请打包
                            conn.Execute("update T_SAL_DELIVERYEXPRESS set FISORDER=@Status where FID in @Ids;", new { Status = ExpressStatus.ApplyforShipment, Ids = wayBillModel.ExpressCollection.Select(i => i.ExpressId).ToList() }, transaction: tran);
                        }
                        #endregion
                        // Id is set before the fee and push steps, which read the waybill through
                        // the model.
                        wayBillModel.Id = iResult;

                        //还原
                        if (decFumigationCost > 0)
                        {
                            wayBillModel.FumigationCost = decFumigationCost;
                        }
                        if (decInsuranceCost > 0)
                        {
                            wayBillModel.InsuranceCost = decInsuranceCost;
                        }
                        if (decCustomsClearanceFee > 0)
                        {
                            wayBillModel.CustomsClearanceFee = decCustomsClearanceFee;
                        }

                        if (forkliftFreight > 0)
                        {
                            wayBillModel.ForkliftFee = forkliftFreight;
                        }
                        #endregion

                        #region 完成运单费用的添加
                         // Fees are added inside the transaction using the restored fee fields. A
                         // false result throws, so the waybill and all its child rows are rolled
                         // back.
                         bool IsSuccess= AddWaybillFee(wayBillModel, tran, conn);
                        if (!IsSuccess)
                        {
                            throw new Exception("添加运单运费信息失败");
                        }
                        #endregion


                        //一键代发下单时按成本渠道直接推送运单
                        if (wayBillModel.OrderType == "一键代发" && wayBillModel.ChannelSupplierId != null)
                        {
                            // One-click orders with a cost channel supplier look the supplier up.
                            // A missing supplier throws before Commit. For the one supplier code
                            // handled, shipments are created on the same connection and
                            // transaction.
                            ChannelSupplier chSupplier = BaseDataDALHelper.QueryChannelSupplier(new ChannelSupplier() { Id = wayBillModel.ChannelSupplierId }, userSession)?.FirstOrDefault();
                            if (chSupplier == null)
                            {
                                throw new Exception("运单已保存成功,但成本渠道异常,请联系相关人员");
                            }
                            switch (chSupplier.SupplierCode)
                            {
                                case "DHL":
                                    DHLDALHelper.BatchCreateShipment(new JunChuanWayBillModel { Id = iResult }, userSession, conn, tran);
                                    break;
                            }
                        }

                        // Everything before this line commits together. Steps after it are not
                        // covered by the transaction, so a failure there throws while the waybill
                        // stays saved.
                        tran.Commit();
                        // Sub-order updates run only after the commit, so they see the committed
                        // waybill.
                        UpdateSubOrder(iResult, userSession);


                        //部分公司下单之后就更改货物类型
                        if (userSession.LoginCompany == "闽菲" || userSession.LoginCompany == "华顺国际" || userSession.LoginCompany == "伦凯" || userSession.LoginCompany == "八通" || userSession.LoginCompany == "弘丰马来" || userSession.LoginCompany == "德羽")
                        {
                            // For the listed login companies, goods names are updated by id after
                            // the commit, outside the transaction.
                            UpdateWayBillGoodsName(iResult);
                        }

                        #region 
                        //预报入仓
                        // 加入入库
                        SupportInfoModel support = null;
                        // The track type depends on status: a Forecast waybill uses the support
                        // entry "EIBF", and every other status uses "YDRK". No track or push
                        // follows if the entry is missing.
                        if (!string.IsNullOrWhiteSpace(wayBillModel.Status) && wayBillModel.Status == WayBillStatus.Forecast)
                        {
                            support = CommonCache.GetSupportInfoBySupportInfoNumber("EIBF");
                        }
                        else
                        {
                            support = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
                        }
                        if (support != null && support.Id > 0)
                        {
                            ExpressModel tailEx = new ExpressModel();
                            tailEx.ExpressNO = wayBillModel.Number;
                            decimal tailVolume = 0;
                            decimal tailWeight = 0;
                            // Line totals replace the header volume and weight on the model. For
                            // example, lines with volumes 0.1 and 0.25 give 0.35, and a null line
                            // value counts as 0.
                            if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                            {
                                tailVolume = wayBillModel.VolumeCollection.Sum(x => x.Volume ?? 0);
                                tailWeight = wayBillModel.VolumeCollection.Sum(x => x.Weight ?? 0);
                                wayBillModel.Volume = tailVolume;
                                wayBillModel.Weight = tailWeight;
                            }

                            tailEx.Volume = wayBillModel.Volume ?? 0;
                            tailEx.Weight = wayBillModel.Weight ?? 0;
                            tailEx.Status = ExpressStatus.Instock; //目前直接入库                    
                            tailEx.Remarks = wayBillModel.Remarks;
                            tailEx.CompanyId = wayBillModel.CompanyId;
                            tailEx.CustomerId = wayBillModel.CustomerId;
                            tailEx.Token = wayBillModel.Token;
                            logger.Info(userSession.LoginCompany + "入库后推送:" + Library.StringUtils.JsonToString(tailEx));
                            // For two login companies, an in-stock message and an RPA pack-import
                            // task are sent only for the "YDRK" track and only when a customer is
                            // set. The task key is the express Id if present, otherwise the
                            // express number.
                            if ((userSession.LoginCompany == "WQ" || userSession.LoginCompany == "东马") && support.Number == "YDRK" && wayBillModel.CustomerId > 0)
                            {
                                // marks is "ST" only when the customer-sales lookup matched a
                                // customer with that short company name.
                                if (userSession.LoginCompany == "东马" && marks == "ST")
                                {
                                    tailEx.Company = marks;
                                }
                                ExpressDALHelper.InStockPushMessage(tailEx, null, userSession);

                                //RPA推送 入库
                                var task = WxPushRpaTemplate.PackImportTemplatePush(tailEx);
                                WxPushRpaHelper.CreateTask(task, tailEx.Id?.ToString() ?? tailEx.ExpressNO, "PackImport", tailEx.CustomerId);
                            }
                            // Every waybill that reaches this point gets a track entry for the
                            // chosen support id.
                            TrackDALHelper.AddWayBillTrack(new SupportTrackModel() { WayBillId = iResult, TrackId = support.Id, Token = wayBillModel.Token }, userSession);
                        }
                        // Statistics are refreshed from the model's Id, which was set to the new
                        // id above.
                        UpdateWayBillStatistics(Convert.ToInt64(wayBillModel.Id));
                        #endregion
                    }
                }

                #region 自动加前缀
                // For one login company with a port, the port's number is prefixed to FNumber in a
                // separate statement after the commit. For example, port "SZ" and number "A100"
                // give "SZA100". The port's number is embedded with single quotes doubled.
                if (userSession.LoginCompany == "GXD")
                {
                    if (wayBillModel.PortId != null && wayBillModel.PortId != 0)
                    {
                        SupportInfoModel portModel = new SupportInfoModel() { Id = wayBillModel.PortId };
                        SupportInfoModel portResult = CommonDALHelper.QuerySupportInfo(portModel, userSession).FirstOrDefault();
                        if (portResult != null && portResult.Number != null)
                        {
                            string strAutoAddInfo = $"UPdate  T_SAL_WAYBILL set FNumber='{portResult.Number.Replace("'", "''")}'+FNumber  where FID={iResult} ;";
                            ToolClass.SqlHelper.ExecuteSQL(strAutoAddInfo);
                        }
                    }
                }
                // For another login company with a port, the stored status is overwritten after
                // the commit with the status literal written in this statement.
                if (userSession.LoginCompany == "诚邦")
                {
                    if (wayBillModel.PortId != null && wayBillModel.PortId != 0)
                    {
                        string strAutoAddInfo = $"UPdate  T_SAL_WAYBILL set Fstatus='{"待测量"}' where FID={iResult} ;";
                        ToolClass.SqlHelper.ExecuteSQL(strAutoAddInfo);
                    }
                }
                #endregion
                // For two login companies, a mark that resolves to exactly one record sends an
                // in-stock message carrying that record's customer and the summed line volume and
                // weight. An empty CustomerModel is passed along. This runs after the commit.
                if (userSession.LoginCompany == "东马" || userSession.LoginCompany == "菲律宾测试")
                {
                    if (!string.IsNullOrWhiteSpace(wayBillModel.Marks))
                    {
                        var sList = QueryShippingMarks(new ShippingMarksModel() { Number = wayBillModel.Marks }, userSession, false, true);

                        if (sList != null && sList.Count == 1)
                        {
                            decimal? weight = 0;
                            decimal? volume = 0;
                            if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                            {
                                volume = wayBillModel.VolumeCollection.Sum(x => x.Volume ?? 0);
                                weight = wayBillModel.VolumeCollection.Sum(x => x.Weight ?? 0);
                            }
                            ExpressModel tailEx = new ExpressModel()
                            {
                                CustomerId = sList[0].CustomerId,
                                Status = ExpressStatus.Instock,//目前直接入库
                                ExpressNO = wayBillModel.Number,
                                Token = wayBillModel.Token,
                                Volume = volume,
                                Weight = weight,
                                Remarks = wayBillModel.Remarks,
                            };
                            CustomerModel customer = new CustomerModel();
                            ExpressDALHelper.InStockPushMessage(tailEx, customer, userSession);
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // The exception is rethrown after the using block has already disposed the
                // connection, which rolls back any uncommitted transaction.
                throw ex;
            }
            // Returns the generated waybill id as long.
            return iResult;
        }
        #endregion
    }
}
