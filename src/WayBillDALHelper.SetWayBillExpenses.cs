/*
 * Sets the freight and fee breakdown on a waybill whose fee record is waiting for a freight
 * update, then records and announces the change. SetWayBillExpenses normalizes the incoming model
 * and copies its fees into a WayBillFeeDetailsModel, from which
 * CommonFunctionHelper.GetSearchFormate builds the UPDATE clauses. On one connection it checks the
 * fee row's payment status, updates the fee row and the waybill remarks, writes an operation log
 * and notifies the customer. Afterwards, depending on the session's login company, it queues a
 * weight and fee payload or tries a prepayment write-off. Exceptions are logged with the model and
 * rethrown, and the result tells whether the fee update changed a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Data.SqlTypes;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 待更新运费的运单才允许设置费用
        /// </summary>
        public static bool SetWayBillExpenses(WayBillModel wayBillModel, UserSession userSession)
        {

            // Stays false unless the fee UPDATE affects at least one row; it also decides whether
            // the waybill remarks are written.
            bool flag = false;
            try
            {

                // Status is not copied into the fee model below, so clearing it here shows up in
                // later uses of wayBillModel, such as the JSON stored in the operation log.
                if (wayBillModel.OrderType == "传统运单")
                {
                    wayBillModel.Status = null;
                }

                // Null or non-positive volume weight, ratio and coupon all become 0, so the coupon
                // subtracted for ActualPayment is never negative; for example a coupon of -5 is
                // treated as 0.
                if (wayBillModel.VolumeWeight == null || wayBillModel.VolumeWeight <= 0)
                {
                    wayBillModel.VolumeWeight = 0;
                }
                if (wayBillModel.CalRadio == null || wayBillModel.CalRadio <= 0)
                {
                    wayBillModel.CalRadio = 0;
                }
                if (wayBillModel.Coupon == null || wayBillModel.Coupon <= 0)
                {
                    wayBillModel.Coupon = 0;
                }

                // The amounts are captured from wayBillModel at this point. A MembershipDiscount
                // of 0 is stored as 100, ForkliftFee stays null when absent, and ActualPayment is
                // TotalAmount minus Coupon, e.g. 120 - 20 = 100. SetFreightTime is the local time
                // as a culture-formatted string.
                WayBillFeeDetailsModel wayBillFeeDetailsModel = new WayBillFeeDetailsModel
                {
                    Id = wayBillModel.FeeId,
                    UnitPrice = wayBillModel.UnitPrice,
                    ChargeVolume = wayBillModel.ChargeVolume,
                    MembershipAmount = wayBillModel.MembershipAmount,
                    IsForbidMembership = wayBillModel.IsForbidMembership,
                    MembershipDiscount = wayBillModel.MembershipDiscount == 0 ? 100 : wayBillModel.MembershipDiscount,
                    Freight = wayBillModel.Freight,
                    Tax = wayBillModel.Tax,
                    SST = wayBillModel.SST,
                    ExtrasAmount = wayBillModel.ExtrasAmount,
                    DeliveryCharge = wayBillModel.DeliveryCharge,
                    PackingCharge = wayBillModel.PackingCharge,
                    SpecialOperationFee = wayBillModel.SpecialOperationFee,
                    OverweightCount = wayBillModel.OverweightCount,
                    OverweightPrice = wayBillModel.OverweightPrice,
                    ForkliftFee = wayBillModel.ForkliftFee == null ? (decimal?)null : Convert.ToDecimal(wayBillModel.ForkliftFee),
                    PayCharge = wayBillModel.PayCharge,
                    FumigationCost = wayBillModel.FumigationCost,
                    InsuranceCost = wayBillModel.InsuranceCost,
                    CustomsClearanceFee = wayBillModel.CustomsClearanceFee,
                    TotalAmount = wayBillModel.TotalAmount,
                    CostFreight = wayBillModel.CostFreight,
                    PaymentStatus = PaymentStatus.TobePaid,
                    PreferentialAmount = wayBillModel.PreferentialAmount,
                    OVERWEIGHTFEE = wayBillModel.OVERWEIGHTFEE,
                    SURCHARGE = wayBillModel.SURCHARGE,
                    EXTRALONGFEE = wayBillModel.EXTRALONGFEE,
                    VolumeWeight = wayBillModel.VolumeWeight,
                    CalRadio = wayBillModel.CalRadio,
                    ActualPayment = wayBillModel.TotalAmount - wayBillModel.Coupon,
                    Coupon = wayBillModel.Coupon,
                    SetFreightTime= DateTime.Now.ToString(),
                };

                // A FormNO containing "DL_" in any letter case marks an agent waybill. For those,
                // the special operation price and unit are nulled; otherwise they are copied from
                // the request. The same test picks the fee table further down.
                if (!string.IsNullOrWhiteSpace(wayBillModel.FormNO) && wayBillModel.FormNO.ToUpper().Contains("DL_"))
                {
                    wayBillFeeDetailsModel.SpecialOperationPrice = null;
                    wayBillFeeDetailsModel.SpecialOperationUnit = null;
                }
                else
                {
                    wayBillFeeDetailsModel.SpecialOperationPrice = wayBillModel.SpecialOperationPrice;
                    wayBillFeeDetailsModel.SpecialOperationUnit = wayBillModel.SpecialOperationUnit;
                }

                // The formula derived from the fee values takes priority, and the caller's
                // CalculationFormula is used only when GetFormula returns blank.
                var formula = GetFormula(wayBillFeeDetailsModel);
                if (string.IsNullOrWhiteSpace(formula))
                {
                    formula = wayBillModel.CalculationFormula;
                }
                wayBillFeeDetailsModel.Formula = formula;

                // Must run after Formula and the special operation fields are set, because the SET
                // clause and key predicate are built from this model.
                SearchFormateModel searchInfo = CommonFunctionHelper.GetSearchFormate(wayBillFeeDetailsModel);

                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Guard query: it returns a row only when the fee row with this Id has the
                    // updatedFreight status, and brings back the waybill's customer and payment
                    // method through the left join.
                    string checkSql = $@"select a.FWayBillId as WayBillId,a.FCustomerId as CustomerId,b.FPAYMENTMETHOD as PaymentMethod from T_SAL_WAYBILL_FEE a 
                                                    left join T_SAL_WAYBILL b on a.FWayBillId=b.FId
                                                    where a.FId=@Id and a.FPaymentStatus=@PaymentStatus ;";
                    if (!string.IsNullOrWhiteSpace(wayBillModel.FormNO) && wayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {////代理运单
                        // Agent waybills keep their fees in T_SAL_WAYBILL_FEE_A, so the table name
                        // is swapped in the query text. The joined T_SAL_WAYBILL name does not
                        // contain "_FEE" and is left unchanged.
                        checkSql = checkSql.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                    }
                    var checkModel = con.QueryFirstOrDefault<WayBillModel>(checkSql, new { Id = wayBillFeeDetailsModel.Id, PaymentStatus = PaymentStatus.updatedFreight }, null, null, null);
                    // A missing row means the fee record does not exist or is not awaiting a
                    // freight update. The exception goes to the outer handler, which logs and
                    // rethrows it, so nothing is written.
                    if (checkModel is null)
                    {
                        throw new Exception("该运单状态不对，只有【待更新运费】的运单才允许设置运费，请检查！");
                    }
                    else
                    {
                        // CalculationTotalAmount works on wayBillModel, not on the fee model built
                        // above. Later reads of wayBillModel.TotalAmount, in the notifications and
                        // the weight payload, see whatever that call leaves.
                        if (checkModel.PaymentMethod != "1")
                        {
                            WayBillDALHelper.CalculationTotalAmount(wayBillModel);
                        }
                    }

                    // Dapper binds the parameters from wayBillFeeDetailsModel's properties, so the
                    // names in UpdateField and PKField must match them.
                    string sql = $@"Update T_SAL_WAYBILL_FEE set {searchInfo.UpdateField}
                                                                where {searchInfo.PKField} ;";
                    if (!string.IsNullOrWhiteSpace(wayBillModel.FormNO) && wayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {////代理运单
                        sql = sql.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                    }
                    int iResult = con.Execute(sql, wayBillFeeDetailsModel);

                    // Written whatever the row count turns out to be.
                    logger.Info($"运单{wayBillModel.Id}设置运费成功" + JsonConvert.SerializeObject(wayBillFeeDetailsModel));

                    if (iResult > 0)
                    {
                        flag = true;
                    }

                    // Blank remarks are stored as empty strings. IsInsurance is written in its
                    // interpolated string form, which is empty when the value is null.
                    if (flag)
                    {
                        sql = "";
                        string remark = "";
                        if (!string.IsNullOrWhiteSpace(wayBillModel.Remarks))
                        {
                            remark = wayBillModel.Remarks;
                        }
                        string billRemark = "";
                        if (!string.IsNullOrWhiteSpace(wayBillModel.BillRemarks))
                        {
                            billRemark = wayBillModel.BillRemarks;
                        }
                        sql += "update T_SAL_WAYBILL set FRemarks=@Remarks,FBillRemarks=@BillRemarks,FISINSURANCE=@IsInsurance where FId=@Id; ";
                        con.Execute(sql, new { Remarks = remark, BillRemarks = billRemark, IsInsurance = $"{wayBillModel.IsInsurance}", Id = wayBillModel.Id });

                    }

                    // The operation log goes through the same connection and is written even when
                    // the fee update changed no row.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = wayBillModel.ModifierId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "设置运费",
                        Contents = $"运单{wayBillModel.Id}设置运费",
                        JsonData = JsonConvert.SerializeObject(wayBillModel)
                    }, con);

                    // CustomerId comes from the guard query; the credit lookup further down relies
                    // on it.
                    wayBillModel.CustomerId = checkModel.CustomerId;
                    logger.Info($"运单{wayBillModel.Id}设置运费成功" + JsonConvert.SerializeObject(wayBillModel));
                    #region 推送消息
                    // Query<dynamic> lets the OpenId, ClientId and Company aliases be read as
                    // members below; FirstOrDefault gives null when the customer is not found.
                    sql = $@"select FOPENID as OpenId,FCLIENTID as ClientId,FCOMPANY as Company from T_BD_CUSTOMER where FID=@Id";
                    var customerObj = con.Query<dynamic>(sql, new { Id = checkModel.CustomerId }, null, true, null, null).FirstOrDefault();
                    if (customerObj != null)
                    {
                        // Notifications go out only when a session is given and its login company
                        // is not the excluded value.
                        if (userSession != null)
                        {
                            if (userSession.LoginCompany != "东马")
                            {
                                // The applet message is sent only to customers with an OpenId. The
                                // company short name is looked up through the cache using the
                                // customer's Company value.
                                if (!string.IsNullOrWhiteSpace(customerObj.OpenId))
                                {
                                    AppletMessageModel appletMessageModel = new AppletMessageModel();
                                    appletMessageModel.Token = wayBillModel.Token;
                                    appletMessageModel.ExpressNO = wayBillModel.Number;
                                    appletMessageModel.openid = customerObj.OpenId;
                                    appletMessageModel.templateId = "YOUR_TEMPLATE_ID";
                                    appletMessageModel.OrderId = wayBillModel.Id.ToString();
                                    appletMessageModel.Freight = wayBillModel.TotalAmount;
                                    appletMessageModel.OperationDate = DateTime.Now.ToString();
                                    appletMessageModel.Marks = wayBillModel.Marks;
                                    appletMessageModel.Status = PaymentStatus.TobePaid;
                                    V_CompanyInfoModel companyInfo = CommonCache.GetCompanyInfo(customerObj.Company);
                                    appletMessageModel.CompanyName = companyInfo.ShortName;

                                    AppletMessageDALHelper.AddPushMessage(appletMessageModel, userSession);
                                }
                                // The literal text "null" is rejected as well as blank, so a
                                // stored placeholder does not produce a push.
                                if (!string.IsNullOrWhiteSpace(customerObj.ClientId)&& customerObj.ClientId!= "null")
                                {
                                    AppletMessageModel messageModel = new AppletMessageModel();
                                    messageModel.ClientId = customerObj.ClientId;
                                    messageModel.Title = "订单待付款通知";
                                    messageModel.Boby = string.Format("您的运单{0}运费为{1},请及时付款。", wayBillModel.Id.ToString(), wayBillModel.TotalAmount);
                                    bool res = getuiAPi.GeTuiPushToSingle(messageModel);

                                }
                            }
                        }
                    }

                    #endregion
                }

                // A single-entry list of the fee components as strings, attached to the weight
                // payload in the next branch.
                var feecollection = new List<Feecollection>();
                var f = new Feecollection();
                f.CustomsClearanceFee = wayBillFeeDetailsModel.CustomsClearanceFee.ToString();
                f.DeliveryCharge = wayBillFeeDetailsModel.DeliveryCharge.ToString();
                f.ExtrasAmount = wayBillFeeDetailsModel.ExtrasAmount.ToString();
                f.FumigationCost = wayBillFeeDetailsModel.FumigationCost.ToString();
                f.InsuranceCost = wayBillFeeDetailsModel.InsuranceCost.ToString();
                f.PackingCharge = wayBillFeeDetailsModel.PackingCharge.ToString();
                f.PayCharge = wayBillFeeDetailsModel.PayCharge.ToString();
                f.SpecialOperationFee = wayBillFeeDetailsModel.SpecialOperationFee.ToString();
                f.Tax = wayBillFeeDetailsModel.Tax.ToString();
                f.SST = wayBillFeeDetailsModel.SST.ToString();
                feecollection.Add(f);
                // This branch and the following one run only when a session is given, as the
                // notification block also tolerates none.
                if (userSession != null && userSession.LoginCompany == "集豹")
                {

                    // If the dimension query returns no rows, an empty OrderWeightInfo is used and
                    // only the fields set below are filled in.
                    var orderWeightInfo = new OrderWeightInfo();
                    string expressno = "";
                    using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string volumeSql = "select flength length,fwidth width,fheight height,fvolume volume from T_SAL_WAYBILL_v where fwaybillid=" + wayBillModel.Id;
                        var parcelVoidList = connection.Query<OrderWeightInfo>(volumeSql).ToList();
                        if (parcelVoidList.Count > 0)
                        {
                            orderWeightInfo = parcelVoidList.FirstOrDefault();

                        }
                    }
                    string cmd = "select  c.FEXPRESSNO,A.fshippingchannelid from T_SAL_WAYBILL a left join T_SAL_WAYBILL_E b on a.fid=b.FWAYBILLID left join  T_SAL_DELIVERYEXPRESS c on  b.FEXPRESSID=c.FID where a.fid=" + wayBillModel.Id;

                    // Rows[0] needs the waybill to exist. If no row comes back, or
                    // fshippingchannelid is DBNull, an exception reaches the outer handler and is
                    // logged and rethrown, after the fee update has already been written.
                    var res = SqlHelper.Query(cmd).Tables[0];
                    expressno = res.Rows[0]["FEXPRESSNO"].ToString();
                    wayBillModel.ShippingChannelId = Convert.ToInt64(res.Rows[0]["fshippingchannelid"]);
                    orderWeightInfo.orderid = wayBillModel.Id;
                    orderWeightInfo.amount = wayBillModel.TotalAmount.ToString();
                    orderWeightInfo.chargeweight = wayBillModel.ChargeVolume.ToString();
                    orderWeightInfo.feecollection = feecollection;

                    orderWeightInfo.shippingchannelid = wayBillModel.ShippingChannelId;

                    orderWeightInfo.weight = wayBillModel.Weight.ToString();
                    var orderWeightInfoJson = JsonConvert.SerializeObject(orderWeightInfo);
                    // The serialized payload is queued with the express number and the session
                    // company as its keys.
                    WuKongDALHelper.InsertPushData(orderWeightInfoJson, "订单信息", expressno, userSession.Company.ToString());

                }




                // The block has its own empty catch, so any failure in the credit lookup or the
                // write-off leaves the returned flag unchanged.
                if (userSession != null && userSession.LoginCompany == "诚邦")
                {
                    try
                    {
                        using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                        {
                            // The write-off is attempted only when the customer's remaining credit
                            // is a positive amount; a null or zero balance skips it.
                            string creditSql = "select FREMAINDERAMOUNT RemainderAmount from T_BD_CUSTOMERCREDIT where FCUSTOMERID=" + wayBillModel.CustomerId;
                            var remainderamount = connection.Query<decimal?>(creditSql).FirstOrDefault();
                            if (remainderamount != null && remainderamount > 0)
                            {
                                bool isSuccess = WriteOffDALHelper.CheckAndWriteOffWayBillExpenses(userSession, wayBillModel, true);
                            }


                        }

                    }
                    catch { }


                    ////进行预付款核销


                }

            }
            catch (Exception err)
            {

                // Logs the model as it stood when the failure happened and rethrows, so callers
                // never get false for a failed write.
                logger.Error("设置运费失败!" + JsonConvert.SerializeObject(wayBillModel));
                throw err;
            }

            // True only when the fee UPDATE affected at least one row.
            return flag;

        }
    }
}
