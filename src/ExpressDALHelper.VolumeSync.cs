/*
 * Copies parcel volume data into waybill volume data, and loads a parcel together with its volume
 * and product rows. The sync method runs entirely on the caller's connection and transaction. It
 * reads the waybill volume rows already stored under the express number and stops if the waybill
 * is shipped out or the parcel is in a container. Otherwise it deletes those rows, copies the
 * parcel's volume rows to each waybill linked to the parcel, and recomputes the waybill totals.
 * The lookup method opens its own connection and fills the model returned by QueryExpress with its
 * child rows.
 */
using log4net.Filter;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using log4net;
using Dapper;
using System.Data.SqlClient;
#pragma warning disable CS1591
namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 同步快递体积到运单体积
        /// </summary>
        /// <param name="ExpressNo">运单号</param>
        /// <param name="oDapper">SqlConnecton对象</param>
        /// <param name="oDbTransaction">sql事务</param>
        /// <param name="userSession">当前登录人的session</param>
        public static void SyncExpressToWayvillVolume(string ExpressNo, SqlConnection oDapper, System.Data.IDbTransaction oDbTransaction, UserSession userSession)
        {

            // Holds the waybill id of the last row read in the loop. It stays 0 when no rows
            // match, and is later passed as @Id to the totals update.
            long? iWayBillId = 0;
            // The left joins add the waybill status and any container link, so each row can be
            // checked before it is deleted. With a single string value, in (@ExpressNo) compares
            // against that one express number.
            string sSQL = @"
            select swv.FID,	swv.FWAYBILLID,swv.FLENGTH,swv.FWIDTH,swv.FHEIGHT,swv.FVOLUME,swv.FWEIGHT,swv.FQTY,
            swv.FISFULLVOLUME,swv.FEXPRESSNUMBER,swv.FWAYBILLNUMBER	,swv.FBATCHNO,swv.FEXPRESSCOMPANY,swv.FCREATERID,
            swv.FCREATEDATE,swv.FGOODSNAME,swv.FGOODSENNAME,swv.FPCS,swv.FPICTURE,swv.FREMARKS,swv.FUNITWEIGHT,
            swv.FREFERENCENUMBER, sw.FSTATUS, scw.FCONTAINERID 
            from T_SAL_WAYBILL_V swv  
            left join T_SAL_WAYBILL sw on sw.FID = swv.FWAYBILLID
            left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID = sw.FID
            where swv.FEXPRESSNUMBER in (@ExpressNo) and swv.FEXPRESSNUMBER is not null and swv.FEXPRESSNUMBER != ''";
            // Dapper buffers query results by default, so the deletes run inside the loop do not
            // disturb the rows being read here.
            var oExpress = oDapper.Query<dynamic>(sSQL, new { ExpressNo }, oDbTransaction);
            if (oExpress != null) { 
            foreach (var item in oExpress)
            {
                    long? iWVId = item.FID;
                    string sExpressNO = item.FEXPRESSNUMBER;
                    string FSTATUS = item.FSTATUS;
                    long? iContainerId = item.FCONTAINERID;
                    iWayBillId = item.FWAYBILLID;
                    // Any throw in this loop ends the whole sync. Deletes already made for earlier
                    // rows stay pending in the caller's transaction, so undoing them depends on
                    // the caller rolling it back.
                    if (string.IsNullOrWhiteSpace(sExpressNO))
                    {
                        throw new Exception("快递单号不存在。");
                    }
                    // A waybill whose status is shipped out (已出库) blocks the sync, so its volume
                    // can no longer be replaced here.
                    if(!string.IsNullOrWhiteSpace(FSTATUS) && FSTATUS == "已出库")
                    {
                        throw new Exception("操作失败:快递单号已出库。");
                    }
                    // A positive container id means the parcel is already loaded into a container.
                    // A null or zero id lets the row pass.
                    if (iContainerId != null && iContainerId > 0)
                    {
                        throw new Exception("操作失败:快递已装柜。");
                    }
                    // Besides the express number, the delete is narrowed to the exact row by FID
                    // and by its waybill.
                    sSQL = " delete from T_SAL_WAYBILL_V where FID = @Id and FWAYBILLID = @WayBillId and FEXPRESSNUMBER in (@sExpressNO) and FEXPRESSNUMBER is not null and FEXPRESSNUMBER != ''";
                    int iAffectRows = oDapper.Execute(sSQL, new { Id = iWVId, WayBillId = iWayBillId, sExpressNO }, oDbTransaction);
                    // Each removed row is logged as JSON with all selected columns, which keeps a
                    // record of the volume that was replaced.
                    logger.Info("同步快递体积到运单体积成功！ 删除的原运单体积数据:" + JsonConvert.SerializeObject(item));
                }
                }
            //获取对应的快递体积数据
            sSQL = @"
                insert into T_SAL_WAYBILL_V(FWAYBILLID, FLENGTH, FWIDTH, FHEIGHT, FVOLUME, FWEIGHT, FQTY, FISFULLVOLUME, FEXPRESSNUMBER, FWAYBILLNUMBER)
                select swe.FWAYBILLID, sdv.FLENGTH, sdv.FWIDTH, sdv.FHEIGHT, sdv.FVOLUME, sdv.FWEIGHT, sdv.FQTY, sdv.FISFULLVOLUME, sd.FEXPRESSNO, sw.FNUMBER
                from T_SAL_DELIVERYEXPRESS_V sdv
                left join T_SAL_DELIVERYEXPRESS sd on sd.FID = sdv.FEXPRESSID
                left join T_SAL_WAYBILL_E swe on swe.FEXPRESSID = sdv.FEXPRESSID
                left join T_SAL_WAYBILL sw on sw.FID = swe.FWAYBILLID
                where sd.FEXPRESSNO in (@ExpressNo)  and swe.FWAYBILLID is not null";
            // Inserts one waybill volume row for each pair of parcel volume row and linked
            // waybill, taking the waybill number from T_SAL_WAYBILL. For example, two parcel
            // volume rows and one linked waybill give two new rows, while a parcel with no waybill
            // link inserts nothing. The totals update that follows sums all volume rows per
            // waybill. It rounds weight and volume to three decimals, keeps the raw sum in
            // FCUSTOMERVOLUME, and writes 0 where no rows exist.
            oDapper.Execute(sSQL, new { ExpressNo }, oDbTransaction);
            // Totals are recalculated for the bill that held the old volume rows and for every
            // bill the parcel is now linked to, including a parcel with no earlier volume rows.
            if (oExpress != null)
            {
                //计算运单统计数据
                oDapper.Execute(@"update t1 set FQTY=ISNULL((select sum(FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                ,FTOTALDECLAREDVALUE=Isnull((select sum(FAMOUNT) as FAMOUNT from T_SAL_WAYBILL_D e  where e.FWAYBILLID=t1.FID),0)
                from T_SAL_WAYBILL t1
                where t1.FID=@Id or t1.FID in (select swe.FWAYBILLID from T_SAL_WAYBILL_E swe
                inner join T_SAL_DELIVERYEXPRESS sd on sd.FID = swe.FEXPRESSID
                where sd.FEXPRESSNO in (@ExpressNo) and swe.FWAYBILLID is not null)"
                    , new { Id = iWayBillId, ExpressNo }, oDbTransaction);
            }
        }
        /// <summary>
        /// 根据快递单号获取快递模型数据
        /// </summary>
        /// <param name="ExpressNO"></param>
        /// <returns></returns>
        public static ExpressModel QueryExpressByExpressNO(string ExpressNO)
        {
            // This empty model is replaced by the QueryExpress result, so the method either
            // returns a parcel that was found or throws.
            ExpressModel oExpress = new ExpressModel();
            try
            {
                // A blank number is rejected before any query runs.
                if(string.IsNullOrWhiteSpace(ExpressNO))
                {
                    throw new Exception("传入参数不对，快递单号必传！");
                }
                // Only the first match from QueryExpress is used, and its Id drives both child
                // queries below.
                oExpress = QueryExpress(new ExpressModel() { ExpressNO = ExpressNO }, null).FirstOrDefault();
                if (oExpress != null)
                {
                    // The child rows are read on a separate connection taken from configuration,
                    // outside any transaction.
                    using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string sSQL = string.Format(@"select FID as Id,FEXPRESSID as ExpressId,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height
																,FVOLUME as Volume,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume 
																from T_SAL_DELIVERYEXPRESS_V
																where FEXPRESSID=@ExpressId ;");
                        oExpress.VolumeCollection = new List<ExpressVModel>();
                        // Volume rows are mapped onto ExpressVModel by column alias. A parcel with
                        // no volume rows gets an empty list.
                        oExpress.VolumeCollection = oDapper.Query<ExpressVModel>(sSQL, new { ExpressId = oExpress.Id }).ToList();


                        sSQL = string.Format(@"select FEXPRESSID AS ExpressId,FProductName ProductName,FUNITPRICE UnitPrice ,FQTY QTY  FROM T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@ExpressId ;");
                        oExpress.ProductCollection = new List<ExpressPModel>();
                        // Product rows are loaded the same way, by express id.
                        oExpress.ProductCollection = oDapper.Query<ExpressPModel>(sSQL, new { ExpressId = oExpress.Id }).ToList();
                    }
                }
                else
                {
                    // When no parcel matches, the caller gets an error saying the express number
                    // is not in stock (未入库).
                    throw new Exception(string.Format("快递单号{0}未入库！",ExpressNO));
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return oExpress;
        }
    }
}
