/*
 * Validates an externally supplied waybill request, turns it into a WayBillModel using lookups
 * against customer, port and existing-waybill tables over one SqlConnection, and hands the result
 * to AddWayBillByOperator, whose value it returns. Checks run in a fixed order and throw an
 * Exception carrying a message at the first failure, so that order decides which message the
 * caller sees. A separate helper fills in channel and supplier IDs from the shipping method for
 * certain login companies when no channel has been set yet.
 */
using Dapper;
using System;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 根据运输方式自动匹配运输渠道及仓库供应商
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        private static WayBillModel AutomaticRecodeShippingChannel(WayBillModel wayBillModel, UserSession userSession)
        {
            #region 解决海外派送产品的赔付统计操作数据不一致
            // 解决海外派送产品的赔付统计操作数据不一致
            if ((wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId < 1) && wayBillModel.ShippingMethodId > 0 && userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "银合" || userSession.LoginCompany == "飞鸟"))
            {
                // Only method IDs 14, 15 and 16 are handled; any other ShippingMethodId leaves
                // both fields unchanged. For example, method 15 gets channel 37 and supplier 26.
                if (wayBillModel.ShippingMethodId == 14)
                {
                    wayBillModel.ShippingChannelId = 38;
                    wayBillModel.ChannelSupplierId = 27;
                }
                else if (wayBillModel.ShippingMethodId == 15)
                {
                    wayBillModel.ShippingChannelId = 37;
                    wayBillModel.ChannelSupplierId = 26;
                }
                else if (wayBillModel.ShippingMethodId == 16)
                {
                    wayBillModel.ShippingChannelId = 33;
                    wayBillModel.ChannelSupplierId = 16;
                }
            }
            #endregion

            #region  14 海运大包----1，15 海运小包----不变，16 空运----5
            // The company name tested here cannot equal either name tested above, so at most one
            // of the two blocks changes the model. This block sets only ShippingChannelId and
            // leaves ChannelSupplierId as it was.
            if ((wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId < 1) && wayBillModel.ShippingMethodId > 0 && (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "鑫宏"))
            {
                if (wayBillModel.ShippingMethodId == 14)
                {
                    wayBillModel.ShippingChannelId = 1;
                }
                else if (wayBillModel.ShippingMethodId == 15)
                {
                }
                else if (wayBillModel.ShippingMethodId == 16)
                {
                    // Method 15 passes through the empty branch above, so its channel stays null
                    // or below 1. Method 16 gets channel 5.
                    wayBillModel.ShippingChannelId = 5;
                }
            }
            #endregion
            // The instance passed in is modified in place and returned, not copied.
            return wayBillModel;
        }

        #region  【新的运单插入接口】

        /// <summary>
        /// 【新的运单插入接口】
        /// </summary>
        /// <param name="oUserSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static long AddWayBillByExternal(UserSession oUserSession, V_WayBillModel v_WayBillModel)
        {
            // On success this is replaced by AddWayBillByOperator's return value. A failure is
            // rethrown, not returned.
            long rs = -1;
            try
            {
                // The whole incoming object is logged as JSON before any check runs, so rejected
                // requests are logged too.
                logger.Info("AddWayBillByExternal接收的到的参数：" + StringUtils.JsonToString(v_WayBillModel));
                // This one connection is shared by the customer, port and duplicate-number
                // queries. AddWayBillByOperator receives only the session and the model, not this
                // connection.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    #region 传入的参数验证

                    #region 根据传入的参数拼装要插入的实体类
                    // CreaterId comes from the session and OrderType is fixed; every other field
                    // is copied from the request below.
                    WayBillModel oWayBillModel = new WayBillModel();
                    //创建人
                    oWayBillModel.CreaterId = oUserSession.UserId;
                    //单据类型固定为传统运单
                    oWayBillModel.OrderType = "传统运单";

                    string sql = "";
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.GoodsName))
                    {
                        throw new Exception("货物品名必须传入值");
                    }
                    oWayBillModel.GoodsName = v_WayBillModel.GoodsName;

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                    {
                        throw new Exception("唛头必须传入值");
                    }
                    // Only Marks is trimmed; the other text fields are stored exactly as received.
                    oWayBillModel.Marks = v_WayBillModel.Marks.Trim();

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Consignees))
                    {
                        throw new Exception("收货人必须传入值");
                    }
                    oWayBillModel.Consignees = v_WayBillModel.Consignees;

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Tel))
                    {
                        throw new Exception("收货人电话必须传入值");
                    }
                    oWayBillModel.Tel = v_WayBillModel.Tel;

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Address))
                    {
                        throw new Exception("收货人地址必须传入值");
                    }
                    oWayBillModel.Address = v_WayBillModel.Address;

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Postcode))
                    {
                        throw new Exception("收货人邮编必须传入值");
                    }
                    oWayBillModel.Postcode = v_WayBillModel.Postcode;

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.GoodsNatureName))
                    {
                        throw new Exception("货物性质必须传入值");
                    }
                    // The name is trimmed only for this comparison. Only two names are accepted,
                    // mapping to IDs 5 and 4; any other name throws.
                    if (v_WayBillModel.GoodsNatureName.Trim() == "敏感货物")
                        oWayBillModel.GoodsNatureId = 5;
                    else if (v_WayBillModel.GoodsNatureName.Trim() == "普通货物")
                        oWayBillModel.GoodsNatureId = 4;
                    else
                    {
                        throw new Exception("货物性质暂只支持敏感货物和普通货物两种");
                    }


                    if (v_WayBillModel.CompanyId == null || v_WayBillModel.CompanyId <= 0)
                    {
                        throw new Exception("请传入CompanyId的值");

                    }
                    // A null or non-positive CompanyId has already thrown, so this conversion only
                    // sees positive values.
                    oWayBillModel.CompanyId = Convert.ToInt32(v_WayBillModel.CompanyId);


                    //验证客户
                    string customerNumber = v_WayBillModel.CustomerNumber;
                    sql = string.Format(@"SELECT FID from T_BD_CUSTOMER where FNUMBER=@Number");
                    // CustomerNumber is not checked for blank beforehand. A null value makes
                    // FNUMBER=NULL, which matches no row, so the request fails with the not-found
                    // message below.
                    long? customerId = conn.QueryFirstOrDefault<long?>(sql, new { Number = customerNumber });
                    if ((customerId != null && customerId > 0))
                    {
                        oWayBillModel.CustomerId = customerId;
                    }
                    else
                    {
                        throw new Exception(string.Format("没有找到客户编码为{0}的客户，请检查！！！", customerNumber));
                    }

                    string shippingMethodName = v_WayBillModel.ShippingMethodName;
                    // The name must match exactly, with no trimming. For example, "空运" gives 16,
                    // the same ID the channel helper treats as its third case.
                    switch (shippingMethodName)
                    {
                        case "海运大包":
                            oWayBillModel.ShippingMethodId = 14;
                            break;
                        case "海运小包":
                            oWayBillModel.ShippingMethodId = 15;
                            break;
                        case "空运":
                            oWayBillModel.ShippingMethodId = 16;
                            break;
                        default:
                            throw new Exception(string.Format("没有找到名称为{0}的运输方式，请检查！！！", shippingMethodName));
                    }


                    if (string.IsNullOrWhiteSpace(v_WayBillModel.PortName))
                    {
                        throw new Exception("目的港名称必须传入值");
                    }
                    // For company 3 this rewrites the caller's request object before the port
                    // lookup, so the caller sees the changed PortName afterwards.
                    if (v_WayBillModel.CompanyId == 3 && v_WayBillModel.PortName == "西马")
                    {
                        v_WayBillModel.PortName = "西马（义乌）";
                    }

                    // FSUPPORTINFOTYPEID=3 limits the name search to one category of support
                    // records. If several rows share the name, the first row returned is used.
                    sql = string.Format(@"select FID from T_BD_SUPPORTINFO where FSUPPORTINFOTYPEID=3 and FNAME=@Name");
                    long? portId = conn.QueryFirstOrDefault<long?>(sql, new { Name = v_WayBillModel.PortName });
                    if ((portId != null && portId > 0))
                    {
                        oWayBillModel.PortId = portId;
                    }
                    else
                    {
                        throw new Exception(string.Format("没有找到名称为{0}的目的港，请检查！！！", v_WayBillModel.PortName));
                    }


                    // The collections are assigned by reference, and only when non-empty;
                    // otherwise the model keeps whatever it held by default.
                    if (v_WayBillModel.ExpressCollection != null && v_WayBillModel.ExpressCollection.Count > 0)
                    {
                        oWayBillModel.ExpressCollection = v_WayBillModel.ExpressCollection;
                    }
                    if (v_WayBillModel.VolumeCollection != null && v_WayBillModel.VolumeCollection.Count > 0)
                    {
                        oWayBillModel.VolumeCollection = v_WayBillModel.VolumeCollection;
                    }
                    // The uniqueness check runs only when a customer number is given. A blank
                    // value skips both the check and the assignment.
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustNumer))
                    {
                        sql = string.Format(@"select FID from T_SAL_WAYBILL where FCUSTNUMER=@CustNumer");
                        long? waybill_id = conn.QueryFirstOrDefault<long?>(sql, new
                        {
                            CustNumer = v_WayBillModel.CustNumer
                        });
                        if ((waybill_id != null && waybill_id > 0))
                        {
                            // Any existing waybill row with the same FCUSTNUMER rejects the
                            // request, whichever customer it belongs to.
                            throw new Exception(string.Format("客户单号{0}不可重复插入！！！", v_WayBillModel.CustNumer));
                        }
                        oWayBillModel.CustNumer = v_WayBillModel.CustNumer;
                    }
                    #endregion
                    // Runs only after every check above has passed; its result becomes this
                    // method's return value.
                    rs = AddWayBillByOperator(oUserSession, oWayBillModel);
                    #endregion
                }
            }
            catch (Exception ex)
            {

                // Every failure from validation, lookups or AddWayBillByOperator reaches the
                // caller as an exception.
                throw ex;
            }
            return rs;
        }
        #endregion

    }

}
