/*
 * Runs the WeChat OAuth snsapi_base flow for a web session. Get_AuthAddr builds the authorize
 * address, whose callback carries the business arguments. Get_UserFlag later exchanges the
 * returned code for the user's openid and caches the two-element [status, value] result in the
 * session.
 */
using System.Text;
using System.Web;
using Senparc.Weixin.MP.AdvancedAPIs;

namespace WeChatPamt_DAL
{
    public class AuthRequestHandler
    {
        /// <summary>
        /// 获取授权访问地址
        /// </summary>
        /// <param name="str_Par_ArgsCont">传递的业务参数</param>
        /// <returns>微信授权访问地址</returns>
        public string Get_AuthAddr(string str_Par_ArgsCont)
        {
            string str_AuthCallbackUrl = WeChatPayConfig.AuthCallbackUrl;

            string str_Gen_AuthAddr = string.Empty;

            //业务参数
            string str_Gen_ArgsCont=string.Empty;
            // The business arguments travel URL-encoded in the callback's ArgsCont query field,
            // while the OAuth state argument passed below stays empty.
            str_AuthCallbackUrl = str_AuthCallbackUrl + "?ArgsCont=" + HttpUtility.UrlEncode(str_Par_ArgsCont, Encoding.UTF8);

            str_Gen_AuthAddr = OAuthApi.GetAuthorizeUrl(WeChatPayConfig.AppId, str_AuthCallbackUrl, str_Gen_ArgsCont, Senparc.Weixin.MP.OAuthScope.snsapi_base, "code", true);

            return str_Gen_AuthAddr;
        }

        /// <summary>
        /// 获取访问用户标识
        /// </summary>
        /// <param name="str_Par_AuthCode">返回授权码</param>
        /// <returns>访问用户标识</returns>
        public string[] Get_UserFlag(string str_Par_AuthCode)
        {
            //检查用户是否已经验证授权了，上次授权失败时以新授权码重新获取
            if (HttpContext.Current.Session["UserFlag"] == null || ((string[])HttpContext.Current.Session["UserFlag"])[0] != "1")
            {
                // Reached only when no result is cached or the cached status isn't "1". A failed
                // attempt therefore retries with the new code, while after a success later codes
                // are ignored.
                var str_grant_type = "authorization_code";

                var oauthObj = OAuthApi.GetAccessToken(WeChatPayConfig.AppId, WeChatPayConfig.AppSecret, str_Par_AuthCode, str_grant_type);

                var str_ExpCont = oauthObj.errmsg;

                string[] str_Return = new string[2];

                //获取授权成功
                if (string.IsNullOrWhiteSpace(str_ExpCont))
                {
                    str_Return[0] = "1";
                    str_Return[1] = oauthObj.openid; //用户标识
                }
                //不为空表示异常
                else
                {
                    str_Return[0] = "-1";
                    str_Return[1] = "系统异常，暂时不能进行相关操作！";
                }

                // Failures are cached too, but the session check above lets the next call retry.
                HttpContext.Current.Session["UserFlag"] = str_Return;

                return str_Return;
            }
            else
            {
                return (string[])HttpContext.Current.Session["UserFlag"];
            }
        }
    }
}
