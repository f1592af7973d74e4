/*
 * Provides static data-access methods over a SQL Server database using Dapper: deleting a
 * customer's cart rows, querying cart rows and direct-purchase rows, and adding or looking up
 * goods records. Each method validates its model and opens its own SqlConnection from
 * ConfigHelper's connection string. It runs one statement with the model as the parameter object,
 * and the using block closes the connection. Query filters and insert fragments come from
 * CommonFunctionHelper.GetSearchFormate applied to the model. AddGoodsInfo calls QueryGoodsInfo
 * first and inserts only when no matching row is found, and every method rethrows its errors to
 * the caller.
 */
using Dapper;
using Newtonsoft.Json;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public class DaiGouDALHelper
    {
        /// <summary>
        /// 日志句柄
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 批量删除购物车信息
        /// </summary>
        /// <param name="batchShoppingCartModel"></param>
        /// <returns></returns>
        public static bool DelShoppingCartGoodsInfo(BatchShoppingCartModel batchShoppingCartModel)
        {
            // Stays false unless at least one row is deleted, so ids that match none of this
            // customer's rows return false rather than throwing.
            bool isSuccess = false;
            try
            {

                // These validation exceptions are thrown inside the try, so the catch block also
                // logs them before rethrowing.
                if (string.IsNullOrWhiteSpace(batchShoppingCartModel.Ids))
                {
                    throw new Exception("删除Id不能为空！");
                }
                // CustomerId is nullable here; null, zero and negative values are all rejected.
                if (batchShoppingCartModel.CustomerId == null || batchShoppingCartModel.CustomerId <= 0)
                {
                    throw new Exception("客户不能为空！");
                }


                // Ids is a comma-separated string, so "3,7" becomes ["3","7"]. Dapper expands a
                // list bound to "in @Ids" into one parameter per element. Split on a non-blank
                // string always yields at least one element.
                var ids = batchShoppingCartModel.Ids.Split(',').ToList();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Matching on FCUSTOMERID as well as FId means an id belonging to another
                    // customer's row is not deleted.
                    string delSql = $@"delete T_SAL_SHOPPINGCARTINFO where FCUSTOMERID=@CustomerId and FId in @Ids;";

                    int result = conn.Execute(delSql, new
                    {
                        batchShoppingCartModel.CustomerId,
                        Ids = ids,
                    });
                    // Execute returns the affected row count, so two matching ids give 2 and
                    // isSuccess becomes true.
                    isSuccess = result > 0;
                    if (isSuccess)
                        logger.Info("删除商品成功。参数：" + StringUtils.JsonToString(batchShoppingCartModel));
                }
            }
            catch (Exception ex)
            {
                // Both the input model and the serialized exception are written to the log before
                // the exception propagates.
                logger.Error("删除商品失败。参数：" + StringUtils.JsonToString(batchShoppingCartModel) + "错误：" + StringUtils.JsonToString(ex));
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// 查询购物车信息
        /// </summary>
        /// <param name="customerShoppingCartModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<CustomerShoppingCartModel> QueryShoppingCart(CustomerShoppingCartModel customerShoppingCartModel, UserSession userSession)
        {
            List<CustomerShoppingCartModel> retList = new List<CustomerShoppingCartModel>();
            try
            {
                if (customerShoppingCartModel.CustomerId == null || customerShoppingCartModel.CustomerId <= 0)
                {
                    throw new Exception("客户Id不能为空！");
                }
                // Each fragment appended below starts with " and ", so the result can follow the
                // fixed WaybillId test in the SQL directly.
                string whereCondition = "  ";
                SearchFormateModel filterModel = CommonFunctionHelper.GetSearchFormate<CustomerShoppingCartModel>(customerShoppingCartModel);
                // When a primary key value is set it filters the rows together with the customer,
                // and any other field filters from QueryField are ignored.
                if (!string.IsNullOrWhiteSpace(filterModel.PKField))
                {
                    whereCondition += $" and Id=@Id and CustomerId=@CustomerId";

                }
                else if (!string.IsNullOrWhiteSpace(filterModel.QueryField))
                    whereCondition += " and " + filterModel.QueryField;

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only rows whose WaybillId is null or 0 are returned, plus whatever fragment
                    // was appended to whereCondition.
                    string strSql = $@"select * from V_SAL_ShoppingCartInfo
                                                         where isnull(WaybillId,0)=0  {whereCondition}  ;";

                    // The model is the parameter object, so @Id, @CustomerId and any parameters
                    // named in QueryField are bound from its properties.
                    retList = conn.Query<CustomerShoppingCartModel>(strSql, customerShoppingCartModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retList;
        }
        /// <summary>
        /// 查询直接购买清单
        /// </summary>
        /// <param name="customerShoppingCartModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<购物车信息> QueryShoppingCartJ_B(购物车信息 customerShoppingCartModel, UserSession userSession)
        {
            List<购物车信息> retList = new List<购物车信息>();
            try
            {
                // The negated test rejects zero and negative values, and also null if 客户Id is
                // nullable, because a comparison with null is false.
                if (!(customerShoppingCartModel.客户Id > 0))
                {
                    throw new Exception("客户Id不能为空！");
                }
                // The filter is fixed: only rows with a null 订单表外键 for the given 客户Id, and no
                // other property of the model is used.
                string whereCondition = "AND 订单表外键 is null And 客户Id=@客户Id";
            

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // "1=1" lets the fixed condition begin with AND, and the rows come back newest
                    // 创建日期 first.
                    string strSql = $@"select * from 购物车信息
                                                         where 1=1  {whereCondition}   order by 创建日期 desc;";

                    retList = conn.Query<购物车信息>(strSql, customerShoppingCartModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retList;
        }

        /// <summary>
        /// 添加商品信息
        /// </summary>
        /// <param name="goodsInfoModel"></param>
        /// <returns></returns>
        public static string AddGoodsInfo(GoodsInfoModel goodsInfoModel)
        {
            string pkid = "";
            try
            {
                if (goodsInfoModel.GoodsId == null || goodsInfoModel.GoodsId <= 0)
                {
                    throw new Exception("插入商品不能为空！");
                }
                // The lookup uses only GoodsId, GoodsPlatform and ShopId, so an existing row with
                // those three values is reused and its Id returned in place of a new insert.
                var goodsInfos = QueryGoodsInfo(new GoodsInfoModel { GoodsId = goodsInfoModel.GoodsId, GoodsPlatform = goodsInfoModel.GoodsPlatform, ShopId = goodsInfoModel.ShopId }, null);
                if (goodsInfos != null && goodsInfos.Count > 0)
                {
                    pkid = goodsInfos[0].Id.ToString();
                    return pkid;
                }
                // InsertField and InsertValue hold the column list and the value placeholders
                // built from the model, and their values are bound from goodsInfoModel.
                SearchFormateModel insertItem = CommonFunctionHelper.GetSearchFormate<GoodsInfoModel>(goodsInfoModel);
                if (insertItem == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // SCOPE_IDENTITY returns the identity created by this insert in the same
                    // scope. QueryFirstOrDefault<int> reads it, so a new row with id 42 gives
                    // "42".
                    string strSql = $@"insert T_SAL_GOODSINFO {insertItem.InsertField}
                                                                values {insertItem.InsertValue};SELECT SCOPE_IDENTITY();";

                    var result = conn.QueryFirstOrDefault<int>(strSql, goodsInfoModel); 
                    pkid = result.ToString();
                    logger.Info("添加商品成功。参数：" + StringUtils.JsonToString(goodsInfoModel));
                }
            }
            catch (Exception ex)
            {
                logger.Error("添加商品失败。参数：" + StringUtils.JsonToString(goodsInfoModel) + "错误：" + StringUtils.JsonToString(ex));
                throw ex;
            }
            return pkid;
        }



        /// <summary>
        /// 查询商品信息(用于判断当前商品在平台是否存在)
        /// </summary>
        /// <param name="goodsInfoModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<GoodsInfoModel> QueryGoodsInfo(GoodsInfoModel goodsInfoModel, UserSession userSession)
        {
            List<GoodsInfoModel> retList = new List<GoodsInfoModel>();
            try
            {
                // Because GoodsId is required, this method cannot be used to look up a row by Id
                // alone.
                if (goodsInfoModel.GoodsId == null || goodsInfoModel.GoodsId <= 0)
                {
                    throw new Exception("插入商品不能为空！");
                }
                // "1=1" is the base condition, so each filter can be appended starting with " and
                // ".
                string whereCondition = " 1=1 ";
                SearchFormateModel filterModel = CommonFunctionHelper.GetSearchFormate<GoodsInfoModel>(goodsInfoModel);
                if (!string.IsNullOrWhiteSpace(filterModel.PKField))
                {
                    // When a primary key value is set, only Id is matched and QueryField is
                    // ignored.
                    whereCondition += $" and Id=@Id";

                }
                else if (!string.IsNullOrWhiteSpace(filterModel.QueryField))
                    whereCondition += " and " + filterModel.QueryField;

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {


                    string strSql = $@"select * from V_SAL_GoodsInfo
                                                         where {whereCondition}       ;";

                    retList = conn.Query<GoodsInfoModel>(strSql, goodsInfoModel).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;

            }
            return retList;
        }
    }
}
