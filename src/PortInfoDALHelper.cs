/*
 * Adds, lists, updates and disables rows of the T_BD_PORTINFO table through Dapper over
 * SqlConnection. Each public method opens its own connection from
 * ConfigHelper.GetDBConnectionValue. Add and update first pass that connection to IsHave, which
 * rejects a model whose English name, name and number all match an existing row. Insert and update
 * text is built from the column lists that CommonFunctionHelper.GetSearchFormate derives from the
 * model, and Dapper binds the values from the model's properties. The write methods report their
 * outcome through the out message, and add and update return false only when an exception is
 * caught.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;

namespace MIROVIA.Services.LY.DAL
{
    public class PortInfoDALHelper
    {
        /// <summary>
        /// Returns true whenever no exception escapes, even when a duplicate is found or the insert
        /// affects no rows, so callers must read msg to tell these cases apart. Any exception, from
        /// opening the connection to executing the insert, gives false and a generic server-error
        /// message.
        /// </summary>
        public static bool AddPortInfo(PortInfoModel portInfo, out string msg)
        {
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The duplicate check runs on this not-yet-opened connection; Dapper opens a
                    // closed connection for the query and closes it again afterwards.
                    if (IsHave(portInfo, oDapper))
                    {
                        msg = "请勿添加相同的数据";
                    }
                    else
                    {
                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(portInfo);
                        // The column and value lists come from GetSearchFormate, each already in
                        // parentheses. Dapper binds the parameters by name from the properties of
                        // portInfo.
                        string sql = string.Format(@"insert T_BD_PORTINFO {0} Values {1}", searchFormate.InsertField, searchFormate.InsertValue);
                        int result = oDapper.Execute(sql, portInfo);
                        if (result > 0)
                        {
                            msg = "数据添加成功";
                        }
                        else
                        {
                            msg = "数据添加失败";
                        }
                    }
                }    
                return true;
            }
            catch (Exception ex)
            {
                msg = "添加失败,服务器异常,请联系管理员。";
                return false;
            }
        }
        /// <summary>
        /// Matches only when FENNAME, FNAME and FNUMBER all equal the model's EnName, Name and
        /// Number. For example, an existing row with the same Name and Number but a different
        /// EnName is not a match. Only the first row is used, and null means no match.
        /// </summary>
        private static bool IsHave(PortInfoModel portInfo, SqlConnection oDapper)
        {
            string strSql = @"select * from T_BD_PORTINFO where FENNAME=@EnName AND FNAME=@Name and FNUMBER=@Number";
            PortInfoModel forRemain = oDapper.Query<PortInfoModel>(strSql, portInfo).FirstOrDefault();
            if (forRemain == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Returns the ports under one parent FPORTID, each carrying the parent's FNAME as
        /// PortName, ordered by FSEQ. The comma join acts as an inner join, so rows whose FPORTID
        /// has no T_BD_SUPPORTINFO row are left out, and an unknown id gives an empty list.
        /// </summary>
        public static List<PortInfoModel> SelectPortInfo(int FPORTID)
        {
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The column aliases must equal PortInfoModel property names for Dapper to fill
                // them. FPORTID is an int, so formatting it into the text inserts only digits and
                // a sign.
                string sql = string.Format(@"select p.FID as Id, s.FNAME as PortName,p.FNUMBER as Number,p.FNAME as Name,
p.FENNAME as EnName,p.FSEQ as Seq,p.FREMARKS as Remarks, p.FCREATEDATE as CreateDate 
from T_BD_PORTINFO p,T_BD_SUPPORTINFO s where p.FPORTID=s.FID and p.FPORTID={0} order by p.FSEQ ",FPORTID);
                return oDapper.Query<PortInfoModel>(sql).ToList();
            }
        }

        public static bool UpDatePortInfo(PortInfoModel portInfo, out string msg)
        {
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The check does not filter by Id, so any row holding the same three values,
                    // whatever its Id, stops the update; the method then returns true with the
                    // "already exists" message.
                    if (IsHave(portInfo, oDapper))
                    {
                        msg = "已有相同的信息数据";
                        return true;
                    }
                    SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(portInfo);
                    // Both throws land in the catch below, so the caller gets false and the
                    // generic server-error message, never these texts.
                    if (searchFormate == null)
                        throw new Exception("更新内容不能为空！");
                    if (string.IsNullOrWhiteSpace(searchFormate.PKField))
                        throw new Exception("更新时不能没有主键！");
                    // The WHERE clause is whatever PKField holds, and its parameters are bound
                    // from portInfo together with the SET values.
                    string sql = string.Format(@"update T_BD_PORTINFO set {0} where {1}", searchFormate.UpdateField, searchFormate.PKField);
                    int result = oDapper.Execute(sql, portInfo);
                    if (result > 0)
                    {
                        msg = "数据更新成功";
                    }
                    else
                    {
                        msg = "数据更新失败";
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                msg = "更新失败,服务器异常,请联系管理员。";
                return false;
            }
        }
        /// <summary>
        /// Removes no rows. It hands the IdList and ForbidStatus of portInfo, this table name and
        /// the session to CommonFunctionDALHelper.Forbidden and mirrors its boolean result. The
        /// success and failure messages speak of disabling, while the exception message speaks of
        /// deletion.
        /// </summary>
        public static bool DeletePortInfo(UserSession us, PortInfoModel portInfo, out string msg)
        {
            try
            {
                ForbiddenModel fmodel = new ForbiddenModel
                {
                    IdCollection = portInfo.IdList,
                    Status = portInfo.ForbidStatus
                };
                if (CommonFunctionDALHelper.Forbidden(us, "T_BD_PORTINFO", fmodel))
                {
                    msg = "禁用成功";
                    return true;
                }
                else
                {
                    msg = "禁用失败";
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "删除失败，服务器错误请联系管理员";
                return false;
            }
        }
    }
}
