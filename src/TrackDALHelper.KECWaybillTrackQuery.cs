/*
 * Builds the tracking history shown for a waybill search, and the list of support-info track
 * points used to display it. QueryWayBillTrack_KEC resolves the keyword to waybill ids and reads
 * waybill and container tracks from SQL Server through Dapper. Depending on the caller's login
 * company, it may then merge those tracks with an external carrier's, or replace them. Most of its
 * return paths go through SortlstReturn, which normalizes dates and text, attaches sign-for photos
 * to tracks whose support info number is PSWC, and orders the list newest first.
 * QueryRpaExternalTracks reads tracks stored with TrackId -1, and QuerySupportTrackInfo picks
 * support-info type numbers from a container or waybill port; each method opens its own connection
 * from ConfigHelper.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

using System.Net.Http;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Data;

namespace MIROVIA.Services.LY.DAL
{
    public partial class TrackDALHelper
    {
        #region QueryWayBillTrack_KEC

        /// <summary>
        /// 查询运单的RPA外部轨迹（TrackId=-1 的 y 轨迹）
        /// </summary>
        private static List<V_SupportTrackModel> QueryRpaExternalTracks(SqlConnection connection, string waybillNumber)
        {
            // Rows with FTRACKID -1 are not joined to T_BD_SUPPORTINFO, so name, location and
            // description come straight from the track row. TrackCode and Remarks both carry
            // FREMARKS, and TrackEnName falls back to the Chinese name when the English one is
            // null. Style 20 turns the date into a 'yyyy-mm-dd hh:mi:ss' string that SortlstReturn
            // can parse. Ties on the date are broken by descending FID.
            return connection.Query<V_SupportTrackModel>(@"
select t.FID as Id,
       wb.FID as WayBillId,
       wb.FNUMBER as Number,
       wb.FMARKS as Marks,
       wb.FTRACKNO as TrackNo,
       CONVERT(varchar(100), t.FCREATEDATE, 20) as CreateDate,
       t.FREMARKS as TrackCode,
       t.FREMARKS as Remarks,
       t.FTRACKNAME as TrackName,
       ISNULL(t.FTRACKENNAME, t.FTRACKNAME) as TrackEnName,
       t.FLOCATION as Location,
       t.FDESCRIPTION as Description,
       'y' as TrackType,
       t.FTRACKID as TrackId,
       wb.FQTY as QTY,
       wb.FGOODSNAME as GoodsName
from T_SAL_WAYBILL_T t
inner join T_SAL_WAYBILL wb on wb.FID=t.FWAYBILLID
where t.FTRACKID=-1
  and wb.FNUMBER=@WaybillNumber
order by t.FCREATEDATE desc, t.FID desc", new { WaybillNumber = waybillNumber }).ToList();
        }

        /// <summary>
        /// 根据运单号，订单号等查询物流的轨迹
        /// </summary>
        /// <param name="v_SupportTrackModel">对象</param>
        /// <param name="userSession">登陆者信息</param>
        /// <returns>返回查询内容</returns>
        public static List<V_SupportTrackModel> QueryWayBillTrack_KEC(V_SupportTrackModel v_SupportTrackModel, UserSession userSession)
        {
            // Starts as an empty list, not null, so a keyword that matches nothing still yields an
            // empty list from the final sort, unless a supplier branch below clears it.
            List<V_SupportTrackModel> lstReturn = new List<V_SupportTrackModel>() { };
            // Spliced in as placeholder {1}, after the alias of the container subquery. It
            // therefore drops only container tracks dated in the future; waybill tracks are not
            // filtered by it.
            string strlast = " where CreateDate<=getdate() ";
            #region 查询语句

            try
            {
                // A null model or blank keyword fails before any connection is opened, and the
                // catch below passes the exception on to the caller.
                if (v_SupportTrackModel == null || string.IsNullOrWhiteSpace(v_SupportTrackModel.TrackKeywords))
                {
                    throw new Exception("运单号不可为空！");
                }

                // Trimmed in place on the caller's object, because that same object is the Dapper
                // parameter source for @TrackKeywords.
                v_SupportTrackModel.TrackKeywords = v_SupportTrackModel.TrackKeywords.Trim();
                // One connection serves the id lookups, the track query and every supplier lookup,
                // and it stays open while the external carrier helpers are called.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    //获取运单ID
                    sql = @"select case when isnull(FCOMBINENO,'')<>'' then  FCOMBINENO else a.FID end as FID from T_SAL_WAYBILL a left join T_BD_KERRY b on a.FID=b.FWAYBILLID where  DateDiff(dd,a.FCREATEDATE,getdate())<=93 and (FNUMBER =@TrackKeywords or FCUSTNUMER=@TrackKeywords or  FTRACKNO=@TrackKeywords or  FMARKS =@TrackKeywords or CONVERT(varchar,a.FId)=@TrackKeywords or FREFERENCENUMBER=@TrackKeywords or FTrackingNumber=@TrackKeywords )";
                    // Matches the keyword against waybill number, customer number, track number,
                    // marks, the id as text, reference number or FTrackingNumber from T_BD_KERRY,
                    // limited to waybills created within 93 days. A non-empty FCOMBINENO replaces
                    // the id, so merged waybills resolve to one shared value; values come back as
                    // strings.
                    List<string> lstOrder = connection.Query<string>(sql, v_SupportTrackModel).ToList();

                    #region 查询轨迹
                    // Fallback for a keyword that is a delivery express number: waybills linked
                    // through T_SAL_WAYBILL_E to T_SAL_DELIVERYEXPRESS, again within 93 days.
                    // ToList never returns null, so in practice only the Count test decides.
                    if (lstOrder == null || lstOrder.Count < 1)
                    {
                        sql = "select FID  from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=93  and FID in (select FWAYBILLID from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID   where b.FEXPRESSNO=@TrackKeywords)";
                        lstOrder = connection.Query<string>(sql, v_SupportTrackModel).ToList();
                    }
                    #region 查询运单轨迹
                    // Three sources joined by union all: waybill tracks named from
                    // T_BD_SUPPORTINFO, waybill tracks tagged by a fixed FREMARKS value that use
                    // their own name and location, and container tracks typed 'g'. Container text
                    // is container number, name plus remark, dates, then location. For example,
                    // container AB1, name X, remark R, location L and no dates gives 'Container
                    // No.AB1,X R,L'. Sailing and arrival dates are added only for support item
                    // WCZG and only when they are after 1990-01-01.
                    sql = string.Format(@"select a.FId as Id, c.FID as Number,c.FMARKS as Marks,'' as InsideNO,a.FCREATEDATE as CreateDate,b.FENAME +' '+a.FREMARKS+' '+' '+b.FREMARKS as TrackEnName,
                     b.FNAME+(case when a.FREMARKS='' then '' else ' '+a.FREMARKS end)+','+b.FREMARKS as TrackName,
                     b.FREMARKS as Location,'y' as TrackType ,a.FTRackId TrackId 
                     from T_SAL_WAYBILL_T a
                      inner join T_BD_SUPPORTINFO b on a.FTRACKID=b.FID 
                      inner join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID 
                      where   a.FWAYBILLID in @lstOrder 
 
                     union all 
                    select a.FId as Id, c.FID as Number,c.FMARKS as Marks,'' as InsideNO,a.FCREATEDATE as CreateDate,isnull(a.FTrackEnName,a.FTrackName) TrackEnName,a.FTrackName TrackName,
                     a.FLocation as Location,'y' as TrackType  ,a.FTRackId TrackId 
                     from T_SAL_WAYBILL_T a  inner join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID  where a.FWAYBILLID in @lstOrder and a.FREMARKS='17Track'
                     union all

                     select Id as Id, Number as Number,'' as Marks,FINSIDENO as InsideNo,Createdate,
                     isnull(GH_EN,'')+','+isnull(EName,'')+isnull(kcrq_en,'')+isnull(yjdgrq_en,'')+','+isnull(Location,'') as Ename,
                     isnull(GH,'')+','+isnull(Name,'')+isnull(kcrq,'')+isnull(yjdgrq,'')+','+isnull(Location,'') as Name,
                     Location,'g' TrackType,TrackId  from 
                     (
	                     select c.FId as Id, a.FWAYBILLID as Number, c.FCREATEDATE as Createdate,
	                     d.FENAME+' '+c.FREMARKS  as Ename,
	                     d.FNAME+' '+c.FREMARKS  as Name,
	                     d.FREMARKS as Location,
	                     b.FINSIDENO,
	                     '柜号'+b.FINSIDENO as GH,
                         'Container No.'+b.FINSIDENO as GH_EN,
	                     case when d.FNUMBER='WCZG' and b.FSTARTDATE>'1990-01-01' then ',开船日期:'+Convert(varchar(50),b.FSTARTDATE,23) else '' end   kcrq,
	                     case when d.FNUMBER='WCZG' and b.FSTARTDATE>'1990-01-01' then ',Sailing date:'+Convert(varchar(50),b.FSTARTDATE,23) else '' end   kcrq_en,
	                     case when d.FNUMBER='WCZG' and b.FESTIMATEDARRIVALDATE>'1990-01-01' then ',预计到港日期:'+Convert(varchar(50),b.FESTIMATEDARRIVALDATE,23) else '' end   yjdgrq ,
                         case when d.FNUMBER='WCZG' and b.FESTIMATEDARRIVALDATE>'1990-01-01' then ',ESTIMATED ARRIVAL DATE:'+Convert(varchar(50),b.FESTIMATEDARRIVALDATE,23) else '' end   yjdgrq_en
                        ,c.FTRackId TrackId 
	                      from T_SAL_CONTAINER_W  a left join T_SAL_CONTAINER  b on a.FCONTAINERID=b.FID
	                     inner join T_SAL_CONTAINER_T c on b.FID=c.FCONTAINERID
	                     inner join T_BD_SUPPORTINFO d on c.FTRACKID=d.FID 
	                      where a.FWAYBILLID in @lstOrder 
                     ) as tb {1}  order by  Number desc,Createdate desc ", v_SupportTrackModel.TrackKeywords, strlast);

                    // Dapper expands each 'in @lstOrder' into one parameter per resolved id.
                    lstReturn = connection.Query<V_SupportTrackModel>(sql, new { lstOrder }).ToList();


                    #endregion

                    V_WayBillModel v_WayBillModel = new Model.V_WayBillModel();
                    #region 查询渠道供应商轨迹

                    #region 嘉里建华

                    // The carrier feed is chosen by the login company. Each branch first checks
                    // that the waybill's channel supplier carries the matching SupplierCode and a
                    // positive ID. Only then is the external feed called. 天齐 and 正奇 try YTO,
                    // then TianHui, and 正奇 then FuKaLe, until one finds its supplier row and returns.
                    if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "KEC")
                    {
                        //获取轨道需要的表中的Id
                        sql = @" select distinct b.Id as ChannelSupplierId,FTrackingNumber as TrackNO,c.FMARKS Marks from T_BD_KERRY a left join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID   left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where DateDiff(dd,a.FCREATEDATE,getdate())<=93 and b.SupplierCode='KEC'  and c.FID in @lstOrder and (FNUMBER =@TrackKeywords or FCUSTNUMER=@TrackKeywords or  FTRACKNO=@TrackKeywords or  FMARKS =@TrackKeywords or CONVERT(varchar,c.FId)=@TrackKeywords or FREFERENCENUMBER=@TrackKeywords or FTrackingNumber=@TrackKeywords ) ";
                        // Requires the channel supplier code of this branch and a T_BD_KERRY row
                        // created within 93 days. The keyword is matched again so that, within a
                        // combined id list, the row of the waybill actually searched is picked.
                        // QueryFirstOrDefault keeps only the first row, so only one tracking
                        // number is sent out.
                        var WayBillModel = connection.QueryFirstOrDefault<WayBillModel>(sql, new { lstOrder, v_SupportTrackModel.TrackKeywords });
                        if (WayBillModel != null && WayBillModel.ChannelSupplierId.HasValue && WayBillModel.ChannelSupplierId > 0)
                        {
                            List<V_SupportTrackModel> lstKec = new List<V_SupportTrackModel>() { };
                            // A blank tracking number skips the external call and leaves only the
                            // database tracks.
                            if (!string.IsNullOrWhiteSpace(WayBillModel.TrackNO))
                            {
                                lstKec = KerryDALHelper.QueryKerryTrack(WayBillModel.TrackNO);
                                if (lstKec != null && lstKec.Count > 0)
                                {
                                    //查询运单轨迹
                                    foreach (var kerry in lstKec)
                                    {
                                        // External tracks arrive without a waybill link, so each
                                        // one is stamped with the first resolved id and the
                                        // waybill's marks. This lets them group with the database
                                        // rows, which also use the waybill id as Number.
                                        kerry.Number = lstOrder[0];
                                        kerry.Marks = WayBillModel.Marks;
                                    }
                                    // Union drops duplicates by the model's equality. This company
                                    // matches none of the later company checks, so this list
                                    // reaches the final sort at the end of the method.
                                    lstReturn = lstReturn.Union(lstKec).ToList();
                                }
                            }
                        }

                    }
                    #endregion
                    #region 宜通物流
                    else if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "天齐" || userSession.LoginCompany == "正奇"))
                    {
                        sql = @" select distinct b.Id as ChannelSupplierId,FTrackingNumber as TrackNO,c.FMARKS Marks from T_BD_KERRY a left join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID   left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where DateDiff(dd,a.FCREATEDATE,getdate())<=93  and c.FID in @lstOrder and (FNUMBER =@TrackKeywords or FCUSTNUMER=@TrackKeywords or  FTRACKNO=@TrackKeywords or  FMARKS =@TrackKeywords or CONVERT(varchar,c.FId)=@TrackKeywords or FREFERENCENUMBER=@TrackKeywords or FTrackingNumber=@TrackKeywords ) and b.SupplierCode='YTOExpress'   ";
                        // Same lookup as the first branch, but for this branch's supplier code.
                        var WayBillModel = connection.QueryFirstOrDefault<WayBillModel>(sql, new { lstOrder, v_SupportTrackModel.TrackKeywords });
                        if (WayBillModel != null && WayBillModel.ChannelSupplierId.HasValue && WayBillModel.ChannelSupplierId > 0)
                        {
                            List<V_SupportTrackModel> lstYTO = new List<V_SupportTrackModel>() { };
                            if (!string.IsNullOrWhiteSpace(WayBillModel.TrackNO))
                            {
                                lstYTO = YTOExpressDALHelper.QueryYTOExpressTrack(WayBillModel.TrackNO);
                                if (lstYTO != null && lstYTO.Count > 0)
                                {
                                    lstReturn = lstReturn.Union(lstYTO).ToList();
                                }
                            }
                            // Returns even when the external call gave nothing or the tracking
                            // number was blank.
                            return SortlstReturn(lstReturn);
                        }

                    }
                    #endregion
                    #region YellowDuck

                    // This is a separate if, not an else-if, so the else-if below belongs to this
                    // check: it runs only for a company outside this pair.
                    if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "天齐" || userSession.LoginCompany == "正奇"))
                    {
                        //获取轨道需要的表中的Id
                        sql = string.Format(@" select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  ( b.SupplierCode='TianHui' )  and c.FID in @lstOrder  ", v_SupportTrackModel.TrackKeywords);
                        // No date window and no keyword filter here. The first waybill in lstOrder
                        // whose channel supplier has this code wins, and Dapper maps the TrackNo
                        // column to TrackNO regardless of case.
                        var WayBillModel = connection.QueryFirstOrDefault<WayBillModel>(sql, new { lstOrder });
                        if (WayBillModel != null && WayBillModel.ChannelSupplierId.HasValue && WayBillModel.ChannelSupplierId > 0)
                        {
                            // From here the database tracks are discarded, so a matched waybill
                            // shows only external tracks. With a blank tracking number or no
                            // configured URL, the method returns null rather than an empty list.
                            lstReturn = null;
                            string StrURL = "";
                            List<V_SupportTrackModel> lstHuaLei = new List<V_SupportTrackModel>() { };
                            if (!string.IsNullOrWhiteSpace(WayBillModel.TrackNO))
                            {
                                if (WayBillModel.SupplierCode == "TianHui")
                                {
                                    StrURL = ConfigHelper.GetConfigValue(ConfigKey.TianHuiOrderWebApiUrl);
                                }
                                // An empty StrURL means the config key has no value, and the
                                // method then returns the cleared, null list unsorted.
                                if (string.IsNullOrWhiteSpace(StrURL))
                                {
                                    return lstReturn;
                                }
                                // HuaLeiGetTrack takes the configured base URL and the tracking
                                // number; the null-coalescing Union below turns its result into
                                // the new list.
                                lstHuaLei = YellowDuckDALHelper.HuaLeiGetTrack(StrURL, WayBillModel.TrackNO);
                                if (lstHuaLei != null && lstHuaLei.Count > 0)
                                {
                                    lstReturn = (lstReturn ?? new List<V_SupportTrackModel>()).Union(lstHuaLei).ToList();
                                }
                            }
                            // SortlstReturn hands back null unchanged, so callers must accept a
                            // null result from this branch.
                            return SortlstReturn(lstReturn);
                        }

                    }
                    #endregion
                    #region YellowDuck泰祺

                    else if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "泰祺")
                    {
                        //获取轨道需要的表中的Id
                        sql = string.Format(@" select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  ( b.SupplierCode='TaiQi' )  and c.FID in @lstOrder  ", v_SupportTrackModel.TrackKeywords);
                        // Same flow as the branch above, with its own supplier code and config
                        // URL.
                        var WayBillModel = connection.QueryFirstOrDefault<WayBillModel>(sql, new { lstOrder });
                        if (WayBillModel != null && WayBillModel.ChannelSupplierId.HasValue && WayBillModel.ChannelSupplierId > 0)
                        {
                            // Clears the database tracks as above; a blank tracking number or URL
                            // yields a null result.
                            lstReturn = null;
                            string StrURL = "";
                            List<V_SupportTrackModel> lstHuaLei = new List<V_SupportTrackModel>() { };
                            if (!string.IsNullOrWhiteSpace(WayBillModel.TrackNO))
                            {
                                if (WayBillModel.SupplierCode == "TaiQi")
                                {
                                    StrURL = ConfigHelper.GetConfigValue(ConfigKey.TaiQiOrderWebApiUrl);
                                }
                                if (string.IsNullOrWhiteSpace(StrURL))
                                {
                                    return lstReturn;
                                }
                                lstHuaLei = YellowDuckDALHelper.HuaLeiGetTrack(StrURL, WayBillModel.TrackNO);
                                if (lstHuaLei != null && lstHuaLei.Count > 0)
                                {
                                    lstReturn = (lstReturn ?? new List<V_SupportTrackModel>()).Union(lstHuaLei).ToList();
                                }
                            }
                            return SortlstReturn(lstReturn);
                        }

                    }
                    #endregion
                    #region YellowDuck福咔乐

                    // An independent if again, so it is tested even after the previous else-if
                    // chain, for the two companies listed here.
                    if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "福咔乐" || userSession.LoginCompany == "正奇"))
                    {
                        //获取轨道需要的表中的Id
                        sql = string.Format(@" select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  ( b.SupplierCode='FuKaLe' )  and c.FID in @lstOrder  ", v_SupportTrackModel.TrackKeywords);
                        // Same pattern with this branch's supplier code: on a match, the external
                        // tracks replace the database ones.
                        var WayBillModel = connection.QueryFirstOrDefault<WayBillModel>(sql, new { lstOrder });
                        if (WayBillModel != null && WayBillModel.ChannelSupplierId.HasValue && WayBillModel.ChannelSupplierId > 0)
                        {
                            lstReturn = null;
                            string StrURL = "";
                            List<V_SupportTrackModel> lstHuaLei = new List<V_SupportTrackModel>() { };
                            if (!string.IsNullOrWhiteSpace(WayBillModel.TrackNO))
                            {
                                if (WayBillModel.SupplierCode == "FuKaLe")
                                {
                                    StrURL = ConfigHelper.GetConfigValue(ConfigKey.FuKaLeOrderWebApiUrl);
                                }
                                if (string.IsNullOrWhiteSpace(StrURL))
                                {
                                    return lstReturn;
                                }
                                lstHuaLei = YellowDuckDALHelper.HuaLeiGetTrack(StrURL, WayBillModel.TrackNO);
                                if (lstHuaLei != null && lstHuaLei.Count > 0)
                                {
                                    lstReturn = (lstReturn ?? new List<V_SupportTrackModel>()).Union(lstHuaLei).ToList();
                                }
                            }
                            return SortlstReturn(lstReturn);
                        }

                    }
                    #endregion
                    #endregion
                    #endregion

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            #endregion
            // Reached when no supplier branch returned: the company matched none, or no supplier
            // row was found. The database tracks, possibly merged with the first branch's external
            // tracks, are sorted here.
            return SortlstReturn(lstReturn);
        }

        #endregion

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="lstReturn"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> SortlstReturn(List<V_SupportTrackModel> lstReturn)
        {
            List<long?> lstKIP = new List<long?>() { };
            if (lstReturn != null && lstReturn.Count > 0)
            {
                foreach (V_SupportTrackModel model in lstReturn)
                {
                    // Rows without a date are left untouched: no text cleanup, no photo lookup,
                    // and they keep their blank CreateDate through the sort.
                    if (string.IsNullOrWhiteSpace(model.CreateDate))
                    {
                        continue;
                    }
                    // DateTime.Parse uses the current culture and throws on an unparseable string,
                    // which aborts the whole call. The output puts two spaces between date and
                    // time and starts with the year, so the string sort below orders
                    // chronologically. For example, '2023-01-05 08:00' becomes '2023-01-05
                    // 08:00:00'.
                    DateTime date = DateTime.Parse(model.CreateDate);
                    model.CreateDate = date.ToString("yyyy-MM-dd  HH:mm:ss");

                    // Collapses the doubled commas left by empty SQL parts, then the checks below
                    // strip one trailing comma. 'A,,B,' becomes 'A,B'. Replace makes a single
                    // pass, so ',,,' only shrinks to ',,'.
                    model.TrackName = string.IsNullOrEmpty(model.TrackName) ? "" : model.TrackName.Replace(",,", ",");
                    model.TrackEnName = string.IsNullOrEmpty(model.TrackEnName) ? "" : model.TrackEnName.Replace(",,", ",");
                    if (!string.IsNullOrWhiteSpace(model.TrackName) && model.TrackName.EndsWith(","))
                    {
                        model.TrackName = model.TrackName.Substring(0, model.TrackName.Length - 1);
                    }
                    if (!string.IsNullOrWhiteSpace(model.TrackEnName) && model.TrackEnName.EndsWith(","))
                    {
                        model.TrackEnName = model.TrackEnName.Substring(0, model.TrackEnName.Length - 1);
                    }
                    if (!string.IsNullOrWhiteSpace(model.TrackCode) && model.TrackCode.EndsWith(","))
                    {
                        model.TrackCode = model.TrackCode.Substring(0, model.TrackCode.Length - 1);
                    }
                    // A null TrackId converts to 0. A track gets sign-for photos only when the
                    // cached entry has the same Id and the number PSWC, and only when Number is
                    // set, since the photo lookup filters on it.
                    SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt32(model.TrackId));
                    if (supportInfoModel != null && model.TrackId == supportInfoModel.Id && supportInfoModel.Number == "PSWC" && !string.IsNullOrWhiteSpace(model.Number))
                    {
                        #region 2022-12-20 派送完成 签收图片
                        // Opens a new connection for each such track and reads files of type
                        // SignFor attached to the waybill whose FNUMBER equals the track's Number.
                        // When there are no files, SignForPhoto is set to null rather than an
                        // empty list.
                        using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                        {
                            var sql = string.Format(@"select a.FID as Id,a.FILEURL as ImageUri,a.TABLEDATAID from T_BD_FILE a  
                                        left join T_SAL_WAYBILL sw on a.TABLEDATAID=sw.FID
                                        where sw.FNUMBER=@Number and FORTABLE='T_SAL_WAYBILL' and TYPE='SignFor' ;");
                            var lstWaybillPhoto = connection.Query<WaybillPhotoModel>(sql, new { model.Number }).ToList();
                            model.SignForPhoto = lstWaybillPhoto.Count > 0 ? lstWaybillPhoto : null;
                        }
                        #endregion
                    }
                }
                ///倒序排序
                lstReturn = lstReturn.
                    OrderByDescending(i => i.CreateDate).ToList();
            }
            // A null or empty input comes back as the same object. Otherwise the models are edited
            // in place and returned in a new list, sorted newest first, with blank dates last.
            return lstReturn;

        }
        /// <summary>
        /// Converts a Unix timestamp in seconds. Appending seven zeros multiplies it by 10,000,000,
        /// the tick count of one second, and the result is then shifted by eight hours. For
        /// example, 60 becomes 600000000 ticks, one minute, giving 1970-01-01 08:01:00. A timestamp
        /// above about 922 billion makes long.Parse overflow.
        /// </summary>
        public static DateTime ConvertTimeStampToDateTime(long timeStamp)
        {
            DateTime startTime = TimeZoneInfo.ConvertTime(new System.DateTime(1970, 1, 1), TimeZoneInfo.Local);
            long lTime = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            return startTime.Add(toNow).AddHours(8);
        }

        #region 基础-供应商追踪维护 SupportInfo
        /// <summary>
        /// 查询供应商列【运单跟踪显示用】- 2019-02-21
        /// </summary>
        /// <returns></returns>
        public static List<SupportInfoModel> QuerySupportTrackInfo(SupportTrackModel supportTrackModel)
        {
            List<SupportInfoModel> lstReturn = new List<SupportInfoModel>() { };
            try
            {
                // Holds the comma-separated type numbers to query. It stays null when neither an
                // InsideNO nor a positive WayBillId is given, and the Split below then throws.
                SupportInfoModel supportInfoModel = new SupportInfoModel();
                #region 参数处理
                #region  Sql准备
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var endport = "";
                    // With an InsideNO, the end port comes from its container and the type
                    // becomes "GZTYGj".
                    if (!string.IsNullOrWhiteSpace(supportTrackModel.InsideNO))
                    {
                        // Only a non-forbidden end-port support item counts; filtering on b makes
                        // the left join drop containers without one.
                        var sql = string.Format(@"select b.FNUmber from T_SAL_Container a LEFT JOIN T_BD_SUPPORTINFO b 
                                                    on b.FID=a.FENDPORTID where FInsideNO=@InsideNO and b.FForbidStatus=0");
                        endport = connection.QueryFirstOrDefault<string>(sql, supportTrackModel);
                        supportInfoModel.SupporInfoTypeNumber = "GZTYGj";
                    }
                    // Runs after the container lookup and overwrites both the type and endport, so
                    // a waybill takes precedence when both are set. The query filters by the
                    // model's Number; WayBillId only gates the lookup.
                    if (supportTrackModel.WayBillId != null && supportTrackModel.WayBillId > 0)
                    {
                        var sql = string.Format(@"select b.FNUmber from T_SAL_WAYBILL a LEFT JOIN T_BD_SUPPORTINFO b 
                                                    on b.FID=a.FPORTID where FNUMBER=@Number and b.FForbidStatus=0");
                        endport = connection.QueryFirstOrDefault<string>(sql, supportTrackModel);
                        supportInfoModel.SupporInfoTypeNumber = "YDTYGj";
                    }
                    // Adds the port-specific type. For example, a waybill whose port number is ABC
                    // gives 'YDTYGj,ABCGj', which is split into two values.
                    if (!string.IsNullOrWhiteSpace(endport))
                    {
                        supportInfoModel.SupporInfoTypeNumber += $",{endport}Gj";
                    }

                    var sqlWhere = " 1=1 ";
                    sqlWhere += " and SupporInfoTypeNumber in @SupporInfoTypeNumbers ";
                    // The split type numbers go in as an array, which Dapper expands for the in
                    // clause. The rows come back in no set order.
                    var sqlSelect = string.Format(@"select Id,Number,Name,Remarks,Seq,SupportInfoTypeId,SupporInfoTypeNumber,SupportInfoTypeName,ForbidStatus,ForbidderName,EName,
                                                    Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate from V_BD_SupportInfo
                                                                where  {0};", sqlWhere);
                    #endregion

                    ///开始Sql查询返回
                    lstReturn = connection.Query<SupportInfoModel>(sqlSelect, new { SupporInfoTypeNumbers = supportInfoModel.SupporInfoTypeNumber.Split(',') }).ToList();
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstReturn;
        }

        #endregion
    }
}
