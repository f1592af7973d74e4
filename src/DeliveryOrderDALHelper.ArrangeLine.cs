/*
 * Loads one delivery line by id, with its driver and vehicle details, and then, if the line
 * exists, the delivery orders linked to it through T_SAL_DELIVER_LINE. Both queries use Dapper on
 * a single connection built from ConfigHelper, which the using block disposes. The order query can
 * be narrowed by order type and by saler, and its rows are attached to the line model's
 * deliveryOrders list.
 */
using Dapper;
using System;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// 根据Id查询派送路线详情及其派送订单
        /// </summary>
        /// <param name="model"></param>
        /// <param name="OrderType"></param>
        /// <returns></returns>
        public static V_DeliveryLineModel QueryDeliveryLineDetailById(V_DeliveryLineModel model, string OrderType)
        {
            V_DeliveryLineModel dlModel = new V_DeliveryLineModel();
            try
            {
                // Id is required, so the exception is thrown before any connection is opened.
                if (!model.Id.HasValue)
                {
                    throw new Exception("请传入运单号");
                }
                string strNamesql = "";
                // The saler clause is only added to the second query, where alias sw is the joined
                // T_SAL_WAYBILL. For example, SalerId 5 yields " and  (sw.FSALERID =5) ".
                if (model.SalerId.HasValue)
                {
                    strNamesql = string.Format(" and  (sw.FSALERID ={0}) ", model.SalerId);
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Style 20 in Convert formats the dates as text in yyyy-mm-dd hh:mi:ss form.
                    // The left joins keep the line row even when no driver or vehicle matches, and
                    // those columns then come back null.
                    string sql = string.Format(@"select sdl.FID Id, sdl.FNUMBER Number,sdl.FAREA Area,sdl.FSTATUS Status,sdl.FADDRESSCOUNT AddressCount,sdl.FVOLUME Volume,sdl.FREMARKS Remarks
                        ,Convert(nvarchar,sdl.FModifyDate,20) ModifyDate  ,Convert(nvarchar,sdl.FPICKUPTIME,20) PickUpTime 
                        ,sdl.FUNITPRICE UnitPrice,sdl.FOTHEREXPENSES OtherExpenses,sdl.FTOTALEXPENSES TotalExpenses,sdl.FADVANCECHARGE AdvanceCharge
                        ,sdl.FDRIVERID DriverId,sbs.FNAME DriverName,sbs.FTEL DriverTel,sbs.FADDRESS DriverAddress,sbs.FREGION Region,sbs.FAGE DriverAge
                        ,sdl.FVEHICLEID VehicleId,vbs.FNUMBER VehicleNo ,sdl.FDELIVERYDATEINFO DeliveryDateInfo
                        from T_SAL_DELIVERLINE sdl
                        left join T_BD_STAFF sbs on sbs.FID=sdl.FDRIVERID
                        left join T_BD_SUPPORTINFO vbs on sdl.FVEHICLEID=vbs.FID --车辆信息
                        where sdl.FID=@Id ;");
                    // FirstOrDefault returns null when no line row matches. The model created
                    // above is then replaced, the order query is skipped, and null is returned.
                    dlModel = conn.Query<V_DeliveryLineModel>(sql, new { Id = model.Id }).FirstOrDefault();
                    if (dlModel != null)
                    {
                        string OrderTypeSql = "";
                        // A null or whitespace OrderType adds no clause. The OrderType parameter
                        // is still passed to the query but is not used.
                        if (!string.IsNullOrWhiteSpace(OrderType))
                        {
                            OrderTypeSql = @" and sd.FORDERTYPE=@OrderType";
                        }
                        // Each isnull prefers the delivery order's own value and falls back to the
                        // container-waybill row, or to the waybill for Marks. A null UrgentLevel
                        // becomes 99, so unranked orders sort after ranked ones, and ties are
                        // ordered by newest FId first. Placeholder {0} takes the order-type clause
                        // and {1} the saler clause.
                        sql = string.Format(@"select sd.FID Id,sd.FSTATUS Status,sd.FNUMBER Number,isnull(sd.FVOLUME, scw.FDELIVERVOLUME) DeliverVolume
                                    ,isnull(sd.FISSHOWADDRESS, scw.FISSHOWADDRESS) IsShowAddress,isnull(sd.FMARKS, sw.FMARKS) Marks
                                           ,isnull(sd.FQTY,scw.FQTY) as QTY,isnull(sd.FWeight,scw.FWeight) Weight 
                                            ,mbs.FNAME ModiferName,Convert(nvarchar,sd.FModifyDate,20) ModifyDate,cbs.FNAME CreaterName,Convert(nvarchar,sd.FCREATEDATE,20) CreateDate
                                            ,sd.FShipToCountry ShipToCountry,cbsi.FNAME ShipToCountryName ,sd.FSHIPTOSTATE ShipToState,sd.FSHIPTOCITY ShipToCity,sd.FSHIPTOADDR ShipToADDR
                                            ,sd.FSHIPTOCONTACT ShipToContact,sd.FSHIPTOTEL ShipToTel,sd.FShipToPostCode ShipToPostCode,sd.FREMARKS Remarks
                                            ,Convert(nvarchar,sd.FSTORAGEDATE,20) StorageDate
                                            ,sd.FCONTAINERNO as ContainerNo,isnull(sd.FUrgentLevel,99) UrgentLevel
                                            from T_SAL_DELIVER sd
                                            left join T_BD_STAFF cbs on sd.FCREATERID=cbs.FId --创建人
                                            left join T_BD_STAFF mbs on sd.FMODIFIERID=mbs.FId --修改人
                                            left join T_BD_SUPPORTINFO cbsi on sd.FShipToCountry=cbsi.FID --收件人国家
											left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER
											left join T_SAL_CONTAINER sc on sc.FINSIDENO=sd.FCONTAINERNO
											left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID and scw.FCONTAINERID=sc.FID
                                            left join T_SAL_DELIVER_LINE sdl on sdl.FWAYBILLID=sd.FID
                                            where sdl.FLINEID=@Id {0} {1} order by isnull(sd.FUrgentLevel,99), sd.FId desc;",OrderTypeSql, strNamesql);
                        // Id here is the id read back from the line row, which matches model.Id
                        // because the first query filtered on it.
                        var deliveryOrders = conn.Query<V_DeliveryOrderModel>(sql, new { Id = dlModel.Id, OrderType = OrderType }).ToList();
                        dlModel.deliveryOrders = deliveryOrders;
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dlModel;
        }


        /// <summary>
        /// 派送单安排路线
        /// </summary>
        /// <returns></returns>
        public static bool DeliveryArrangeLine(UserSession userSession,V_DeliveryLineModel V_deliveryLineModel)
        {
            return false;
        }

    }
}
