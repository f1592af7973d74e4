/*
 * Reads and changes waybill payment state and pushes waybills to TT, all through Dapper on a new
 * SqlConnection per call. QueryUnpaidWayBill builds a WHERE string from the search model, the
 * session's company and port scope, a date range and keywords. It then either returns that SQL as
 * text for counting, or rewrites the view-style column names into table aliases and runs a joined
 * query. WayBillPaid and ReturnWayBillPaymentStatus move fee rows between the paid and
 * awaiting-freight-update states after checking that every requested waybill qualifies. A FormNO
 * containing "DL" switches either of them to the _A view and table. BatchPushWaybill_TT loads up
 * to 200 waybills, attaches their volume and express details, sends them through its overload and
 * flags them as pushed.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
       

        /// <summary>
        /// 查询待付款的运单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryUnpaidWayBill(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Filled only by the joined query below; in count mode it holds one model that carries
            // SQL text instead.
            var lstResult = new List<V_WayBillModel>();
            try
            {

                // Company is taken out of the model before GetSearchFormate reads it, so it is not
                // turned into a generic query field. It is applied later on its own, after only
                // numeric ids are kept.
                string Company = "";
                if (v_WayBillModel != null)
                {
                    Company = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }


                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);

                // " 1=1 " lets every later condition be appended uniformly as " and ...".
                var WhereStr = " 1=1 ";
                // A primary-key search uses the @Id parameter, which Dapper binds from
                // v_WayBillModel.Id at the final query. Otherwise the formatted QueryField is
                // appended with the a. prefix, which the alias rewrite further down depends on.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    WhereStr += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                {
                    WhereStr += " and a." + searchFormateModel.QueryField;
                }


                // BegEndDate is expected as "A - B" and splits into [A, B], so the separator must
                // be present for index 1 to exist. The range is ignored when keywords are given. A
                // row matches when its loading date falls within A..B inclusive, or when it has no
                // loading date and its delivery date falls within A..B. DATEDIFF(dd,x,'A')<=0
                // means x is on or after A. Single quotes are doubled because the dates are
                // inlined.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] BegEndDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                    {
                        WhereStr += string.Format(@" and (DATEDIFF(dd,t5.LoadingDate,'{0}')<=0 and DATEDIFF(dd,t5.LoadingDate,'{1}')>=0 
                                                  or (DATEDIFF(dd,t1.FDeliveryDate,'{0}')<=0 and DATEDIFF(dd,t1.FDeliveryDate,'{1}')>=0 
                                                   and isnull(t5.LoadingDate,'')='' ))
                                                ", BegEndDate[0].Replace("'", "''"), BegEndDate[1].Replace("'", "''"));
                    }
                }
                // Keywords are wrapped in % for a LIKE match before the helper extends WhereStr
                // through ref. The helper is expected to reference the @Keywords parameter, which
                // Dapper binds from the model.
                if (v_WayBillModel.FormNO != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords.Trim());
                    string PropertyName = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref WhereStr);
                }
                // Limits rows to the session's companies. When the session company equals the head
                // company id, only waybills whose customer type is customer are shown.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    if (userSession.Company == CommonCache.GetHeadCompanyId())
                    {
                        //表示登录的是总公司 则只显示客户公司的运单
                        WhereStr += string.Format(" and a.CustomerType = '{1}'  and a.CompanyId in ({0}) ", userSession.AllCompany,CustomerType.customer);
                    }
                    else
                    {
                        WhereStr += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                    }
                }
                // Limits rows to the ports listed in the session's AllCountry value.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    WhereStr += string.Format(" and a.PortId in ({0}) ", userSession.AllCountry);
                }
                if (!string.IsNullOrWhiteSpace(Company))
                {
                    // Each comma-separated entry is trimmed of spaces and single quotes, and only
                    // entries that parse as long are kept. For example, "'12', x,7" yields in
                    // (12,7). If none parse, in (NULL) matches no rows, so an explicit but invalid
                    // company filter returns nothing rather than everything.
                    var companyIds = Company.Split(',').Select(x => x.Trim().Trim('\'')).Where(x => long.TryParse(x, out long companyId)).ToList();
                    WhereStr += string.Format(" and a.CompanyId in ({0}) ", companyIds.Count > 0 ? string.Join(",", companyIds) : "NULL");
                }
                // Adds the default process-status condition for this form number to WhereStr
                // through ref.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref WhereStr);
                // Count mode runs no query. It returns one model whose platform field carries a
                // count statement over V_SAL_WAYBILL_Fee, labelled with FormNO. This happens
                // before the alias rewrite, so the a.* names still refer to the view.
                if (v_WayBillModel.platform == "count")
                {
                    var b = new V_WayBillModel();
                    b.platform = String.Format(@"select '{1}' as FormNumber, count(1) as CountStatus from (select * from  V_SAL_WayBill_Fee where  Status in ('待出货','部分出货','已出货', '待转大包', '已转大包','已签收','已扣货') 
                                                 ) a  where  
                                                      {0} ", WhereStr, v_WayBillModel.FormNO);
                    lstResult.Add(b);
                    return lstResult;
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {


                    //临时需求：显示装柜时间，排序按照最近日期排序，如果没有装柜，则按照预计出货时间
                    string strSqlCmd = "";
                    // The order of these replacements matters. The specific names must be mapped
                    // before the generic "a." to "t1.F" rule catches them. For example,
                    // "a.CompanyId" becomes "t1.FCompanyId", while "a.CustomerName" first becomes
                    // "t1.FCustomerName" and then t4.FNAME on the line after next.
                    WhereStr = WhereStr.Replace("a.CustomerType", "t2.FCustomerType");
                    WhereStr = WhereStr.Replace("PaymentStatus", "t2.FPaymentStatus");
                    WhereStr = WhereStr.Replace("PostStationName", "t11.FNAME");
                    WhereStr = WhereStr.Replace("a.", "t1.F");
                    WhereStr = WhereStr.Replace("t1.FCustomerName", "t4.FNAME");
                    WhereStr = WhereStr.Replace("t1.FCustomerNumber", "t4.FNUMBER");
                    // The t5 subquery gives the latest container loading date per waybill; its
                    // LoadingDate falls back to the delivery date, and rows sort by it and then by
                    // id descending. DeductionStatus defaults to the Released status when null,
                    // and rows already in the Paid payment status are excluded.
                    strSqlCmd = string.Format(@"select t1.FId as Id, t1.FNUMBER as Number, t4.FNUMBER as CustomerNumber, t4.FNAME as CustomerName, 
                        t1.FQTY as QTY,t1.FWEIGHT as Weight,t2.FCustomerId as CustomerId,t4.FCurrencyId as CurrencyId,t1.FSHIPPINGCHANNELID as ShippingChannelId,
                        t1.FGoodsNatureId,t1.FVolume as Volume,t1.FGoodsName as GoodsName,FDELIVERYCOMPANYID as DeliveryCompanyId,FISPAYMENT_D as IsPayment_D,
                        t3.FNUMBER  as ShippingMethodNumber,t3.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t1.FBillRemarks BillRemarks,
                        t1.FRemarks as Remarks,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName,t2.FFumigationCost as FumigationCost,
                        t2.FWriteOffStatus as WriteOffStatus,t2.FWriteOffAmount as WriteOffAmount,t2.FFreight as Freight,t2.FTax as Tax,t2.FExtrasAmount as ExtrasAmount,t2.FID as FeeId,t2.FChargeVolume as ChargeVolume,
                        t2.FDELIVERYCHARGE as DeliveryCharge,t2.FPACKINGCHARGE as PackingCharge,t2.FSPECIALOPERATIONFEE as SpecialOperationFee,t2.FPAYCHARGE as PayCharge,t2.FTOTALAMOUNT as TotalAmount,
                        t1.FCUSTOMERVOLUME as CustomerVolume,t2.FUNITPRICE as UnitPrice,t2.FPREFERENTIALAMOUNT as  PreferentialAmount,t1.FTRACKNO as TrackNo,t2.FCOSTFREIGHT as CostFreight,
                        t2.FCustomsClearanceFee as CustomsClearanceFee,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate,t1.FSHIPMENTID as ShipmentId,t2.FINSURANCECOST as InsuranceCost,
                        t1.FCUSTNUMER as CustNumer,t1.FCOMPANYID as CompanyId,t7.FCOMPANYNAME as CompanyName,t1.FCONFIRMWEIGHT AS ConfirmWeight,t1.FCONFIRMVOLUME AS ConfirmVolume ,
                        t2.FPAYMENTSTATUS AS PaymentStatus,t1.FMARKS as Marks,t1.FCreateDate as CreateDate,t1.FORDERTYPE AS OrderType,
                        t1.FStatus as Status,t1.FSALERID as SalerId,t8.FName as SalerName ,isnull(t5.LoadingDate,CONVERT(nvarchar,t1.FDELIVERYDATE,20)) LoadingDate,
                        t2.FACTUALPAYMENT ActualPayment,t2.FCOUPON as Coupon,t12.FName as PortName,t1.FStorageDate StorageDate,
                        isnull(t1.FDEDUCTIONSTATUS,'{1}') DeductionStatus
                           from T_SAL_WAYBILL t1 left join T_SAL_WAYBILL_FEE t2 on t1.FID=t2.FWAYBILLID 
                        left join T_BD_SUPPORTINFO t3 on t1.FSHIPPINGMETHODID=t3.FID
                        left join T_BD_CUSTOMER t4 on t2.FCUSTOMERID=t4.FID 
                        left join (select max( CONVERT(nvarchar,FLOADINGDATE,20)) LoadingDate, b.FWAYBILLID from T_SAL_CONTAINER a left join T_SAL_CONTAINER_W b 
                                        on a.FID = b.FCONTAINERID group by b.FWAYBILLID) t5 on t5.FWAYBILLID = t1.FID
                      
                        left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FSHIPPINGCHANNELID=t6.FID
                        left join T_BD_COMPANY t7 on t1.FCOMPANYID=t7.FID
                        left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                        left join T_BD_SUPPORTINFO t12 on t1.FPortId=t12.FID
                        
                        where  {0}  and t2.FPAYMENTSTATUS <> '{2}'
                        order by LoadingDate, t1.FId desc;", WhereStr, WayBillStatus.Released, PaymentStatus.Paid);

                    // Dapper binds @Id and the keyword parameters from the properties of
                    // v_WayBillModel itself.
                    lstResult = conn.Query<V_WayBillModel>(strSqlCmd, v_WayBillModel).ToList();
                }
            }
            catch (Exception ex)
            {
                // Rethrows the caught exception to the caller, so any failure in building or
                // running the query reaches the caller rather than an empty list.
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 直接转已付款
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        public static bool WayBillPaid(BatchWaybillModel batchWaybillModel, UserSession userSession)
        {
            var IsSuccess = false;
            try
            {
                // At least one entry is required; entries are tried first as ids and then as
                // waybill numbers.
                if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count < 1)
                {
                    throw new Exception(string.Format("请传入运单的Id"));
                }
                // Each of three login company values narrows the allowed waybills. Two restrict by
                // a fixed list of customer numbers, and the third restricts by one company id, but
                // only for form number "LNT".
                var strCustomerNumber = "";
                var strCompanyId = "";
                if (userSession.LoginCompany == "银合")
                {
                    strCustomerNumber = "'W1','L1'";
                }
                else if (userSession.LoginCompany == "正奇")
                {
                    strCustomerNumber = "'Q7568','zhengqi','LEE-6265','MIROVIA-1003'";
                }
                else if (userSession.LoginCompany == "蓝翼" && batchWaybillModel.FormNO == "LNT")
                {
                    strCompanyId = "31";
                }
                // The customer or company restriction of this login company, put on the query by id
                // and on the fallback query by number alike.
                var strRestriction = "";
                // Because of the else-if chain above, at most one of the two restriction strings
                // is non-empty, so strRestriction carries a single trailing clause.
                if (!string.IsNullOrWhiteSpace(strCustomerNumber))
                {
                    strRestriction = string.Format(" and CustomerNumber in ({0});", strCustomerNumber);
                }
                if (!string.IsNullOrWhiteSpace(strCompanyId))
                {
                    strRestriction += string.Format(" and CompanyId in ({0});", strCompanyId);
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var strSqlCmdQuery = string.Format(@"select  PaymentStatus,Number,CustomerNumber,Id,ActualPayment,CompanyId from V_SAL_WAYBILL_FEE 
                                                    where Id in @Ids ");
                    // A form number containing "DL", in any case, reads from the _A view instead.
                    // The update further down switches to the matching _A table under the same
                    // test.
                    if (!string.IsNullOrWhiteSpace(batchWaybillModel.FormNO) && batchWaybillModel.FormNO.ToUpper().Contains("DL"))
                    {
                        //表示必须是只能操作前置仓的才行
                        strSqlCmdQuery = strSqlCmdQuery.Replace("V_SAL_WAYBILL_FEE", "V_SAL_WAYBILL_FEE_A");
                    }
                    strSqlCmdQuery += strRestriction;
                    // Dapper expands the list into an IN parameter list. The restriction can
                    // filter rows out here, which the count check below then reports.
                    List<V_WayBillModel> ListResult = conn.Query<V_WayBillModel>(strSqlCmdQuery, new { Ids = batchWaybillModel.WaybillIds }).ToList();

                    // When nothing matches by id, the same entries are retried as waybill numbers
                    // against the same view and restriction.
                    if (ListResult == null || ListResult.Count < 1)
                    {



                        //对运单编号再查询一次
                        strSqlCmdQuery = string.Format(@"select  PaymentStatus,Number,CustomerNumber,Id,ActualPayment,CompanyId from V_SAL_WAYBILL_FEE 
                                                    where Number in @Numbers ");
                        if (!string.IsNullOrWhiteSpace(batchWaybillModel.FormNO) && batchWaybillModel.FormNO.ToUpper().Contains("DL"))
                        {
                            //表示必须是只能操作前置仓的才行
                            strSqlCmdQuery = strSqlCmdQuery.Replace("V_SAL_WAYBILL_FEE", "V_SAL_WAYBILL_FEE_A");
                        }
                        strSqlCmdQuery += strRestriction;
                        ListResult = conn.Query<V_WayBillModel>(strSqlCmdQuery, new { Numbers = batchWaybillModel.WaybillIds }).ToList();
                        // On a match by number, WaybillIds is replaced by the found ids, so the
                        // count check and the update both work on ids.
                        if (ListResult != null && ListResult.Count > 0)
                        {
                            //将运单号转成id
                            batchWaybillModel.WaybillIds = ListResult.Select(e => e.Id.ToString()).ToList();
                        }

                    }
                    // Nothing was found by id or by number, so the operation is refused.
                    if (ListResult == null || ListResult.Count < 1)
                    {
                        throw new Exception(string.Format("传入的运单都不支持此操作，待更新运费运单才支持此操作"));
                    }
                    // Every requested entry must resolve. For example, 3 entries with 2 rows found
                    // throws, and no partial update is made.
                    if (ListResult.Count != batchWaybillModel.WaybillIds.Count)
                    {
                        if (userSession.LoginCompany == "银合")
                            throw new Exception(string.Format("客户是示例客户A和示例客户B的运单才支持此操作"));
                        else
                            throw new Exception(string.Format("传入的运单，有运单不支持此操作"));
                    }
                    // For all but two login company values, every found waybill must be in the
                    // awaiting-freight-update payment status. The error message lists the numbers
                    // that are not.
                    if (userSession.LoginCompany != "蓝鲸灵" && userSession.LoginCompany != "东马")
                    {
                        var ListNotPaymentStatus = ListResult.Where(w => w.PaymentStatus != PaymentStatus.updatedFreight).Select(s => s.Number).ToList();
                        if (ListNotPaymentStatus != null && ListNotPaymentStatus.Count > 0)
                        {
                            throw new Exception(string.Format(@"{0}运单付款状态不是待更新运费，待更新运费的运单才支持此操作", string.Join(",", ListNotPaymentStatus.ToArray())));
                        }
                    }
                    // For this login company, the payment-status check is replaced by a rule that
                    // ActualPayment must be null or zero.
                    if (userSession.LoginCompany == "东马")
                    {
                        var ListNotPaymentStatus = ListResult.Where(w => w.ActualPayment.HasValue && w.ActualPayment != 0).Select(s => s.Number).ToList();
                        if (ListNotPaymentStatus.Count > 0)
                        {
                            throw new Exception(string.Format(@"{0}运单实付金额不为0，实付金额为0的运单才支持此操作", string.Join(",", ListNotPaymentStatus.ToArray())));
                        }
                    }
                    //转已付款
                    var strSqlCmd = string.Format(@"update  T_SAL_WAYBILL_FEE set FPaymentStatus=@Status,FACTUALPAYMENT=0,FCOUPON=0,FTOTALAMOUNT=0.00,
                                            FMODIFIERID=@ModifierId,FMODIFYDATE=getdate() where FWaybillID in @Ids;");
                    if (!string.IsNullOrWhiteSpace(batchWaybillModel.FormNO) && batchWaybillModel.FormNO.ToUpper().Contains("DL"))
                    {
                        strSqlCmd = strSqlCmd.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                    }
                    // i is the number of affected rows, so success only means at least one row
                    // changed.
                    var i = conn.Execute(strSqlCmd, new { Status = PaymentStatus.Paid, ModifierId = userSession.UserId, Ids = batchWaybillModel.WaybillIds });
                    IsSuccess = i > 0 ? true : false;
                    if (IsSuccess)
                    {
                        logger.Info("直接转已付款成功，参数：" + StringUtils.JsonToString(batchWaybillModel));
                    }
                    else
                    {
                        logger.Warn("直接转已付款失败，参数：" + StringUtils.JsonToString(batchWaybillModel));
                        // When no row changed, a warning is logged and an exception is thrown, so
                        // the caller never receives false from this path.
                        throw new Exception("系统内部异常,直接转已付款失败");
                    }
                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace.
                throw;
            }
            return IsSuccess;
        }



        /// <summary>
        /// 退回待更新运费
        /// </summary>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        public static bool ReturnWayBillPaymentStatus(BatchWaybillModel batchWaybillModel, UserSession userSession)
        {
            var IsSuccess = false;
            try
            {
                // At least one id is required; unlike WayBillPaid, entries are never retried as
                // waybill numbers.
                if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count < 1)
                {
                    throw new Exception(string.Format("请传入运单的Id"));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A waybill only qualifies when it is Paid and both its actual payment and its
                    // total amount are zero, which is the state WayBillPaid leaves behind.
                    var strSqlCmdQuery = string.Format(@"select  PaymentStatus,Number,CustomerNumber,Id from V_SAL_WAYBILL_FEE 
                                                    where Id in @Ids and ActualPayment=0 and TOTALAMOUNT=0 and PaymentStatus=@Status ;");
                    if (!string.IsNullOrWhiteSpace(batchWaybillModel.FormNO) && batchWaybillModel.FormNO.ToUpper().Contains("DL"))
                    {
                        //表示必须是只能操作前置仓的才行
                        strSqlCmdQuery = strSqlCmdQuery.Replace("V_SAL_WAYBILL_FEE", "V_SAL_WAYBILL_FEE_A");
                    }
                    List<V_WayBillModel> ListResult = conn.Query<V_WayBillModel>(strSqlCmdQuery, new { Ids = batchWaybillModel.WaybillIds, Status = PaymentStatus.Paid }).ToList();
                    if (ListResult == null || ListResult.Count < 1)
                    {
                        throw new Exception(string.Format("传入的运单都不支持此操作，已付款并且付款金额为0的运单才支持此操作"));
                    }
                    // Every id must qualify; if any does not, nothing is updated.
                    if (batchWaybillModel.WaybillIds.Count != ListResult.Count)
                    {
                        throw new Exception(string.Format("已付款并且付款金额为0的运单才支持此操作"));
                    }

                    //退回待更新运费
                    strSqlCmdQuery = string.Format(@"update  T_SAL_WAYBILL_FEE set FPaymentStatus=@Status,
                                            FMODIFIERID=@ModifierId,FMODIFYDATE=getdate() where FWaybillID in @Ids;");
                    if (!string.IsNullOrWhiteSpace(batchWaybillModel.FormNO) && batchWaybillModel.FormNO.ToUpper().Contains("DL"))
                    {
                        strSqlCmdQuery = strSqlCmdQuery.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                    }
                    // Only the status and modifier are reset, so the amounts that WayBillPaid
                    // zeroed stay zero.
                    var i = conn.Execute(strSqlCmdQuery, new
                    {
                        Status = PaymentStatus.updatedFreight,
                        ModifierId = userSession.UserId,
                        Ids = batchWaybillModel.WaybillIds
                    });
                    IsSuccess = i > 0 ? true : false;
                    if (IsSuccess)
                    {
                        logger.Info("退回到待更新运费成功，参数：" + StringUtils.JsonToString(batchWaybillModel));
                    }
                    else
                    {
                        // A zero-row update is only logged, and the method then returns false
                        // instead of throwing.
                        logger.Error("退回到待更新运费失败，参数：" + StringUtils.JsonToString(batchWaybillModel));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return IsSuccess;
        }

        /// <summary>
        /// 将待推送的运单推送到TT
        /// </summary>
        /// <param name="batchWaybillDeclare"></param>
        /// <returns></returns>
        public static bool BatchPushWaybill_TT(BatchWaybillDeclare batchWaybillDeclare, UserSession userSession)
        {
            var IsSuccess = false;
            try
            {
                List<V_WayBillModel> ListResult = new List<V_WayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var strSqlCmd = "";
                    //默认取前200条
                    var strWhere = " where t2.FNUMBER='T2' and isnull(t1.FISPUSH_TT,0)=0 ";
                    if (batchWaybillDeclare != null && (batchWaybillDeclare.lstWayBillId != null && batchWaybillDeclare.lstWayBillId.Count > 0))
                    {
                        strWhere = string.Format(" where t2.FNUMBER='T2' and t1.FId in @Ids ");
                    }
                    //查询基本信息
                    strSqlCmd = string.Format(@"select top 200 t1.FNUMBER as Number,t1.FId as Id ,FISPUSH as IsPush
                    ,t1.FQTY as QTY,t1.FWEIGHT as Weight,t1.FVOLUME as Volume,t1.FGOODSNAME as GoodsName
                    ,CONVERT(nvarchar,t1.FSTORAGEDATE,20)as StorageDate
                    ,t4.FNUMBER as ShippingMethodNumber,t4.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t5.FNAME as GoodsNatureName,t1.FSTATUS as Status,t1.FREMARKS as Remarks
                    ,t1.FGOODSNATUREID as GoodsNatureId,t5.FNAME as GoodsNatureName,t5.FNUMBER as GoodsNatureNumber
                    ,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate
                    ,t1.FORDERTYPE AS OrderType,t1.FPORTID as PortId ,t10.FNAME AS PortName,t10.FNumber as PortNumber
                    ,t1.FPostcode as Postcode, t1.FAddress as Address,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FConsignees as Consignees 
                    , t1.FState as State, t1.FCity as City, t1.FArea as Area
                    from T_SAL_WAYBILL t1
                    left join T_BD_CUSTOMER t2 on t1.FCUSTOMERId=t2.FId
                    left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                    left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
                    left join T_BD_SUPPORTINFO t10 on t1.FPORTID=t10.FID
                     {0};", strWhere);

                    // @Ids is bound on every call and is only used when the id form of the WHERE
                    // clause was chosen.
                    ListResult = conn.Query<V_WayBillModel>(strSqlCmd, new { Ids = batchWaybillDeclare.lstWayBillId }).ToList();

                    if (ListResult == null || !(ListResult.Count > 0))
                    {
                        // When ids were given, the message joins lstWayBillNumber rather than the
                        // ids, so that list is expected to carry the matching numbers.
                        if (batchWaybillDeclare != null && (batchWaybillDeclare.lstWayBillId != null && batchWaybillDeclare.lstWayBillId.Count > 0))
                        {
                            throw new Exception(string.Format("运单{0}未在示例物流找到，请核查", string.Join(",", batchWaybillDeclare.lstWayBillNumber.ToArray())));
                        }
                        else
                        {
                            throw new Exception(string.Format("暂无需要拉取的运单"));
                        }
                    }

                    foreach (var s in ListResult)
                    {
                        // Number is overwritten with the id plus "_Y" before sending; for example,
                        // Id 1050 is sent as "1050_Y". Per the existing comment, this keeps the
                        // index unique.
                        s.Number = s.Id.ToString() + "_Y";//为了保持索引唯一
                        //查询体积

                        strSqlCmd = string.Format(@"select a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume
                                        from T_SAL_WAYBILL_V a  where a.FWAYBILLID=@Id;");
                        // Volume rows and express details are loaded on the same open connection,
                        // one query each per waybill. Empty results leave the model's collections
                        // untouched.
                        var vw = conn.Query<WayBillVolumeModel>(strSqlCmd, new { Id = s.Id }).ToList();
                        if (vw != null && vw.Count > 0) s.VolumeCollection = vw;

                        var c = QueryExpressDetails(conn, s);
                        if (c != null && c.ExpressDetailsCollection != null && c.ExpressDetailsCollection.Count > 0)
                        {
                            s.ExpressDetailsCollection = c.ExpressDetailsCollection;
                        }
                    }

                    HttpResponseModel result = new HttpResponseModel();
                    // The overload that takes the list and the token performs the actual push, and
                    // only a Success code counts as success.
                    result = BatchPushWaybill_TT(ListResult, batchWaybillDeclare.Token);
                    IsSuccess = result.code == HttpResponseCode.Success ? true : false;
                    if (IsSuccess)
                    {

                        // Only a successful push flags the rows with FISPUSH_TT=1. Failed rows
                        // stay unflagged, so the default query picks them up again on the next
                        // call.
                        var strUpdateCmd = string.Format(@"update T_SAL_WAYBILL set FISPUSH_TT=1 where FID in @Ids");
                        conn.Execute(strUpdateCmd, new { Ids = ListResult.Select(i => i.Id).ToList() });
                        logger.Info(string.Format("运单{0}推送到TT成功,参数：{1}", string.Join(",", ListResult.Select(i => i.Id).ToList().ToArray()),
                             JsonConvert.SerializeObject(ListResult)));
                    }
                    else
                    {
                        logger.Error(string.Format("运单{0}推送TT失败,参数：{1}", string.Join(",", ListResult.Select(i => i.Id).ToList().ToArray()),
                             JsonConvert.SerializeObject(ListResult)));
                        // A failed push surfaces the remote message as an exception after logging
                        // the payload.
                        throw new Exception(result.msg);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return IsSuccess;
        }
    }
}
