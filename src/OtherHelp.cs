/*
 * Reads and maintains one column-index value for each staff member and table number in
 * T_BD_STAFF_COLUMNINDEX. Each of the four methods opens its own connection and runs a single
 * parameterized statement bound from a StaffColumnIndex, with StaffId and TableNumber as the
 * lookup pair. The code checks no uniqueness before inserting, so callers decide between add and
 * update.
 */
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public class OtherHelp
    {

        /// <summary>
        /// 查询业务员栏目位置
        /// </summary>
        /// <returns></returns>
        public static string QueryStaffColumnIndex(StaffColumnIndex sataffColumnIndexModel)
        {
            // An empty string is returned when no row exists for the staff and table pair, and it
            // cannot be told apart from a stored empty value.
            string re = "";
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = @"select FCOLUMNINDEX as ColumnIndex from T_BD_STAFF_COLUMNINDEX where FSTAFFID=@StaffId and FTABLENUMBER=@TableNumber";
                // If several rows share the pair, only the first row returned is used.
                StaffColumnIndex columnIndex = conn.QueryFirstOrDefault<StaffColumnIndex>(sql, sataffColumnIndexModel);
                if (columnIndex == null)
                {
                    return re;
                }
                re = columnIndex.ColumnIndex;


            }
            return re;
        }

        /// <summary>
        /// 添加业务员栏目位置
        /// </summary>
        /// <param name="staffColumnIndexModel"></param>
        /// <returns></returns>
        public static int AddStaffColumnIndex(StaffColumnIndex staffColumnIndexModel)
        {
            int re = 0;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // With no column list, the values are matched by position to the table's column
                // order: staff id, then column index, then table number.
                string sql = @"insert T_BD_STAFF_COLUMNINDEX values(@StaffId,@ColumnIndex,@TableNumber)";
                re = conn.Execute(sql, staffColumnIndexModel);
            }
            return re;
        }

        /// <summary>
        /// 删除业务栏目位置
        /// </summary>
        /// <param name="sataffColumnIndexModel"></param>
        /// <returns></returns>
        public static int DeleteStaffColumnIndex(StaffColumnIndex sataffColumnIndexModel)
        {
            int re = 0;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Returns the number of rows removed, which is 0 when the pair has no row and can
                // be above 1 if duplicates were inserted.
                string sql = @"delete T_BD_STAFF_COLUMNINDEX where FSTAFFID=@StaffId and FTABLENUMBER=@TableNumber";
                re = conn.Execute(sql, sataffColumnIndexModel);
            }
            return re;
        }

        /// <summary>
        /// 更新业务栏目位置
        /// </summary>
        /// <param name="staffColumnIndexModel"></param>
        /// <returns></returns>
        public static int UpdateStaffColumnIndex(StaffColumnIndex staffColumnIndexModel)
        {
            int re = 0;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = @"update T_BD_STAFF_COLUMNINDEX set FCOLUMNINDEX=@ColumnIndex where FSTAFFID=@StaffId and FTABLENUMBER=@TableNumber";
                // Returns 0 when no row exists for the pair. The row is not created in that case.
                re = conn.Execute(sql, staffColumnIndexModel);
            }
            return re;
        }

    }
}
