/*
 * Builds the XML reply strings for a chat message exchange by plain string concatenation, one
 * method per reply type: text, image, voice, video, music and a single-article news message. Every
 * method writes the same envelope first: ToUserName, FromUserName, CreateTime and a fixed MsgType.
 * The type-specific payload follows, with each argument placed verbatim inside a CDATA section.
 * The methods keep no state, and each call returns a new string.
 */
using System;
using System.Web;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 回复消息类
    /// </summary>
    public class ReturnMsg : System.Web.UI.Page
    {
        /// <summary>
        /// 返回文本模板
        /// </summary>
        /// <param name="FromUserName"></param>
        /// <param name="ToUserName"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public string ReturnText(string FromUserName, string ToUserName, string content)
        {
            // The envelope order ToUserName, FromUserName, CreateTime, MsgType is the same in
            // every method of this class, and Content follows it for a text reply.
            string txt = "<xml>";
            // The parameters cross over: the FromUserName argument fills ToUserName and the
            // ToUserName argument fills FromUserName. TextMessageDeal passes toUser, which it read
            // from the incoming FromUserName, as the first argument. The reply is therefore
            // addressed to whoever sent the incoming message.
            txt += "<ToUserName><![CDATA[" + FromUserName + "]]></ToUserName>";
            txt += "<FromUserName><![CDATA[" + ToUserName + "]]></FromUserName>";
            // DateTime.Now.Ticks is the local time counted in 100-nanosecond ticks, a very large
            // number and not a count of seconds.
            txt += "<CreateTime>" + DateTime.Now.Ticks + "</CreateTime>";
            txt += "<MsgType><![CDATA[text]]></MsgType>";
            // A null content concatenates as an empty string in C#, which gives an empty CDATA
            // section rather than an exception.
            txt += "<Content><![CDATA[" + content + "]]></Content>";
            txt += "</xml>";

            return txt;
        }

        /// <summary>
        /// 返回图片
        /// </summary>
        /// <param name="FromUserName"></param>
        /// <param name="ToUserName"></param>
        /// <param name="ImageId"></param>
        /// <returns></returns>
        public string ReturnImage(string FromUserName, string ToUserName, string ImageId)
        {
            // The image reply wraps a single MediaId inside an Image element after the common
            // envelope.
            string txt = "<xml>";
            txt += "<ToUserName><![CDATA[" + FromUserName + "]]></ToUserName>";
            txt += "<FromUserName><![CDATA[" + ToUserName + "]]></FromUserName>";
            txt += "<CreateTime>" + DateTime.Now.Ticks + "</CreateTime>";
            txt += "<MsgType><![CDATA[image]]></MsgType>";
            txt += "<Image>";
            // ImageId must be a media identifier already known to the receiving side, because only
            // the identifier is sent.
            txt += "<MediaId><![CDATA[" + ImageId + "]]></MediaId>";
            txt += "</Image>";
            txt += "</xml>";

            return txt;
        }

        /// <summary>
        /// 返回声音
        /// </summary>
        /// <param name="FromUserName"></param>
        /// <param name="ToUserName"></param>
        /// <param name="VoiceId"></param>
        /// <returns></returns>
        public string ReturnVoice(string FromUserName, string ToUserName, string VoiceId)

        {
            // The voice reply has the same shape as the image reply, with a Voice wrapper around
            // MediaId.
            string txt = "<xml>";
            txt += "<ToUserName><![CDATA[" + FromUserName + "]]></ToUserName>";
            txt += "<FromUserName><![CDATA[" + ToUserName + "]]></FromUserName>";
            txt += "<CreateTime>" + DateTime.Now.Ticks + "</CreateTime>";
            txt += "<MsgType><![CDATA[voice]]></MsgType>";
            txt += "<Voice>";
            // VoiceId is written unchanged as the MediaId of the voice payload.
            txt += "<MediaId><![CDATA[" + VoiceId + "]]></MediaId>";
            txt += "</Voice>";
            txt += "</xml>";

            return txt;
        }

        /// <summary>
        /// 返回视频
        /// </summary>
        /// <param name="FromUserName"></param>
        /// <param name="ToUserName"></param>
        /// <param name="VideoId"></param>
        /// <param name="Title"></param>
        /// <param name="Description"></param>
        /// <returns></returns>
        public string ReturnVideo(string FromUserName, string ToUserName, string VideoId, string Title, string Description)
        {
            // The video reply carries three fields in the order MediaId, Title, Description inside
            // a Video element.
            string txt = "<xml>";
            txt += "<ToUserName><![CDATA[" + FromUserName + "]]></ToUserName>";
            txt += "<FromUserName><![CDATA[" + ToUserName + "]]></FromUserName>";
            txt += "<CreateTime>" + DateTime.Now.Ticks + "</CreateTime>";
            txt += "<MsgType><![CDATA[video]]></MsgType>";
            txt += "<Video>";
            // VideoId becomes MediaId, while Title and Description are free text placed in CDATA.
            txt += "<MediaId><![CDATA[" + VideoId + "]]></MediaId>";
            txt += "<Title><![CDATA[" + Title + "]]></Title>";
            txt += "<Description><![CDATA[" + Description + "]]></Description>";
            txt += "</Video>";
            txt += "</xml>";

            return txt;
        }

        /// <summary>
        /// 返回音乐
        /// </summary>
        /// <param name="FromUserName"></param>
        /// <param name="ToUserName"></param>
        /// <param name="Title"></param>
        /// <param name="Description"></param>
        /// <param name="MusicUrl"></param>
        /// <param name="HQMusicUrl"></param>
        /// <param name="MusicId"></param>
        /// <returns></returns>
        public string ReturnMusic(string FromUserName, string ToUserName, string Title, string Description, string MusicUrl, string HQMusicUrl, string MusicId)
        {
            // The music reply has five payload fields. The argument order differs from the element
            // order, so MusicId is the last parameter but fills ThumbMediaId.
            string txt = "<xml>";
            txt += "<ToUserName><![CDATA[" + FromUserName + "]]></ToUserName>";
            txt += "<FromUserName><![CDATA[" + ToUserName + "]]></FromUserName>";
            txt += "<CreateTime>" + DateTime.Now.Ticks + "</CreateTime>";
            txt += "<MsgType><![CDATA[music]]></MsgType>";
            txt += "<Music>";
            txt += "<Title><![CDATA[" + Title + "]]></Title>";
            txt += "<Description><![CDATA[" + Description + "]]></Description>";
            // MusicUrl and HQMusicUrl are written as given, with no check on format or emptiness.
            txt += "<MusicUrl><![CDATA[" + MusicUrl + "]]></MusicUrl>";
            txt += "<HQMusicUrl><![CDATA[" + HQMusicUrl + "]]></HQMusicUrl>";
            // The MusicId argument is written into the ThumbMediaId element.
            txt += "<ThumbMediaId><![CDATA[" + MusicId + "]]></ThumbMediaId>";
            txt += "</Music>";
            txt += "</xml>";
            return txt;
        }

        /// <summary>
        /// 返回图文信息(最多允许10个图文消息)
        /// </summary>
        /// <param name="FromUserName"></param>
        /// <param name="ToUserName"></param>
        /// <param name="Title"></param>
        /// <param name="Description"></param>
        /// <param name="PicUrl"></param>
        /// <param name="Url"></param>
        /// <returns></returns>
        public string ReturnTuWenPre(string FromUserName, string ToUserName, string Title, string Description, string PicUrl, string Url)
        {
            // A news reply with exactly one article: Title, Description, PicUrl and Url sit inside
            // a single item under Articles.
            string txt = "<xml>";
            txt += "<ToUserName><![CDATA[" + FromUserName + "]]></ToUserName>";
            txt += "<FromUserName><![CDATA[" + ToUserName + "]]></FromUserName>";
            txt += "<CreateTime>" + DateTime.Now.Ticks + "</CreateTime>";
            txt += "<MsgType><![CDATA[news]]></MsgType>";
            // ArticleCount is fixed at 1 because exactly one item element is written below, and
            // the count must match the number of items.
            txt += "<ArticleCount>1</ArticleCount>";
            txt += "<Articles>";
            txt += "<item>";
            txt += "<Title><![CDATA[" + Title + "]]></Title>";
            txt += "<Description><![CDATA[" + Description + "]]></Description>";
            txt += "<PicUrl><![CDATA[" + PicUrl + "]]></PicUrl>";
            txt += "<Url><![CDATA[" + Url + "]]></Url>";
            txt += "</item>";
            txt += "</Articles>";
            txt += "</xml>";
            return txt;
        }
    }
}
