/*
 * Searches the warehoused express parcel records with paging. QueryExpressSpeed copies each filter
 * out of the incoming ExpressModel into a local and clears it on the model. It then builds a SQL
 * WHERE fragment from those locals, the search mode held in Keywords, the login company's
 * permissions, and clauses added by the CommonFunctionHelper and CommonFunctionDALHelper calls.
 * Logical column names in the fragment are rewritten to physical ones. The total is read into
 * iCount, and one page of rows is mapped back to ExpressModel by Dapper, with the reduced model
 * supplying the named parameters. Text filter values are quoted through EscapeSql before they go
 * into the SQL text.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        #region 快件入库查询
        /// <summary>
        /// 快件入库查询
        /// </summary>
        public static List<ExpressModel> QueryExpressSpeed(ExpressModel expressModel,ref int iCount,UserSession userSession=null)
        {
            // Changes the caller's model: most filter properties are null on return, FormNO may be
            // rewritten and Keywords may be wrapped in % signs. A caller must not reuse the same
            // instance for another search and expect the original values.
            var data = new List<ExpressModel>();
            try
            {
                // Status holds a comma-separated status list for a later IN clause. StatusNoVip
                // holds the fixed clause for parcels that have no customer.
                string Status = "";
                string StatusNoVip = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.Status))
                {
                    // "无会员" is a pseudo-status. It is cleared on the model before being copied, so
                    // Status ends up null and only the empty-customer clause applies. For example,
                    // Status="无会员" gives condition " 1=1  and isnull(t1.CustomerId,0)=0 " with no
                    // IN list.
                    if(expressModel.Status== "无会员")
                    {
                        expressModel.Status = null;
                        StatusNoVip = string.Format(" and isnull(t1.CustomerId,0)=0  ");
                    }
                    Status = expressModel.Status;
                    expressModel.Status = null;
                }
                // The model is used here without a null check, so it must be non-null; a null
                // model raises NullReferenceException at this point.
                var type = expressModel.type;
                expressModel.type = null;

                // The value is cleared on the model only when it is non-blank; a whitespace-only
                // value stays on the model and adds no filter.
                string Omnipotent = expressModel.Omnipotent;
                if (!string.IsNullOrWhiteSpace(Omnipotent))
                {
                    expressModel.Omnipotent = null;
                }

                string pdf = expressModel.PDF;
                expressModel.PDF = null;

                string Company = "";
                if (expressModel != null)
                {
                    Company = expressModel.Company;
                    expressModel.Company = null;
                }

                long IsForecast = 0;

                // The value is taken only when it is positive. Zero or a negative value stays on
                // the model and adds no IsForecast filter.
                if (expressModel.IsForecast > 0)
                {
                    IsForecast = expressModel.IsForecast.GetValueOrDefault();
                    expressModel.IsForecast = null;
                }

                // The salesperson id is kept as text for the customer-salesperson clause built
                // further down.
                string SaleerId = "";
                if (expressModel != null && expressModel.SaleerId != null && expressModel.SaleerId > 0)
                {
                    SaleerId = expressModel.SaleerId.ToString();
                    expressModel.SaleerId = null;
                }

                string OrderType = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.OrderType))
                {
                    OrderType = expressModel.OrderType.Trim();
                }
                // 自送订单带转单
                string IsChange = "";
                // The form number "ZF" is swapped for another form number. GetDefaultProcessStatus
                // and the count query's Number label then see that replacement, and IsChange later
                // adds the direct-ship waybill clause.
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.FormNO) && expressModel.FormNO == "ZF")
                {
                    IsChange = "是";
                    expressModel.FormNO = "CXDHKDLB";
                }
                string OnDeliveryAmount = expressModel.OnDeliveryAmount;
                expressModel.OnDeliveryAmount = null;

                string OnCustomsClearanceFee = expressModel.OnCustomsClearanceFee;
                expressModel.OnCustomsClearanceFee = null;

                // OrderType is cleared on the model even when it was blank, unlike the
                // neighbouring filters, which are cleared only when set.
                expressModel.OrderType = null;

                string StorageDate = "";
                if (!string.IsNullOrWhiteSpace(expressModel.StorageDate))
                {
                    StorageDate = expressModel.StorageDate.Trim();
                    expressModel.StorageDate = null;
                }

                // 快递单号  多个
                string ExpressNO = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                {
                    ExpressNO = expressModel.ExpressNO.Trim();
                    expressModel.ExpressNO = null;
                }

                // The local starts at 0, so the CustomerId > 0 test below fails when no positive
                // id was given. For a positive id, the model's CustomerId is null from here on.
                long? CustomerId = 0;
                if (expressModel.CustomerId!=null && expressModel.CustomerId>0)
                {
                    CustomerId = expressModel.CustomerId;
                    expressModel.CustomerId = null;
                }


                string OrderNumber = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.OrderNumber))
                {
                    OrderNumber = expressModel.OrderNumber.Trim();
                    expressModel.OrderNumber = null;
                }
                string Marks = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.Marks))
                {
                    Marks = expressModel.Marks.Trim();
                    expressModel.Marks = null;
                }
                string Remarks = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.Remarks))
                {
                    Remarks = expressModel.Remarks.Trim();
                    expressModel.Remarks = null;
                }
                string GoodsName = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.GoodsName))
                {
                    // GoodsName is not trimmed, so leading or trailing spaces stay part of an
                    // exact-match value.
                    GoodsName = expressModel.GoodsName;
                    expressModel.GoodsName = null;
                }
                string CustomerName = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.CustomerName))
                {
                    CustomerName = expressModel.CustomerName.Trim();
                    expressModel.CustomerName = null;
                }
                string CustomerNumber = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.CustomerNumber))
                {
                    CustomerNumber = expressModel.CustomerNumber.Trim();
                    expressModel.CustomerNumber = null;
                }
                string ShelfNO = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.ShelfNO))
                {
                    ShelfNO = expressModel.ShelfNO.Trim();
                    expressModel.ShelfNO = null;
                }
                string ExpressType = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.ExpressType))
                {
                    ExpressType = expressModel.ExpressType.Trim();
                    expressModel.ExpressType = null;
                }
                // 有图片没有品名
                string HasImageNoGoodsName = "";
                // Only the exact string "1" turns the filter on; any other value stays on the
                // model.
                if (expressModel != null && expressModel.HasImageNoGoodsName == "1")
                {
                    HasImageNoGoodsName = "1";
                    expressModel.HasImageNoGoodsName = null;
                }
                // Starting with " 1=1 " lets every later clause begin with " and " whether or not
                // earlier clauses were added.
                var condition = " 1=1 " + StatusNoVip;
                if (HasImageNoGoodsName == "1") {
                    // Selects parcels that have images but no goods name and no remarks. Remarks
                    // is left unprefixed here and is renamed by the column rewrite further down.
                    condition += " and isnull(t1.IMAGECOUNT,0)>0 and (t1.GOODSNAME is null or ltrim(rtrim(t1.GOODSNAME))='') and isnull(Remarks,'')=''  ";
                }
                // 货架状态
                if (!string.IsNullOrEmpty(expressModel.ShelfStatus))
                {
                    // "0" selects parcels with no shelf number and "1" those with one. Any other
                    // value adds nothing but is still cleared.
                    if(expressModel.ShelfStatus== "0")
                    {
                        condition += string.Format(" and isnull(ShelfNO,'')='' ");
                    }
                    else if(expressModel.ShelfStatus== "1")
                    {
                        condition += string.Format(" and isnull(ShelfNO,'')<>'' ");
                    }
                    expressModel.ShelfStatus = null;
                }
                // 是否延期
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.IsDelay))
                {
                    // IsDelay is compared as quoted text against isnull(t1.IsDelay,0).
                    condition += string.Format(" and isnull(t1.IsDelay,0)='{0}'", EscapeSql(expressModel.IsDelay));
                    expressModel.IsDelay = null;
                }

                // 是否下单
                if (!string.IsNullOrWhiteSpace(expressModel.IsOrder)) {
                    // "未下单" matches rows with no IsOrder value; any other value is matched
                    // literally.
                    if (expressModel.IsOrder== "未下单")
                    {
                        condition += string.Format(" and isnull(t1.IsOrder,'')='' ");
                    }
                    else
                    {
                        condition += string.Format(" and isnull(t1.IsOrder,'')='{0}'", EscapeSql(expressModel.IsOrder));
                    }
                    expressModel.IsOrder = null;
                }
                // A pdf of "0" requires a PDF to be present and "1" requires none; other values
                // add no PDF filter.
                if (pdf == "0")
                {
                    condition += " and t1.PDF!='' and t1.PDF is not null";
                }
                else if (pdf == "1")
                {
                    condition += " and (t1.PDF='' or t1.PDF is  null)";
                }

                // The customer id filter applies only when Keywords names a search mode. Fuzzy
                // mode runs LIKE on the number, so id 12 also matches 112 or 1205.
                if (CustomerId > 0)
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        condition += " and t1.CustomerId=" + CustomerId;
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        condition += " and t1.CustomerId like '%" + CustomerId + "%'";
                    }
                }

                if(expressModel != null && expressModel.StockId != null)
                {
                    // The warehouse id is appended as plain number text.
                    condition += string.Format(" and t1.STOCKID= " + expressModel.StockId+ "");
                    expressModel.StockId = null;
                }

                // GetSearchFormate gets the model after the values above were cleared, so only the
                // fields still set can feed its PKField or QueryField.
                var searchDB = CommonFunctionHelper.GetSearchFormate(expressModel);
                if (!string.IsNullOrWhiteSpace(Omnipotent))
                {
                    // The catch-all text is matched across six columns by their logical names,
                    // which the rewrite further down maps to real columns. Only "精确搜索" uses
                    // equality; any other Keywords value, blank included, uses LIKE.
                    if (expressModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and (ExpressNO = '{0}' or OrderNumber='{0}' or CustomerNumber='{0}' or CustomerName='{0}' or ShelfNO='{0}' or Remarks='{0}' ) ", EscapeSql(Omnipotent));
                    }
                    else
                    {
                        condition += string.Format(" and (ExpressNO like '%{0}%' or OrderNumber like '%{0}%' or CustomerNumber like '%{0}%' or CustomerName like '%{0}%' or ShelfNO like '%{0}%' or Remarks like '%{0}%' ) ", EscapeSql(Omnipotent));
                    }
                }
                // A primary-key search replaces the generic QueryField. @Id is bound by Dapper
                // from the model's Id when the query runs.
                if (!string.IsNullOrWhiteSpace(searchDB.PKField))
                {
                    condition += string.Format(" and t1.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchDB.QueryField))
                    condition = condition + " and " + searchDB.QueryField;


                // Any non-blank text other than "有到付金额" selects rows with a zero or null paid
                // amount.
                if (!string.IsNullOrWhiteSpace(OnDeliveryAmount))
                {
                    if (OnDeliveryAmount == "有到付金额")
                    {
                        condition += " and t1.PAIDAMOUNT>0 ";
                    }
                    else
                    {
                        condition += " and ISNULL(t1.PAIDAMOUNT, 0) = 0   ";
                    }
                }

                // Same rule for the clearance fee: any non-blank text other than "有自提金额" selects
                // zero or null.
                if (!string.IsNullOrWhiteSpace(OnCustomsClearanceFee))
                {
                    if (OnCustomsClearanceFee == "有自提金额")
                    {
                        condition += " and t1.CustomsClearanceFee>0 ";
                    }
                    else
                    {
                        condition += " AND ISNULL(t1.CustomsClearanceFee, 0) = 0 ";
                    }
                }

                if (IsForecast > 0)
                {
                    condition += string.Format(" and t1.IsForecast = {0}", IsForecast);
                }

                // The value must have the form "A - B". Splitting on " - " gives ["A","B"], and
                // the two DATEDIFF tests keep rows whose storage day falls between A and B
                // inclusive. A value without " - " makes the [1] index throw.
                if (!string.IsNullOrWhiteSpace(StorageDate))
                {
                    var StorageDates = StorageDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    condition += string.Format(" and DATEDIFF(dd,t1.StorageDate,'{0}')<=0 and DATEDIFF(dd,t1.StorageDate,'{1}')>=0 ", EscapeSql(StorageDates[0]), EscapeSql(StorageDates[1]));
                }

                // Same "A - B" inclusive day range, applied to the creation date. BegEndDate
                // itself stays on the model.
                if (!string.IsNullOrWhiteSpace(expressModel.BegEndDate))
                {
                    var CreateDates = expressModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    condition += string.Format(" and DATEDIFF(dd,t1.CreateDate,'{0}')<=0 and DATEDIFF(dd,t1.CreateDate,'{1}')>=0 ", EscapeSql(CreateDates[0]), EscapeSql(CreateDates[1]));
                }

                // A free keyword is wrapped as %text% and left on the model, which is the Dapper
                // parameter object; the helper then appends to condition by ref. Keywords then
                // matches neither search mode, so the mode-dependent field filters below add
                // nothing.
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords)  &&
                    expressModel.Keywords != "精确搜索" && expressModel.Keywords != "模糊搜索")
                {
                    expressModel.Keywords = string.Format("%{0}%", expressModel.Keywords.Trim());
                    var keyword = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryExpress, ref condition);
                }

                // 查询条件 状态
                if (!string.IsNullOrWhiteSpace(Status)) {
                    // A comma list becomes an IN list: "a,b" gives in ('a','b').
                    condition += string.Format(" and t1.Status in ('{0}') ", EscapeSql(Status).Replace(",", "','"));
                }

                if (!string.IsNullOrWhiteSpace(SaleerId))
                {
                    // For these two login companies, only customers of the given salesperson
                    // match. For every other company, customers with no salesperson match too.
                    if(userSession?.LoginCompany=="鑫宏"|| userSession?.LoginCompany == "鑫成")
                    {
                        condition += string.Format(" and (t2.FSaleerId ='{0}')", SaleerId);
                    }
                    else
                    {
                        condition += string.Format(" and (t2.FSaleerId ='{0}' or isnull(t2.FSaleerId,0)=0)", SaleerId);
                    }
                }
                if (!string.IsNullOrWhiteSpace(OrderType))
                {
                    // "集运运单" keeps every order type except "传统运单", including rows without a
                    // waybill, because of isnull. Other values match exactly.
                    if (OrderType == "集运运单")
                    {
                        condition += string.Format(" and isnull(t6.FOrderType,'') <>'传统运单'");
                    }
                    else
                    {
                        condition += string.Format(" and t6.FOrderType ='{0}'", EscapeSql(OrderType));
                    }
                }

                // 关联订单号
                if (!string.IsNullOrWhiteSpace(OrderNumber))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and OrderNumber = '{0}'", EscapeSql(OrderNumber));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and OrderNumber like '%{0}%'", EscapeSql(OrderNumber));
                    }
                }

                // 快递单号   对单号支持使用换行批量增加查询，如输入框换行认为是或的关系
                if (!string.IsNullOrWhiteSpace(ExpressNO))
                {
                    // Newline-separated numbers become an IN list: "A\nB" becomes "A,B" and then
                    // in ('A','B'). A comma typed inside the input also splits. With no newline
                    // and no Keywords, the number is matched exactly.
                    if (ExpressNO.Contains("\n"))
                    {
                        ExpressNO = ExpressNO.Replace("\n", ",");
                        condition += string.Format(" and ExpressNO in ('{0}') ", EscapeSql(ExpressNO).Replace(",", "','"));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and ExpressNO = '{0}'", EscapeSql(ExpressNO.Trim()));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and ExpressNO like '%{0}%'", EscapeSql(ExpressNO.Trim()));
                    }
                    else if (!string.IsNullOrWhiteSpace(ExpressNO) && string.IsNullOrWhiteSpace(expressModel.Keywords) )
                    {
                        condition += string.Format(" and ExpressNO = '{0}'", EscapeSql(ExpressNO.Trim()));
                    }
                }

                // 货架号
                if (!string.IsNullOrWhiteSpace(ShelfNO))
                {
                    // Shelf number, remarks, goods name, customer name and customer account each
                    // filter only when Keywords is exactly one of the two mode strings.
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and ShelfNO = '{0}'", EscapeSql(ShelfNO));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and ShelfNO like '%{0}%'", EscapeSql(ShelfNO));
                    }
                }
                // 唛头
                if (!string.IsNullOrWhiteSpace(Marks))
                {
                    // Unlike the neighbouring fields, marks always filter: with equality in exact
                    // mode, and with LIKE in every other case, including no keyword.
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and Marks = '{0}'", EscapeSql(Marks));
                    }
                    else
                    {
                        condition += string.Format(" and Marks like '%{0}%'", EscapeSql(Marks));
                    }
                }
                // 备注
                if (!string.IsNullOrWhiteSpace(Remarks))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and Remarks = '{0}'", EscapeSql(Remarks));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and Remarks like '%{0}%'", EscapeSql(Remarks));
                    }
                }
                // 品名
                if (!string.IsNullOrWhiteSpace(GoodsName))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and t1.GoodsName = '{0}'", EscapeSql(GoodsName));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and t1.GoodsName like '%{0}%'", EscapeSql(GoodsName));
                    }
                }
                // 客户名称
                if (!string.IsNullOrWhiteSpace(CustomerName))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and t2.FName = '{0}'", EscapeSql(CustomerName));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and t2.FName like '%{0}%'", EscapeSql(CustomerName));
                    }
                }

                // 客户账户
                if (!string.IsNullOrWhiteSpace(CustomerNumber))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        condition += string.Format(" and t2.FNumber = '{0}'", EscapeSql(CustomerNumber));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        condition += string.Format(" and t2.FNumber like '%{0}%'", EscapeSql(CustomerNumber));
                    }
                }
                // A comma list of company ids becomes an IN list, used only when the model's
                // CustomerId is null or non-positive at this point.
                if (!string.IsNullOrWhiteSpace(Company) && (expressModel.CustomerId == null || expressModel.CustomerId <= 0))
                {
                    condition += string.Format(" and t1.CompanyId in ('{0}') ", EscapeSql(Company).Replace(",", "','"));
                }

                // "百和" selects only TYPE '虾皮' rows. Any other value, null included, excludes them,
                // so every search falls on one side of this split.
                if (type == "百和")
                {
                    condition += " and t1.TYPE='虾皮'";
                }
                else
                {
                    condition += " and t1.TYPE!='虾皮'";
                }

                // 异常件 的搜索
                if(expressModel.FormNO== "异常件")
                {
                    condition += string.Format(" and t1.AbnormalComponent ='异常件'");
                }
                else
                {
                    condition += string.Format(" and isnull(t1.AbnormalComponent,'')=''");
                }

                // 审核公司权限
                if (userSession != null && (userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "鑫成" || userSession.LoginCompany == "旭晨") && userSession.PostName != "管理员")
                {
                    // Non-admin users of these three login companies see only their AllCompany
                    // list. Other sessions also see rows with no company. Without a session, no
                    // company restriction is added.
                    condition += string.Format(" and (t1.CompanyId in ('{0}')) ", EscapeSql(userSession.AllCompany).Replace(",", "','"));
                }
                else if (userSession != null && (expressModel.CustomerId == null || expressModel.CustomerId <= 0)) {
                    condition += string.Format(" and (t1.CompanyId in ('{0}') or isnull(t1.CompanyId,0)=0) ", EscapeSql(userSession.AllCompany).Replace(",", "','"));
                }

                // 快件类型
                if (!string.IsNullOrWhiteSpace(ExpressType)) {
                    condition += string.Format(" and t1.ExpressType= '" + EscapeSql(ExpressType) + "'");
                }

                // For this one login company, a non-blank Stock list limits results to those
                // warehouses.
                if (userSession != null && userSession.LoginCompany == "威达" && !string.IsNullOrWhiteSpace(userSession.Stock)) {
                    condition += string.Format(" and t1.STOCKID in ('{0}') ", EscapeSql(userSession.Stock).Replace(",", "','"));
                }

                // 查询是直发订单 运单
                if (!string.IsNullOrWhiteSpace(IsChange))
                {
                    condition += string.Format(" and t2.FIsDirectShip= '" + IsChange + "'");
                }

                // The default process-status clause for the form is appended by ref. It comes
                // before the rewrite, so its logical names are rewritten as well.
                CommonFunctionDALHelper.GetDefaultProcessStatus(expressModel.FormNO, ref condition);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The order of these rewrites matters: logical names are mapped first, and
                    // then every "t1." becomes "t1.F". For example, "isnull(ShelfNO,'')" becomes
                    // "t1.ShelfNO" and then "t1.FShelfNO". Replace works on plain substrings, so
                    // quoted filter values that contain these words are rewritten as well.
                    condition = condition.Replace("CustomerName", "t2.FNAME");
                    condition = condition.Replace("CustomerNumber", "t2.FNUMBER");
                    condition = condition.Replace("Marks", "t1.MARKS");
                    condition = condition.Replace("ExpressNO", "t1.ExpressNO");
                    condition = condition.Replace("OrderNumber", "t6.FNumber");
                    condition = condition.Replace("Remarks", "t1.Remarks");
                    condition = condition.Replace("ShelfNO", "t1.ShelfNO");
                    condition = condition.Replace("PostStationName", "t11.FNAME");
                    condition = condition.Replace("t1.", "t1.F");

                    // Count mode runs nothing. It returns one model whose platform property holds
                    // the SQL for per-status counts plus a "无会员" count, with the form number as
                    // the Number label. iCount is left unchanged.
                    if (expressModel.platform == "count")
                    {
                        ExpressModel count = new ExpressModel();
                        count.platform= string.Format(@"select '{1}' as Number, count(1) as count,t1.FStatus Status from T_SAL_DELIVERYEXPRESS t1 
                                        left join T_SAL_WAYBILL_E AS t5 ON t1.FID = t5.FEXPRESSID 
                                        left join T_SAL_WAYBILL AS t6 ON t5.FWAYBILLID = t6.FID
                                                where isnull(t6.FISCOMBINE,'')<>1 and ISNULL(t1.FExpressCompany,'')<>'自送' and  {0} group by t1.FStatus 
                                                union all  
                                                select '{1}' as Number,count(1) as count,'无会员' as Status from T_SAL_DELIVERYEXPRESS t1 
                                        left join T_SAL_WAYBILL_E AS t5 ON t1.FID = t5.FEXPRESSID 
                                        left join T_SAL_WAYBILL AS t6 ON t5.FWAYBILLID = t6.FID
                                                where isnull(t6.FISCOMBINE,'')<>1 and isnull(t1.FCustomerId,0)=0  and ISNULL(t1.FExpressCompany,'')<>'自送' and  {0} group by t1.FStatus  ", condition, EscapeSql(expressModel.FormNO));
                        data.Add(count);
                        return data;
                    }
                    // Each of these login companies gets one extra selected column, which goes
                    // into slot {1}; other companies get none.
                    string froms = "";
                    if (userSession?.LoginCompany == "嘉迦")
                    {
                        froms = string.Format(",t1.FNUMBER Number");
                    }
                    else if (userSession?.LoginCompany == "蓝翼")
                    {
                        froms = string.Format(",t1.FBILLREMARKS BillRemarks");
                    }
                    else if (userSession?.LoginCompany == "Exteam")
                    {
                        froms = string.Format(",t1.FCustomsClearanceFee AS CustomsClearanceFee");
                    }
                    // The main query always drops combined waybills and the "自送" express company
                    // before applying {0}. Its t16 join adds the largest length, width and height
                    // recorded per parcel.
                    string  sql = string.Format(@" select t1.fAbnormalComponent AbnormalComponent,t1.FPDF PDF,t16.Length,t16.Width,t16.Height,t1.FLASTSTATUS LASTSTATUS, t1.FTYPE type,
                    t1.FID as Id,isnull(t1.FCUSTOMERID,'') as CustomerId,isnull(t2.FNAME,'') as CustomerName,isnull(t2.FNUMBER,'') as CustomerNumber,t14.订单号 DaiGouDingDanHao,t14.FID DGFID
                                        ,t1.FMARKS as Marks,t1.FEXPRESSNO as ExpressNO,t1.FSHELFNO as ShelfNO,t1.FSTATUS as Status,t1.FGROUPNAME AS GroupName {1}
                                        ,t1.FIMAGEURI as ImageUri,t1.FREMARKS as Remarks,t1.FGOODSNATUREID as GoodsNatureId,t4.FNAME as GoodsNatureName
                                        ,t1.FRELMARKUSERID as RelMarksUserId,Convert(nvarchar,t1.FRELMARKDATE,20) as RelMarkDate
                                        ,t1.FPACKINGUSERID as PackingUserId,Convert(nvarchar,t1.FPACKINGDATE,20) as PackingDate
                                        ,t1.FSTUFFUSERID as StuffUserId,Convert(nvarchar,t1.FSTUFFDATE,20) as StuffDate
                                        ,t1.FCREATERID as CreaterId,Convert(nvarchar,t1.FCREATEDATE,20) as CreateDate
                                        ,t1.FMODIFIERID as ModifierId,Convert(nvarchar,t1.FMODIFYDATE,20) as ModifyDate,t1.FPAIDAMOUNT as PaidAmount
                                        ,t1.FEXPRESSTYPE as ExpressType,t1.FISFORECAST as IsForecast,t1.FPRINTCOUNT AS PrintCount,t8.FNAME as ModifyName
                                        ,ISNULL(t6.FNUMBER, '') AS OrderNumber, t6.FSTATUS AS OrderStatus,t6.FORDERTYPE as OrderType,t6.FID WaybillID
                                        ,Convert(nvarchar,t1.FSTORAGEDATE,20) as StorageDate,FISORDER as IsOrder
                                        ,Convert(nvarchar,t1.FPUTAWAYDATE,20) as PutawayDate,t1.FGOODSNAME as GoodsName,t1.FPCS as PCS,t1.FGOODSVALUE as GoodsValue
                                        ,Convert(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate,t1.FEXPRESSCOMPANY as ExpressCompany
                                        -- ,t1.FBATCHNUMBER as BatchNumber, t1.FREJECTSTATUS as RejectStatus, CONVERT(nvarchar, t1.FREJECTDATE, 20)  as RejectDate
                                        ,t10.FCOMPANYNAME as CompanyName,t1.FCOMPANYID as CompanyId,t1.FGROUPID as GroupId,t11.FNAME as PostStationName
                                        ,t11.FNumber as PostStationNumber,t12.FNUMBER as ChannelNumber,t1.FPRIMARYID as PrimaryId
                                        ,case when isnull(t1.FGROUPID,0)=0 then '否' else '是' end as IsGroup,t1.FISDELAY as IsDelay
                                        ,ISNULL(t1.FQTY,1) as QTY,t1.FVOLUME Volume,t1.FWEIGHT Weight,isnull(t1.FIMAGECOUNT,0) as ImageId,t15.fname STOCKNAME
                                        from T_SAL_DELIVERYEXPRESS t1
                                        left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FID
                                        left join T_BD_SUPPORTINFO t4 on t1.FGOODSNATUREID=t4.FID
                                        left join T_SAL_WAYBILL_E AS t5 ON t1.FID = t5.FEXPRESSID 
                                        left join T_SAL_WAYBILL AS t6 ON t5.FWAYBILLID = t6.FID
                                        left join T_BD_STAFF t7 on t1.FCREATERID=t7.FID
                                        left join T_BD_STAFF t8 on t1.FMODIFIERID=t8.FID
                                        left join T_BD_COMPANY t10 on t1.FCOMPANYID=t10.FID
                                        left join T_SAL_GROUP t11 on t11.FID=t1.FGROUPID
                                        left join T_BD_SHIPPINGCHANNELENTRY t12 on t12.FID=t11.FSHIPPINGCHANNELID
                                        left join 订单表 t14 on t14.FGUID=t1.订单表GUID
                                        left join T_BD_WAREHOUSE t15 on t15.fid=t1.fSTOCKID
left join (select FEXPRESSID,MAX(FLENGTH) Length,MAX(FWIDTH) Width,MAX(FHEIGHT) Height from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) t16 on t1.FID=t16.FEXPRESSID
                                        where 1=1 and isnull(t6.FISCOMBINE,'')<>1 and ISNULL(t1.FExpressCompany,'')<>'自送'
                                         and  {0} ",
 condition, froms);
                    // Looking up by this field keeps the SQL only up to "where 1=1 ". That drops
                    // the fixed exclusions and every filter built above, and the count and paged
                    // query below then run on this shortened SQL.
                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNoFindWillWay))
                    {
                        condition = string.Format(@" where  t1.FEXPRESSNO like '%{0}%'", EscapeSql(expressModel.ExpressNoFindWillWay));
                        sql = sql.Substring(0, sql.IndexOf("where 1=1 ")) + condition;
                        data = conn.Query<ExpressModel>(sql, expressModel).ToList();
                    }
                    // The count query reuses everything from the first "from", which relies on no
                    // selected column name containing that lowercase word.
                    var countsql = string.Format("select count(1) as Id " + sql.Substring(sql.IndexOf("from")));
                    iCount = conn.QueryFirstOrDefault<int>(countsql, expressModel);
                    // The default newest-first order is by id. A plain "已入库" status search sorts
                    // by storage date instead.
                    var order = "t1.FID desc";
                    if (Status == "已入库") {
                        order = " t1.FSTORAGEDATE desc ";
                    }
                    // OFFSET is limit*(page-1): limit 20 and page 3 skip 40 rows and fetch 20. SQL
                    // Server rejects a negative offset or a zero fetch, so page must be at least 1
                    // and limit above 0.
                    sql += string.Format(@"order by "+ order +"  OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ",(expressModel.limit*(expressModel.page-1)),expressModel.limit);
                    // Dapper maps each column alias onto the ExpressModel property of the same
                    // name; @Id and @Keywords bind from the reduced model.
                    data = conn.Query<ExpressModel>(sql, expressModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return data;
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so a value stays inside its SQL string literal: O'Neil
            // becomes O''Neil. A null input returns null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
