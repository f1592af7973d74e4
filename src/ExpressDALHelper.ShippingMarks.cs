/*
 * Links a batch of parcel (express) numbers to one shipping mark, checking first and writing only
 * once every check passes. The mark is looked up by its number and supplies both its Id and its
 * customer, which become the values written into each parcel. The parcels are then loaded by
 * number, checked for customer conflicts and for any number not found, and finally updated in one
 * statement over a new connection. Every failure is reported as an exception carrying a
 * user-facing message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MIROVIA.Services.LY.Library;
using Dapper;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 快递Helper
    /// </summary>
    public partial class ExpressDALHelper
    {

        /// <summary>
        /// 关联唛头
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="relExpressModel"></param>
        /// <returns></returns> 
        public static bool RelateShippingMarks(UserSession userSession,RelExpressModel relExpressModel)
        {
            bool result = false;

            try
            {
                // Both a mark number and at least one parcel are required; either one missing
                // stops the method before any query runs.
                if(string.IsNullOrWhiteSpace(relExpressModel.ShippingMarksNO)||
                    (relExpressModel.ExpressCollection==null||relExpressModel.ExpressCollection.Count==0))
                {
                    throw new Exception($"关联失败！快递单号，唛头不能为空！");
                }

                //校验唛头是否存在
                var sql = $@"select top 1 FID as Id,FCUSTOMERID as CustomerId
                                                        from T_BD_SHIPPINGMARKS where FNUMBER=@Number order by FMODIFYDATE desc ;";

                // If several marks share a number, the most recently modified one wins because of
                // the descending order and top 1.
                var shippingMarksCollection= CommonDALHelper.QueryData(sql, new { Number = relExpressModel.ShippingMarksNO }).ToList();

                if(shippingMarksCollection == null || shippingMarksCollection.Count == 0)
                {
                    throw new Exception($"唛头：{relExpressModel.ShippingMarksNO}不存在，请核查！");
                }

                //校验快递是否存在
                long shippingMarksId = shippingMarksCollection[0].Id;

                // A mark customer of 0 or less turns off the mismatch check below, since the
                // condition requires it to be above 0.
                long shippingMarksCustomerId = shippingMarksCollection[0].CustomerId;

                var relateExpressNOCollection= relExpressModel.ExpressCollection.Select(i => i.ExpressNO).ToList();

                sql = $@"select FID as Id,FEXPRESSNO as ExpressNO,FCUSTOMERID as CustomerId 
                                                            from T_SAL_DELIVERYEXPRESS where FEXPRESSNO in @ExpressNO;";

                var expressCollection = CommonDALHelper.QueryData(sql, new { ExpressNO = relateExpressNOCollection }).ToList();

                // Collects each distinct number the query returned, so the existence check below
                // compares against what was actually found.
                List<string> expressNOList = new List<string>();

                //校验
                foreach (var item in expressCollection)
                {
                    if(!expressNOList.Contains(item.ExpressNO))
                    {
                        expressNOList.Add(item.ExpressNO);
                    }

                    //已有客户，且客户与唛头的客户不一致
                    if (item.CustomerId != null && item.CustomerId > 0 && item.CustomerId != shippingMarksCustomerId && shippingMarksCustomerId > 0)
                    {
                        // A conflict needs both customers above 0 and different, e.g. parcel
                        // customer 5 against mark customer 7; a parcel with a null or 0 customer
                        // passes.
                        throw new Exception(string.Format("快递单号{0}的客户和唛头的客户不一致，请检查！", item.ExpressNO));
                    }
                }

                // For input A and B with only A found, this gives B; Except also collapses
                // duplicates in the input.
                var notExist = relateExpressNOCollection.Except(expressNOList).ToList();

                if(notExist != null && notExist.Count > 0)
                {
                    throw new Exception($"快递单号：{string.Join(";", notExist)}不存在，请核查！");
                } 

                //更新快递客户或唛头
                sql = $@"update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=case when isnull(FCUSTOMERID,0)<1 then @CustomerId else FCUSTOMERID end
                                                    ,FSHIPPINGMARKSID=case when isnull(FSHIPPINGMARKSID,0)<1 then @ShippingMarksId else FSHIPPINGMARKSID end 
                                                    ,FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId 
                                                    where FEXPRESSNO in @ExpressNO and (isnull(FCUSTOMERID,0)<1 or isnull(FShippingMarksId,0)<1) ;";

                // The update only touches a row whose customer or mark is still missing or below
                // 1, and fills only the missing one, so a parcel's existing customer or mark is
                // kept.
                using (var connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Execute returns the number of rows the update changed, counted only among
                    // parcels still lacking a customer or a mark.
                    var rows = connection.Execute(sql, new
                    {
                        CustomerId=shippingMarksCustomerId,
                        ShippingMarksId= shippingMarksId,
                        ModifierId=userSession.UserId,
                        ExpressNO=relateExpressNOCollection
                    });

                    // Rows is 0 when every listed parcel already had both a customer and a mark
                    // above 0.
                    result = rows > 0 ? true : false;

                    if(!result)
                    {
                        throw new Exception($"更新失败，可能您输入的快递，都已经有唛头！");
                    }

                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
         

            // Reached only after a successful update, so a caller sees either true or an
            // exception, never false.
            return result;
        }
 
    }

}
