/*
 * Carries a reply for the front end as a numeric code, a message, a data object and a count.
 * ReturnMsg builds a new instance rather than changing the one it is called on, and it picks the
 * code from keywords found in the message text.
 */
using System;

namespace MIROVIA.Services.LY.DAL.ToolClass
{
    /// <summary>
    /// 给前台返回数据
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Starts at 2, so an instance made with new and never filled reports code 2 together with
        /// the default message.
        /// </summary>
        private int Code = 2;//返回码
        /// <summary>
        /// 返回码
        /// </summary>
        public int code { get { return Code; } set { Code = value; } }
        private string Msg = "没有权限或执行失败";//返回信息
        /// <summary>
        /// 返回信息
        /// </summary>
        public string msg { get { return Msg; } set { Msg = value; } }
        /// <summary>
        /// 返回的数据
        /// </summary>
        public object data { get; set; }

        private int Count = 0;
        public int count { get { return Count; } set { Count = value; } }


        /// <summary>
        /// Returns a new Response and leaves the instance it is called on as it was. A null msg
        /// throws at the first LastIndexOf call.
        /// </summary>
        public Response ReturnMsg(string msg, object o = null, int count = 0,object o1=null)
        {
            Response h = new Response();
            h.msg = msg;

            // The checks run in order and the first match wins. For example, "操作成功，警告" gives 0,
            // while "操作不成功" skips the first branch and, holding no other keyword, falls through to
            // 5.
            if (msg.LastIndexOf("成功") > -1&&msg.LastIndexOf("不成功")==-1)
            {
                h.code = 0;
            }
            else if (msg.LastIndexOf("警告") > -1 || msg.LastIndexOf("禁止") > -1 || msg.LastIndexOf("异常") > -1)
            {
                h.code = 1;
            }
            else if (msg.LastIndexOf("错") > -1)
            {
                h.code = 2;
            }
            else if (msg.LastIndexOf("问") > -1 || msg.LastIndexOf("?") > -1 || msg.LastIndexOf("？") > -1)
            {
                h.code = 3;
            }
            else if (msg.LastIndexOf("锁") > -1 || msg.LastIndexOf("加密") > -1)
            {
                h.code = 4;
            }
            else
            {
                h.code = 5;
            }

            // Sets the backing field directly, which is the same as assigning the count property.
            h.Count = count;
            // When o is null, data is left null.
            if (o != null)
            {
                h.data = o;
            }

            return h;
        }
    }
}
