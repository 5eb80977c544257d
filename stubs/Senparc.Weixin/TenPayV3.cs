// Replacement for the WeChat Pay (V3) part of the SDK Senparc.Weixin.MP, which the NuGet registry does not serve:
// only the members that WeChatPamt_DAL calls, written from its callers and WeChat Pay's public protocol.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Senparc.Weixin.MP.TenPayLibV3
{
    public class TenPayV3Info
    {
        public TenPayV3Info(string appId, string appSecret, string mchId, string key, string tenPayV3Notify)
        {
            AppId = appId;
            MchId = mchId;
            Key = key;
            TenPayV3Notify = tenPayV3Notify;
        }

        public string AppId { get; private set; }
        public string MchId { get; private set; }
        public string Key { get; private set; }
        public string TenPayV3Notify { get; private set; }
    }

    /// <summary>
    /// The parameters of one WeChat Pay request or answer, kept in ASCII order of their names.
    /// </summary>
    public class RequestHandler
    {
        private SortedDictionary<string, string> Parameters;

        public void Init()
        {
            Parameters = new SortedDictionary<string, string>(StringComparer.Ordinal);
        }

        public void SetParameter(string parameter, string parameterValue)
        {
            Parameters[parameter] = parameterValue;
        }

        public SortedDictionary<string, string> GetAllParameters()
        {
            return Parameters;
        }

        /// <summary>
        /// WeChat Pay's sign: the non-empty parameters but sign, as name=value joined with &amp;, then
        /// &amp;keyName=keyValue; the MD5 of its UTF-8 bytes in uppercase hex.
        /// </summary>
        public string CreateMd5Sign(string keyName, string keyValue)
        {
            string signed = string.Join("&", Parameters.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value))
                + "&" + keyName + "=" + keyValue;
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(signed))).Replace("-", string.Empty);
        }

        /// <summary>
        /// &lt;xml&gt;&lt;name&gt;value&lt;/name&gt;…&lt;/xml&gt;, values escaped.
        /// </summary>
        public string ParseXML()
        {
            return new XElement("xml", Parameters.Select(p => new XElement(p.Key, p.Value))).ToString(SaveOptions.DisableFormatting);
        }
    }

    public static class TenPayV3Util
    {
        public static string GetTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        public static string GetNoncestr()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public static class TenPayV3
    {
        /// <summary>
        /// Posts the order's XML to WeChat Pay's unified order and returns the answer's text.
        /// </summary>
        public static string Unifiedorder(string data, int timeOut)
        {
            return WeixinHttp.Send("api.mch.weixin.qq.com", "/pay/unifiedorder", data, timeOut);
        }
    }
}
