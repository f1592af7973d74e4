/*
 * Looks up one waybill from a caller-supplied identifier and returns its photo rows, filled in
 * with header details and package dimension records. A header query resolves the input to a
 * waybill id. Two queries on the open connection then fetch that waybill's image rows and its
 * weight and size rows by the id. Header values are copied onto the first photo row. When the
 * waybill has no photos, they go onto a single new row instead, so the caller still gets the
 * header and dimensions.
 */
using Dapper;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Org.BouncyCastle.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单相关业务方法
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询运单包裹信息列表
        /// </summary>
        /// <param name="waybillPhotoModel">运单model</param>
        /// <returns>成功则返回运单包裹信息列表，否则抛出异常</returns>
        public static List<WaybillPhotoModel> QueryWaybillPackInfo(WaybillPhotoModel waybillPhotoModel)
        {
            StringBuilder sql = new StringBuilder();
            List<WaybillPhotoModel> result;
            // Blank or whitespace-only input is rejected before any connection is opened.
            if (string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
                throw new Exception("运单号不允许为空！");

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == ConnectionState.Closed) { conn.Open(); }


                // The one parameter is compared with the waybill number, with the id converted to
                // text, and with an express tracking number reached through the extension join, so
                // any of the three identifiers finds the waybill.
                sql=new StringBuilder(string.Format(@"select sw.FID as Id,sw.FREMARKS Remarks,bsch.FNAME ShippingChannelName,sw.FNUMBER Number
                                   ,sw.FCustRemarks CustRemarks,sw.FCUSTOMERID CustomerId,bc.FNUMBER CustomerNumber,bc.FNAME CustomerName
                                   from T_SAL_WAYBILL sw left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
                                   left join T_SAL_WAYBILL_E swe on sw.FID=swe.FWAYBILLID
                                   left join T_SAL_DELIVERYEXPRESS sde on swe.FEXPRESSID=sde.FID
                                   left join T_BD_SHIPPINGCHANNELENTRY bsch on sw.FSHIPPINGCHANNELID=bsch.FID
                                   where sw.FNUMBER=@Number or convert(varchar,sw.FID)=@Number or sde.FEXPRESSNO=@Number;"));

                List<dynamic> lsData = CommonDALHelper.QueryData(sql.ToString(), new { Number = waybillPhotoModel.WaybillNumber }).ToList();
                string Remarks = "", ShippingChannelName = "", WaybillNumber = "", CustRemarks = "", CustomerNumber = "";
                // An empty result throws a message that includes the searched value.
                if (lsData == null || !(lsData.Count > 0))
                {
                    string msg = string.Format("运单号为{0}的运单不存在！", waybillPhotoModel.WaybillNumber);
                    throw new Exception(msg);
                }

                // Only the first row is read. If the parameter matches several waybills, or the
                // left joins repeat a row, the other rows are ignored.
                Remarks = lsData[0].Remarks;
                ShippingChannelName = lsData[0].ShippingChannelName;
                WaybillNumber = lsData[0].Number;
                CustRemarks = lsData[0].CustRemarks;
                // Example: customer number C001 with name Acme gives "C001(Acme)", while a blank
                // name leaves just "C001".
                CustomerNumber = lsData[0].CustomerNumber + (!string.IsNullOrWhiteSpace(lsData[0].CustomerName) ? "(" + lsData[0].CustomerName + ")" : "");

                sql = new StringBuilder(string.Format(@"select FWAYBILLID as WaybillId,FWaybillNumber as  WaybillNumber,FIMAGEURI as ImageUri from T_SAL_WAYBILL_I where FWAYBILLID=@Id ;"));

                // The id from the header row is the key for both follow-up queries, which run on
                // the connection opened above.
                var list = conn.Query<WaybillPhotoModel>(sql.ToString(), new { Id = lsData[0].Id }, null, true, null, null).ToList();

                ///查询泡数
                sql = new StringBuilder(string.Format(@"select FWAYBILLID as WaybillId,FWEIGHT Weight,FLENGTH Length,FWIDTH Width,FHEIGHT Height from T_SAL_WAYBILL_V where FWAYBILLID=@Id ;"));
                var lstWaybillVolumes = conn.Query<WayBillVolumeModel>(sql.ToString(), new { Id = lsData[0].Id }, null, true, null, null).ToList();

                if (list != null && list.Count > 0)
                {
                    // Only the first photo row receives the header values. Each value replaces the
                    // row's own only when it is non-blank, so a blank header number leaves the
                    // WaybillNumber read from T_SAL_WAYBILL_I in place.
                    if (!string.IsNullOrWhiteSpace(Remarks))
                        list[0].Remarks = Remarks;
                    if (!string.IsNullOrWhiteSpace(ShippingChannelName))
                        list[0].ShippingChannelName = ShippingChannelName;
                    if (!string.IsNullOrWhiteSpace(WaybillNumber))
                        list[0].WaybillNumber = WaybillNumber;
                    if (!string.IsNullOrWhiteSpace(CustRemarks))
                        list[0].CustRemarks = CustRemarks;
                    if (!string.IsNullOrWhiteSpace(CustomerNumber))
                        list[0].CustomerNumber = CustomerNumber;
                    // Here dimension rows are attached only when some exist, whereas the branch
                    // below assigns the list even when it is empty.
                    if (lstWaybillVolumes != null && lstWaybillVolumes.Count > 0) list[0].wayBillVolumes = lstWaybillVolumes;
                }

                else {
                    // With no photo rows, one row holding just the header fields and dimensions is
                    // added, so the returned list is never empty.
                    list.Add(new WaybillPhotoModel()
                    {
                        WaybillId = lsData[0].Id,
                        WaybillNumber = WaybillNumber,
                        Remarks = Remarks,
                        ShippingChannelName = ShippingChannelName,
                        CustRemarks=CustRemarks,
                        CustomerNumber= CustomerNumber,
                        wayBillVolumes= lstWaybillVolumes
                    });
                }

                result = list;
            }

            return result;
        }
    }
}
