/*
 * Reads parcel records for sorting and for the parcel index list, using Dapper queries over a SQL
 * Server connection built from ConfigHelper. QueryShelfNOByExpressNO loads the parcels for one
 * express number and keeps them only if the first one has a customer. It then attaches that
 * parcel's photos and looks up a shelf number, first by group and then by customer.
 * QueryExpress_Index builds a WHERE fragment from the keyword settings and splices it into a large
 * list query that joins sizes, weights, volumes and images. For some logins it can swap the whole
 * filter for an express-number search. Each method opens and disposes its own connection and
 * rethrows any exception to the caller.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 分拣-根据快递单号查询包裹、图片及货架号
        /// </summary>
        /// <returns>包裹信息</returns>
        public static List<WayBillExpressModel> QueryShelfNOByExpressNO(string ExpressNO)
        {
            // Starts empty, so a missing or customerless parcel is returned as an empty list
            // rather than null.
            List<WayBillExpressModel> expressModels = new List<WayBillExpressModel>();
            try
            {
                using (SqlConnection idbconnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    #region 包裹信息
                    string sql = "";
                    // string.Format only inserts the parameter names "@ExpressNO" and "@Status";
                    // Dapper binds the values from the anonymous object below. Rows are ordered by
                    // CreateDate, so index 0 is the oldest matching parcel, and all later steps
                    // work on that row alone.
                    sql = string.Format(@"select a.Id as ExpressId,  a.CustomerNumber as ShippingMarksNumber,a.CustomerId as CustomerId,b.FCode CustomerCode,
                                                a.CompanyId as CompanyId,a.Status,GroupId,ChannelNumber, b.FNumber as CustomerNumber,
                                            isnull(PostStationNumber,a.CustomerName) as PostStationNumber,PostStationName 
                                                from V_SAL_DELIVERYEXPRESS a  
                                                left join  T_BD_CUSTOMER b on a.CustomerId  =b.FID                                             
                                                where ExpressNO={0}  and Status<>{1} 
                                                                order by CreateDate ;"
                                        , "@ExpressNO", "@Status");
                    // Parcels already in FinishPacking status are excluded, so a fully packed
                    // parcel yields no rows.
                    expressModels = idbconnection.Query<WayBillExpressModel>(sql, new { ExpressNO = ExpressNO, Status = ExpressStatus.FinishPacking }).ToList();
                    if(expressModels.Count > 0)
                    {
                        // Only the first row's customer is checked: a null or non-positive
                        // CustomerId discards every row, including any later rows that do have a
                        // customer.
                        if (expressModels[0].CustomerId == null || expressModels[0].CustomerId <= 0)
                        {
                            //未匹配客户
                            expressModels = new List<WayBillExpressModel>();
                        }
                    }
                    #endregion

                    if (expressModels.Count > 0)
                    {
                        #region 图片
                        // Photos are attached to the first parcel only; other rows keep whatever
                        // Dapper left in expressPhotoModels.
                        sql = string.Format(@"select a.FID as Id,FIMAGEURI as ImageUri from T_SAL_DELIVERYEXPRESS_I a  
                                        where FEXPRESSID={0};", "@Id");
                        expressModels[0].expressPhotoModels = idbconnection.Query<ExpressPhotoModel>(sql, new { Id = expressModels[0].ExpressId }).ToList();
                        #endregion

                        #region 货架号

                        // The group lookup is tried first. A null or zero GroupId skips straight
                        // to the customer lookup.
                        if (expressModels[0].GroupId != null && expressModels[0].GroupId > 0)
                        {
                            // This selects parcels in the same group that already have a non-empty
                            // shelf, excluding FinishPacking. Grouping by the listed columns
                            // collapses duplicates, with CreateDate reduced to the earliest one.
                            sql = string.Format(@"select a.ShelfNo,CustomerNumber as ShippingMarksNumber,min(a.CreateDate) as CreateDate,
                                        CustomerId as CustomerId,b.FCode CustomerCode,a.CompanyId,GroupId,b.FNumber as CustomerNumber
                                        ,ChannelNumber,PostStationNumber from V_SAL_DELIVERYEXPRESS a
                                        left join  T_BD_CUSTOMER b on a.CustomerId  =b.FID    
                                        where Isnull(a.ShelfNo,'')<>'' and Status<>{0} and GroupId = {1}
                                        group by a.MARKS,a.CustomerNumber,b.FCode,a.CompanyId,a.CustomerId, a.ShelfNo,GroupId,a.ChannelNumber,PostStationNumber,b.FNUMBER"
                                        , "@Status", "@GroupId");
                            var parameter1 = new { Status = ExpressStatus.FinishPacking, GroupId = expressModels[0].GroupId };
                            var expressModelsGroup = idbconnection.Query<WayBillExpressModel>(sql, parameter1).ToList();
                            if (expressModelsGroup != null && expressModelsGroup.Count > 0)
                            {
                                // On a group hit, both the shelf and the post station come from
                                // the first grouped row. The method then returns at once, so the
                                // customer lookup never runs.
                                expressModels[0].ShelfNO = expressModelsGroup[0].ShelfNO;
                                expressModels[0].PostStationNumber = expressModelsGroup[0].PostStationNumber;
                                return expressModels;
                            }
                        }
                        // Reached when there is no group or the group query found no shelved
                        // parcel. The customer check repeats the earlier guard, which has already
                        // made it true here.
                        if (expressModels[0].CustomerId != null && expressModels[0].CustomerId > 0)
                        {
                            sql = string.Format(@"select a.ShelfNo,CustomerNumber as ShippingMarksNumber,min(a.CreateDate) as CreateDate,
                                        CustomerId as CustomerId,b.FCode CustomerCode,a.CompanyId,GroupId,b.FNumber as CustomerNumber
                                        ,ChannelNumber,PostStationNumber from V_SAL_DELIVERYEXPRESS a
                                        left join  T_BD_CUSTOMER b on a.CustomerId  =b.FID    
                                        where Isnull(a.ShelfNo,'')<>'' and Status<>{0} and CustomerId = {1}
                                        group by a.MARKS,a.CustomerNumber,b.FCode,a.CompanyId,a.CustomerId, a.ShelfNo,GroupId,a.ChannelNumber,PostStationNumber,b.FNUMBER"
                                        , "@Status", "@CustomerId");
                            var parameter1 = new { Status = ExpressStatus.FinishPacking, CustomerId = expressModels[0].CustomerId };
                            var expressModelsGroup = idbconnection.Query<WayBillExpressModel>(sql, parameter1).ToList();
                            if (expressModelsGroup != null && expressModelsGroup.Count > 0)
                            {
                                // Unlike the group branch, only ShelfNO is copied, so
                                // PostStationNumber keeps the value from the first query. If
                                // nothing is found, ShelfNO stays as first loaded.
                                expressModels[0].ShelfNO = expressModelsGroup[0].ShelfNO;
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return expressModels;
        }

        #region 包裹主表
        /// <summary>
        /// 查询集运经理-包裹+秤重列表
        /// </summary>
        /// <param name="expressModel">查询条件</param>
        /// <param name="userSession">当前登录信息</param>
        /// <returns>包裹列表</returns>
        public static List<ExpressModel> QueryExpress_Index(ExpressModel expressModel, UserSession userSession = null)
        {
            // Returned as-is, so a caller always gets a list and never null.
            List<ExpressModel> lst = new List<ExpressModel>();
            try
            {
                string type = expressModel.type;
                string sql = "";
                string sqls = "";
                // The filter starts as an always-true condition. It is placed after "and" in the
                // main query, so it is valid even when no keyword condition is added.
                string where = ""+" 1=1 ";
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    where = where + "";
                }
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    // This changes the caller's model in place: "abc" becomes "%abc%". The wrapped
                    // value is what binds to @Keywords in the LIKE conditions.
                    expressModel.Keywords = string.Format("%{0}%", expressModel.Keywords);
                    // The helper receives where by ref and may rewrite the filter text for this
                    // form.
                    var table = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryExpress, ref where);
                }
                where = where.Replace("OrderNumber", " TrackNo like @Keywords  or OrderNumber");
                using (SqlConnection idbconnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Size joins each volume row as L*W*H with commas; for rows 10,20,30 and 5,5,5
                    // it gives "10*20*30,5*5*5", and stuff removes the leading comma.
                    // CustomerVolume is Volume*(1+coefficient*0.01), so a volume of 2 with a
                    // coefficient of 10 gives 2.2. A parcel with no volume rows shows weight 0,
                    // volume 0 and QTY 1. A parcel with no image shows ImageId '0'.
                    sql = string.Format(@"select stuff((
select ',' + (CONCAT(tb0.FLENGTH,'')+'*'+CONCAT(tb0.FWIDTH,'')+'*'+CONCAT(tb0.FHEIGHT,'')) from T_SAL_DELIVERYEXPRESS_V tb0
                   where tb0.FEXPRESSID = a.Id for xml path('')),1,1,'') as Size,(select  FIMAGECOUNT from T_SAL_DELIVERYEXPRESS where FID=a.Id)  as FIMAGECOUNT
,a.AbnormalComponent,a.PDF, t1.ISSHOWVLOUNM,a.STOCKID,a.STOCKNAME,isnull(ImageId,'0') as ImageId,Id,CustomerId,CustomerName,CustomerNumber,Marks,ExpressNO,ShelfNO,Status,REPLACE(c.ImageUri,' ','') ImageUri,Remarks,OrderType,ExpressCompany
                                                ,GoodsName,GoodsNatureId,GoodsNatureName,BatchNumber,RejectStatus,isnull(b.Weight,0) as Weight,isnull(b.Volume,0) as Volume,isnull(b.QTY,1) as QTY,IsForecast,b.Length,b.Width,b.Height
                                                ,RelMarksUserId,RelMarkDate,PackingUserId,PackingDate,StuffUserId,StuffDate,CreaterId,CreateDate,PrintCount,IsDelay
                                                ,ModifierId,ModifyDate,ExpressType,PaidAmount,StorageDate,PutawayDate,DeliveryDate,OrderNumber,OrderStatus,PCS,GoodsValue,CompanyId
                                                ,b.Volume*(1+isnull(t1.AdditionCoefficient,0)*0.01) as CustomerVolume,a.ModifyName,t1.SaleerId,CompanyName,IsOrder,GroupId,PostStationName,IsGroup,a.OrderType
                                                from V_SAL_DeliveryExpress a left join 
                                                (select FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY,max(FLENGTH) Length,max(FWIDTH) Width,max(FHEIGHT) Height from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b
                                                   on b.FEXPRESSID =a.Id left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId,FISSHOWVLOUNM ISSHOWVLOUNM from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID 
                                                   left join (select FEXPRESSID, max(FID) as ImageId,max(FImageUri) ImageUri from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as c on a.Id=c.FEXPRESSID 
                                                   where 1=1 
                                                and ISNULL(ExpressCompany,'')<>'自送' and  {0} order by Id Desc;", where);

                    // This branch needs an ExpressNoFindWillWay value, a session, and a
                    // LoginCompany that the literal does not contain.
                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNoFindWillWay) && userSession != null && "大管家".LastIndexOf(userSession.LoginCompany) == -1)
                    {
                        where = " where  ExpressNO like '%'+@ExpressNoFindWillWay+'%'";
                        // Everything from the first "where 1=1 " onward is cut off and replaced.
                        // That drops the ExpressCompany exclusion, the keyword filter and the Id
                        // ordering, so only the express-number LIKE applies.
                        sql = sql.Substring(0,sql.IndexOf("where 1=1 "))+where;
                        // Dapper binds the parameters from expressModel's own properties, so
                        // @ExpressNoFindWillWay and @Keywords take their values from the model.
                        lst = idbconnection.Query<ExpressModel>(sql, expressModel).ToList();
                    }
                    else
                        lst = idbconnection.Query<ExpressModel>(sql, expressModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lst;
        }
        #endregion
    }
}
