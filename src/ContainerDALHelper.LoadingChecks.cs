/*
 * Checks whether a container can be closed as fully loaded, and returns its header row when it
 * can. Each method opens its own connection and loads the container only if it exists and is not
 * in Finish status. It then picks a volume tolerance from the caller's login company and looks for
 * waybills in the container whose loaded totals don't match their own. The first such waybill
 * aborts the check with an exception giving its remaining pieces and volume. The two methods
 * differ only in granularity: one compares whole waybill totals, the other compares individual
 * volume lines.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 检查是否能装柜
        /// </summary>
        private static List<ContainerModel> CheckContainerWaybill(string ContainerId, UserSession userSession)
        {
            List<ContainerModel> model1 = new List<ContainerModel>();

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows in Finish status are filtered out, so an already finished container
                    // gets the same error as a missing one.
                    model1 = sqlConnection.Query<ContainerModel>(@"select a.FId as Id,FINSIDENO AS InsideNO,FLOADINGDATE as  LoadingDate,  FSTARTDATE as  StartDate,
                                                            FEXTERNALNO	ExternalNO,FTITLENO	TitleNO,FESTIMATEDARRIVALDATE EstimatedArrivalDate,	a.FREMARKS Remarks,	
                                                            FEXPECTEDDELIVERYDATE ExpectedDeliveryDate,FSTATUS Status,FENDPORTID EndPortId ,b.FNumber EndPortNumber
                                                                from T_SAL_CONTAINER a left join T_BD_SUPPORTINFO b on b.FId=a.FENDPORTID
                                                            where a.FID=@Id and FSTATUS<>@Status", new { Id = ContainerId, Status = ContainerStatus.Finish }).ToList();
                    if (model1 == null || model1.Count < 1)
                        throw new Exception("柜子不存在或已完成装柜");
                    // Tolerance in cubic metres for leftover volume. One login company gets the
                    // looser 0.005; any other session, or a null session, keeps 0.001.
                    var ws = (double)0.001;
                    if (userSession != null && userSession.LoginCompany == "oblaria")
                    {
                        ws = (double)0.005;
                    }

                    // The sums in b cover every container line for the waybill, not just this
                    // container's, so they measure what is left after all loading. A waybill is
                    // flagged when pieces remain but volume is used up, when pieces are used up
                    // but volume remains, or when either is over-loaded. Example: FQTY 10 and
                    // FVOLUME 2.0, with 10 pieces and 1.998 m³ loaded, leaves 0 pieces and 0.002
                    // m³, so it is flagged at 0.001 but passes at 0.005. A partial load with both
                    // remainders positive passes.
                    string strSql = $@"select a.FNUMBER as Number,a.FQTY-b.QTY as sQTY, a.FVOLUME-b.Volume as sVolume from T_SAL_WAYBILL a left join  
                                                (select FWAYBILLID, sum(FQTY) as QTY ,sum(FVOLUME) as Volume from T_SAL_CONTAINER_W group by FWAYBILLID) b on a.FID = b.FWAYBILLID
                                                    where (((a.FQTY - b.QTY) > 0 and(a.FVOLUME - b.Volume) <= {ws}) or ((a.FQTY - b.QTY) <= 0 and(a.FVOLUME - b.Volume)  > {ws})
                                                       or (b.QTY-a.FQTY) >0 or (b.Volume-a.FVOLUME)  > {ws} )
                                                    and  a.FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId) ";
                    var datas = sqlConnection.Query<dynamic>(strSql, new
                    {
                        ContainerId = ContainerId
                    }).ToList();
                    // Only the first offending row is reported, and the query sets no row order.
                    if (datas.Count > 0)
                    {
                        throw new Exception($"不能完成装柜！运单{datas[0].Number}装完柜后，件数还剩{datas[0].sQTY}件，体积还剩{datas[0].sVolume}m³");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            // Reached only when no waybill is flagged; the list then holds the container rows that
            // match the id.
            return model1;
        }

        /// <summary>
        /// Runs the check per volume line instead of per waybill. A waybill whose overall totals
        /// balance can still fail here when one of its lines is loaded inconsistently.
        /// </summary>
        private static List<ContainerModel> CheckContainerWaybillVolume(string ContainerId, UserSession userSession)
        {
            List<ContainerModel> model1 = new List<ContainerModel>();

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    model1 = sqlConnection.Query<ContainerModel>(@"select a.FId as Id,FINSIDENO AS InsideNO,FLOADINGDATE as  LoadingDate,  
                                                            FEXTERNALNO	ExternalNO,FTITLENO	TitleNO,FESTIMATEDARRIVALDATE EstimatedArrivalDate,	a.FREMARKS Remarks,	
                                                            FEXPECTEDDELIVERYDATE ExpectedDeliveryDate,FSTATUS Status,FENDPORTID EndPortId ,b.FNumber EndPortNumber
                                                                from T_SAL_CONTAINER a left join T_BD_SUPPORTINFO b on b.FId=a.FENDPORTID
                                                            where a.FID=@Id and FSTATUS<>@Status", new { Id = ContainerId, Status = ContainerStatus.Finish }).ToList();
                    if (model1 == null || model1.Count < 1)
                        throw new Exception("柜子不存在或已完成装柜");
                    // Same tolerance rule as in CheckContainerWaybill.
                    var ws = (double)0.001;
                    if (userSession != null && userSession.LoginCompany == "oblaria")
                    {
                        ws = (double)0.005;
                    }

                    // Same check as CheckContainerWaybill, but per volume line: each line in
                    // T_SAL_WAYBILL_V is compared with the container rows that carry its
                    // FVOLUMEID. The last two conditions compare the per-line sums with the
                    // volume line's FQTY and FVOLUME.
                    string strSql = $@"select a.FNUMBER as Number,a.FQTY-b.QTY as sQTY, a.FVOLUME-b.Volume as sVolume from T_SAL_WAYBILL a
                                                     left join T_SAL_WAYBILL_V v on v.FWAYBILLId=a.FId left join  
                                                (select FWAYBILLID,FVOLUMEID, sum(FQTY) as QTY ,sum(FVOLUME) as Volume from T_SAL_CONTAINER_W group by FWAYBILLID,FVOLUMEID) b 
                                                    on a.FID = b.FWAYBILLID and b.FVOLUMEID=v.FID
                                                    where (((v.FQTY - b.QTY) > 0 and(v.FVOLUME - b.Volume) <= {ws}) or ( (v.FQTY - b.QTY) <= 0 and (v.FVOLUME - b.Volume) > {ws})
                                                    or (b.QTY-v.FQTY) >0 or (b.Volume-v.FVOLUME)  > {ws} )
                                                    and  a.FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId) 
                                                    and v.FID in (select FVOLUMEID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId)";
                    // Both the waybill id and the volume line id are limited to this container's
                    // rows. Lines of a loaded waybill that are not in this container are therefore
                    // not checked.
                    var datas = sqlConnection.Query<dynamic>(strSql, new
                    {
                        ContainerId = ContainerId
                    }).ToList();
                    if (datas.Count > 0)
                    {
                        throw new Exception($"不能完成装柜！运单{datas[0].Number}装完柜后，件数还剩{datas[0].sQTY}件，体积还剩{datas[0].sVolume}m³");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            // Returned only when every volume line in the container passed.
            return model1;
        }

    }
}
