// Replacement for the sign-in part of the SDK Senparc.Weixin.MP, which the NuGet registry does not serve:
// only the members that WeChatPamt_DAL calls, written from its callers and WeChat's public OAuth protocol.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Senparc.Weixin
{
    /// <summary>
    /// Sends a request to WeChat's host, or to WEIXIN_API_BASE (such as http://127.0.0.1:PORT) when it is set,
    /// and returns the answer's text; a failure throws.
    /// </summary>
    internal static class WeixinHttp
    {
        internal static string Send(string host, string pathAndQuery, string xml = null, int timeOut = 100000)
        {
            string apiBase = Environment.GetEnvironmentVariable("WEIXIN_API_BASE");
            var request = (HttpWebRequest)WebRequest.Create((string.IsNullOrEmpty(apiBase) ? "https://" + host : apiBase.TrimEnd('/')) + pathAndQuery);
            request.Timeout = timeOut;
            if (xml != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(xml);
                request.Method = "POST";
                request.ContentType = "text/xml";
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}

namespace Senparc.Weixin.Entities
{
    /// <summary>
    /// The part that every JSON answer of WeChat may carry: errmsg is set when the call failed.
    /// </summary>
    public class WxJsonResult
    {
        public string errmsg { get; set; }
    }
}

namespace Senparc.Weixin.MP
{
    public enum OAuthScope
    {
        /// <summary>
        /// Yields the openid only, without a consent page.
        /// </summary>
        snsapi_base
    }
}

namespace Senparc.Weixin.MP.AdvancedAPIs
{
    public class OAuthAccessTokenResult : Entities.WxJsonResult
    {
        public string openid { get; set; }
    }

    public static class OAuthApi
    {
        /// <summary>
        /// WeChat's authorize link, which sends the user back to redirectUrl with the code and state.
        /// </summary>
        public static string GetAuthorizeUrl(string appId, string redirectUrl, string state, OAuthScope scope, string responseType = "code", bool addConnectRedirect = true)
        {
            return string.Format("https://open.weixin.qq.com/connect/oauth2/authorize?appid={0}&redirect_uri={1}&response_type={2}&scope={3}&state={4}{5}#wechat_redirect",
                appId, Uri.EscapeDataString(redirectUrl), responseType, scope, state, addConnectRedirect ? "&connect_redirect=1" : string.Empty);
        }

        /// <summary>
        /// Exchanges the code for the openid. WeChat's error answer is returned with its errmsg, not thrown.
        /// </summary>
        public static OAuthAccessTokenResult GetAccessToken(string appId, string secret, string code, string grantType = "authorization_code")
        {
            string pathAndQuery = string.Format("/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type={3}",
                appId, secret, Uri.EscapeDataString(code ?? string.Empty), grantType);
            return JsonConvert.DeserializeObject<OAuthAccessTokenResult>(WeixinHttp.Send("api.weixin.qq.com", pathAndQuery));
        }
    }
}
