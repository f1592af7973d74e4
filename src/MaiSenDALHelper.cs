/*
 * Fetches tracking events for a list of waybill numbers from a carrier's HTTP JSON API in two POST
 * calls. The first call sends the factory number, supplier number and supplier password and gets
 * back an appkey. The second call sends the same fields plus that appkey and the waybill list.
 * Each entry of the response details becomes one V_SupportTrackModel, and both calls are read
 * through MaiSenTokenResult.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

using MIROVIA.Services.LY.Model;


using Newtonsoft.Json;
using MIROVIA.Services.LY.DAL;
using System.Net.Mail;
using LitJson;
using BarcodeLib;
using ThoughtWorks.QRCode.Codec;
using Aliyun.OSS;
using Quartz.Util;
using System.Security.Cryptography;
using System.Text;
using System.IO.Compression;
using Microsoft.CSharp.RuntimeBinder;
using System.Linq.Expressions;

namespace MIROVIA.Services.LY.DAL
{
    public class MaiSenDALHelper
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// Throws if either response code is not "1". Otherwise it returns one row per entry in
        /// data.details; an empty details list gives an empty result.
        /// </summary>
        public static List<V_SupportTrackModel> QueryTrack_MaiSen(DockingConfigurationModel model, List<string> wayBillNumbers, UserSession userSession = null)
        {
            List<V_SupportTrackModel> returnData = new List<V_SupportTrackModel>();
            var trackurl = model.QueryTrackUrl;
            var gettokenurl = model.GetTokenUrl;
            Dictionary<string, object> parameterList = new Dictionary<string, object>();
            parameterList.Add("factno", model.OtherKey);
            parameterList.Add("supno", model.AppKey);
            parameterList.Add("suppass",model.AppSecret);

            string strJson = JsonConvert.SerializeObject(parameterList);
            //获取token
            string strResult = CommonFun.HttpPostData(gettokenurl, strJson, Encoding.UTF8);
            MaiSenTokenResult gettokenResult = JsonConvert.DeserializeObject<MaiSenTokenResult>(strResult);
            if (gettokenResult.code != "1")
            {
                throw new Exception("查询失败，获取迈森轨迹失败,MSG:" + gettokenResult.msg);
            }
            // The credentials dictionary is reused, so the track request carries factno, supno and
            // suppass as well as appkey and PACKNO.
            parameterList.Add("appkey", gettokenResult.data.appkey);
            parameterList.Add("PACKNO", wayBillNumbers);
            strJson = JsonConvert.SerializeObject(parameterList);
            strResult = CommonFun.HttpPostData(trackurl, strJson, Encoding.UTF8);

            gettokenResult = JsonConvert.DeserializeObject<MaiSenTokenResult>(strResult);
            if (gettokenResult.code != "1")
            {
                throw new Exception("查询失败，获取迈森失败,MSG:" + gettokenResult.msg);
            }
            // details is turned back into JSON text with ToString and parsed again into a list,
            // one element per track event.
            var ds = JsonConvert.DeserializeObject<List<object>>(gettokenResult.data.details.ToString());
            foreach (var item in ds)
            {
                V_SupportTrackModel obj = new V_SupportTrackModel();
                obj.CreateDate = item.zztm;
                obj.TrackNo = item.orderno;
                obj.Number = item.packno;
                obj.TrackName = item.guiji;
                // An empty remark leaves the name unchanged. Otherwise the remark is added after a
                // comma: guiji "Arrived" with remark "Hub A" gives "Arrived,Hub A".
                if (item.remark.ToString() != "")
                {
                    obj.TrackName +=",";
                    obj.TrackName += item.remark; 
                }
                


                returnData.Add(obj);
            }
            return returnData;
        }

    }
    /// <summary>
    /// Used for both responses. Its data is dynamic because it holds appkey after the token call
    /// and details after the track call.
    /// </summary>
    class MaiSenTokenResult
    {
        public string code { get; set; }

        public dynamic data { get; set; }
        public string msg { get; set; }
    }
}
