/*
 * Looks up freight zone rows for a port, city, postcode and zone id through two Dapper queries on
 * one connection. A first query counts freight support rows that either have no zone row or have a
 * zone whose start and end postcodes are both '-1'. That count decides whether the caller's
 * postcode narrows the second query, which returns the matching zone rows mapped to ZoneInfoModel.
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
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询分区数据
        /// </summary>
        /// <param name="zoneInfo"></param>
        /// <returns></returns>
        private static List<ZoneInfoModel> QueryZoneInfo(ZoneInfoModel zoneInfo)
        {
            List<ZoneInfoModel> list = new List<ZoneInfoModel>();
            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string conditionsql = "";
                    // The port filter is added only for PortId above -2. A null PortId or a value
                    // of -2 or less counts rows for every port.
                    if (zoneInfo.PortId != null && zoneInfo.PortId > -2)
                    {
                        conditionsql += " and b.FPORTID = @PortId";
                    }
                    string sql = "select * from T_BD_SUPPORTINFO a left join T_BD_ZONEINFO b on a.fid=b.FZONEID where a.FCODE='运费' and ((FStartPostCode='-1' and FEndPostCode='-1') or b.FID is null)   " + conditionsql;
                    var count = connection.Query<ZoneInfoModel>(sql, new { zoneInfo.PortId }).Count();

                    string startpostcode = "";
                    if (!String.IsNullOrWhiteSpace(zoneInfo.City))
                        startpostcode += " and FCITY = @City";
                    // The postcode range filter is used only when the count is zero. With PostCode
                    // "12345", rows match when FSTARTPOSTCODE <= "12345" <= FENDPOSTCODE, compared
                    // by the database.
                    if (!String.IsNullOrWhiteSpace(zoneInfo.PostCode) && count == 0)
                        startpostcode += " and FENDPOSTCODE >= @PostCode and FSTARTPOSTCODE <= @PostCode";
                    if (zoneInfo.ZoneId != null && zoneInfo.ZoneId > 0)
                    {
                        startpostcode += " and FZONEID=" + zoneInfo.ZoneId;
                    }

                    // Unlike the count query, this port filter applies to any non-null PortId,
                    // including values of -2 or less.
                    string sql1 = string.Format(@"select FZONEID ZoneId,FSEQ Seq,bs.FCODE Type,FENDPOSTCODE EndPostcode,FSTARTPOSTCODE StartPostcode ,bs.FNAME as coutryName  from T_BD_ZONEINFO bz
                                                left join T_BD_SUPPORTINFO bs on bs.FID=bz.FZONEID
                            where bs.FCODE='运费' {0}  {1} ", zoneInfo.PortId != null ? " and FPORTID=@PortId" : "", startpostcode);
                    list = connection.Query<ZoneInfoModel>(sql1, new { zoneInfo.PortId, zoneInfo.City, zoneInfo.PostCode }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
    }
}
