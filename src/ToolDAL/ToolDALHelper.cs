/*
 * Reads currency conversion data for one customer from the receipt, write-off, rate and currency
 * tables. Both methods return an empty DataTable, with no columns, when the customer id does not
 * parse as a long. Otherwise they format the parsed number into the SQL text.
 */
using System.Data;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL.ToolDAL
{
    public static class ToolDALHelper
    {
        public static DataTable AmountAfterConversion(string customerid, decimal inputMoney)
        {
            long customerFid;
            if (!long.TryParse(customerid, out customerFid))
            {
                return new DataTable();
            }
            // Gives one row per currency over receipts with FCANCELSTATUS 0 and FAUDITSTATUS 1.
            // The balance is the receipt total minus write-offs whose FDISABLESTATUS is 0 or null,
            // e.g. 1000 minus 400 leaves 600. The first column is inputMoney times the rate, e.g.
            // 100 at 7.1 gives 710.
            string sql = string.Format(@"select {0}*人民币转其它汇率   人民币转其它后总金额 ,(本位币总额-本位币已核销金额)*其它转人民币汇率  其它转人民币后的余额,其它转人民币汇率,人民币转其它汇率, 本位币别id,本位币总额-本位币已核销金额 本位币余额,cu.FNUMBER 本位币名称
from  (
select  sum(FAMOUNT) 本位币总额,FCURRENCYID 本位币别id
, (select top 1 b.FEXCHANGERATE from T_BD_RATE b where b.FCURRENCYID = 2 and b.FEXCHANGECURRENCYID = a.FCURRENCYID) 人民币转其它汇率
,(select top 1 b.FEXCHANGERATE from T_BD_RATE b where b.FCURRENCYID =a.FCURRENCYID and b.FEXCHANGECURRENCYID =2 ) 其它转人民币汇率
,ISNULL((select SUM(wc.FWRITEOFFAMOUNT) from T_AR_WRITEOFFRECORDS wc where wc.FCUSTOMERID={1} and wc.FCURRENCYID=a.FCURRENCYID and isnull(wc.FDISABLESTATUS,0)=0),0) as 本位币已核销金额
   
from T_AR_RECEIPT a  where FCUSTOMERID = {1} and a.FCANCELSTATUS=0 and a.FAUDITSTATUS=1 group by FCURRENCYID
      )
c left join T_BD_CURRENCY cu on 本位币别id=cu.fid", inputMoney, customerFid);
            return SqlHelper.Query(sql).Tables[0];
        }

        public static DataTable GetConversion(string customerid)
        {
            long customerFid;
            if (!long.TryParse(customerid, out customerFid))
            {
                return new DataTable();
            }
            //获取客户的资料
            string sql = string.Format(@"
select 
 (select top 1 b.FEXCHANGERATE from T_BD_RATE b where b.FCURRENCYID = 2 and b.FEXCHANGECURRENCYID = a.FCURRENCYID) 人民币转其它汇率
,(select top 1 b.FEXCHANGERATE from T_BD_RATE b where b.FCURRENCYID =a.FCURRENCYID and b.FEXCHANGECURRENCYID =2 ) 其它转人民币汇率
, a.FCURRENCYID 本位币别id
,b.FNUMBER 本位币名称
from T_BD_CUSTOMER a left join T_BD_CURRENCY b  on  a.FCURRENCYID=b.FID where a.fid={0}", customerFid);
            // Returns at most the rows for the customer whose fid matches, or no rows if none
            // does.
            return SqlHelper.Query(sql).Tables[0];
        }

    }
}
