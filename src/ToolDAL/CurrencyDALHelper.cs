/*
 * Returns one page of rows from a table in one SQL batch of two queries, with the total count of
 * matching rows passed out through num.
 */
using System.Data;
using log4net;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL.ToolDAL
{
    public class CurrencyDALHelper
    {
        public static DataTable GetPageList(string SelectField, string tablename, string where, out int num, int page = 1, int limit = 30, string sidx = " FID desc")
        {
            string _sqlpage = "select top  " + limit + " * from ";
            _sqlpage += "(";
            _sqlpage += "select row_number() over(order by " + sidx + ") as rownumber," + SelectField + "  from " + tablename + " where " + where;
            _sqlpage += ") t ";
            //这里要特别注意，当使用了order by子句后，查询语句里最好加入top xxx ，这样才可以，否则报错！
            _sqlpage += "where rownumber>" + ((page - 1) * limit) + " order by rownumber;";
            // where is appended after WHERE in both queries, so it must be a non-empty condition
            // such as 1=1.
            _sqlpage += "SELECT count(1) FROM " + tablename + " where " + where + ";";
            var ds = SqlHelper.Query(_sqlpage);
            var datatable = ds.Tables[0];
            num = ds.Tables[1].Rows[0][0].ToInt();
            var json = Transformation.ToJson1(datatable).ToObject<object>();
            return datatable;
        }
    }
}
