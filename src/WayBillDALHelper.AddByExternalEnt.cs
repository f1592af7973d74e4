/*
 * Converts a waybill pushed by an external caller into an internal waybill model and hands it to
 * AddWayBillByOperator to be saved. Required text fields are checked one by one and copied across.
 * The shipping method name and the goods nature are turned into ids, and the company and port are
 * set to fixed ids. Piece count and total volume are required; when no per-piece volume list is
 * sent, one row is built from the totals with made-up dimensions. A customer number, if given, is
 * first checked against T_SAL_WAYBILL so it cannot be inserted twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Dapper;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Each validation failure throws a plain Exception with a Chinese message, so the first
        /// missing or invalid field stops processing before anything is written.
        /// </summary>
        public static string AddWayBillByExternal_ENT(UserSession oUserSession, V_WayBillModel v_WayBillModel)
        {
            // Scale used to make up dimensions for volume rows that lack them: length becomes
            // volume × 100, and width and height become 100, so their product equals volume ×
            // 1,000,000.
            int dir = 100;
            // Returned unchanged when the save does not yield a positive id.
            string waybillid = "-1";
            try
            {
                

                logger.Info("接收的到的参数："+StringUtils.JsonToString(v_WayBillModel));

                // The connection is used only for the customer-number lookup; Dapper opens and
                // closes it around that query.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    WayBillModel wayBillModel = new WayBillModel();
                    
                    // The creator is taken from the session rather than from the pushed data, and
                    // the order type is fixed to the traditional waybill kind.
                    wayBillModel.CreaterId = oUserSession.UserId;
                    wayBillModel.OrderType = "传统运单";
                    string sql = "";
                    #region 货物品名验证

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.GoodsName))
                    {
                        throw new Exception("货物品名必须传入值");
                    }
                    else
                    {
                        wayBillModel.GoodsName = v_WayBillModel.GoodsName;
                    }
                    #endregion

                    #region 唛头验证

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                    {
                        throw new Exception("唛头必须传入值");
                    }
                    else
                    {
                        wayBillModel.Marks = v_WayBillModel.Marks;
                    }

                    #endregion

                    #region 收货人验证

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Consignees))
                    {
                        throw new Exception("收货人必须传入值");
                    }
                    else
                    {
                        wayBillModel.Consignees = v_WayBillModel.Consignees;
                    }

                    #endregion

                    #region 收货人电话验证

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Tel))
                    {
                        throw new Exception("收货人电话必须传入值");
                    }
                    else
                    {
                        wayBillModel.Tel = v_WayBillModel.Tel;
                    }

                    #endregion

                    #region 收货人地址验证

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Address))
                    {
                        throw new Exception("收货人地址必须传入值");
                    }
                    else
                    {
                        wayBillModel.Address = v_WayBillModel.Address;
                    }

                    #endregion

                    #region 收货人邮编验证

                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Postcode))
                    {
                        throw new Exception("收货人邮编必须传入值");
                    }
                    else
                    {
                        wayBillModel.Postcode = v_WayBillModel.Postcode;
                    }

                    #endregion

                    #region 公司id赋值
                    // Company id is set to the fixed value 8 whatever the input says.
                    wayBillModel.CompanyId = 8;
                    #endregion

                    #region 运输方式
                    string shippingMethodName = v_WayBillModel.ShippingMethodName;
                    // Matched exactly against three names; any other value, including null or a
                    // name with extra spaces, falls to default and rejects the waybill.
                    switch (shippingMethodName)
                    {
                        case "海运大包":
                            wayBillModel.ShippingMethodId = 14;
                            break;
                        case "海运小包":
                            wayBillModel.ShippingMethodId = 15;
                            break;
                        case "空运":
                            wayBillModel.ShippingMethodId = 16;
                            break;
                        default:
                            throw new Exception($"没有找到名称为{shippingMethodName}的运输方式，请检查！！！");
                    }
                    #endregion

                    #region 货物性质
                    //货物性质
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.GoodsNatureName))
                    {
                        throw new Exception("推送的运单的货物性质没有");
                    }

                    // The goods nature name is the lookup key into the cached support info; a
                    // missing entry, or an Id that is null or not positive, rejects the waybill.
                    SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(v_WayBillModel.GoodsNatureName);
                    if (supportInfoModel == null || supportInfoModel.Id == null || supportInfoModel.Id <= 0)
                    {
                        throw new Exception("推送的运单的货物性质在星桥没有");
                    }
                    else
                    {
                        long? GoodsNatureId = supportInfoModel.Id;
                        wayBillModel.GoodsNatureId = GoodsNatureId;
                    }
                    #endregion

                    #region 始发港口

                    // Departure port is fixed rather than taken from the input.
                    wayBillModel.PortId = 17;

                    #endregion

                    #region 附属物
                    //附属物
                    if (v_WayBillModel.ExpressCollection != null)
                    {
                        // Attachments are copied only when the list has entries; a null or empty
                        // list leaves the new model's own value untouched.
                        if (v_WayBillModel.ExpressCollection.Count > 0)
                        {
                            wayBillModel.ExpressCollection = v_WayBillModel.ExpressCollection;
                        }
                    }
                    #endregion

                    #region 件数体积重量

                    int qty = 1;
                    decimal weight = 0;
                    decimal volume = 0;
                    decimal length = 0;
                    decimal width = 0;
                    decimal height = 0;

                    // Piece count must be present and positive; it also becomes the QTY of the
                    // fallback volume row built below.
                    if (v_WayBillModel.QTY == null || v_WayBillModel.QTY <= 0)
                    {
                        throw new Exception("请传入运单件数！");
                    }
                    qty = Convert.ToInt32(v_WayBillModel.QTY);

                    // A missing or non-positive weight is not an error; weight then stays 0.
                    if (v_WayBillModel.Weight != null && v_WayBillModel.Weight > 0)
                    {
                        weight = (decimal)v_WayBillModel.Weight;
                    }
                    else//如果没有传入重量，那举吨为0。
                    {
                    }

                    if (v_WayBillModel.Volume == null || v_WayBillModel.Volume <= 0)
                    {
                        throw new Exception("请传入运单体积！");
                    }

                    volume = (decimal)v_WayBillModel.Volume;


                    // Whole-waybill dimensions made from the total, e.g. Volume 2.5 gives 250 ×
                    // 100 × 100. They are used only when no per-piece list was sent.
                    length = (decimal)(v_WayBillModel.Volume * 100);
                    width = 100;
                    height = 100;

                    if (v_WayBillModel.VolumeCollection != null && v_WayBillModel.VolumeCollection.Count > 0)
                    {
                        foreach (var item in v_WayBillModel.VolumeCollection)
                        {

                            if (item.Volume == null || item.Volume <= 0)
                            {
                                throw new Exception("体积必须大于零");
                            }
                            // If any of the three dimensions is missing or not positive, all three
                            // are overwritten. For example, Volume 0.3 with Width 0 becomes 30 ×
                            // 100 × 100. The caller's items are changed in place.
                            if (item.Volume > 0 && (item.Length == null || item.Length <= 0 || item.Width == null || item.Width <= 0 || item.Height == null || item.Height <= 0))
                            {
                                item.Length = item.Volume * dir;
                                item.Width = dir;
                                item.Height = dir;
                            }
                        }
                        wayBillModel.VolumeCollection = v_WayBillModel.VolumeCollection;
                    }
                    else
                    {
                        //本次添加后的依据
                        v_WayBillModel.VolumeCollection = new List<WayBillVolumeModel>();
                        // The fallback row carries the totals with IsFullVolume "0". It is also
                        // stored back on the input model, so the caller can see the list
                        // afterwards.
                        v_WayBillModel.VolumeCollection.Add(new WayBillVolumeModel()
                        {
                            Volume = volume,
                            Length = length,
                            Width = width,
                            Height = height,
                            Weight = weight,
                            QTY = qty,
                            IsFullVolume = "0"
                        });
                        wayBillModel.VolumeCollection = v_WayBillModel.VolumeCollection;
                    }

                    #endregion

                    #region 客户单号

                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustNumer))
                    {
                        // Any existing row with the same FCUSTNUMER and a positive FID stops the
                        // insert; when no customer number is sent, no duplicate check is made.
                        sql = string.Format("select FID from T_SAL_WAYBILL where FCUSTNUMER=@CustNumer");
                        long? waybillid1 = conn.QueryFirstOrDefault<long?>(sql, new { CustNumer = v_WayBillModel.CustNumer });
                        if (waybillid1 != null && waybillid1 > 0)
                        {
                            throw new Exception($"客户单号{v_WayBillModel.CustNumer}不可重复插入！！！");
                        }
                        wayBillModel.CustNumer = v_WayBillModel.CustNumer;
                    }

                    #endregion

                    logger.Info("外部调用接口的参数转换：" + StringUtils.JsonToString(wayBillModel));
                    // Only the converted model is passed on, so input fields not copied above
                    // never reach the save.
                    long WayBillId = AddWayBillByOperator(oUserSession, wayBillModel);
                    if(WayBillId>0)
                    {
                        // A positive id is returned as text with a suffix, e.g. 1234 becomes
                        // "1234_E".
                        waybillid = WayBillId.ToString()+"_E";
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, whether from validation or from the database, is passed on to
                // the caller, so "-1" is returned only when the save gives a non-positive id.
                throw ex;
            }
            return waybillid;
        }
    }
}
