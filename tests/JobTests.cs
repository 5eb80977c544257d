/*
 * Tests the payment jobs against one local HTTP server, shared by all tests, that issues openids
 * and prepay ids. The static constructor starts it on a free loopback port with the merchant key
 * from Tpl and points WEIXIN_API_BASE at it, so every Senparc request goes there. Tests that touch
 * the session first assign a fresh Program.Session, then call Program.Page before each handler
 * call. The server remembers exchanged codes for the whole run, so each test uses its own codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using WeChatApi;
using WeChatPamt_DAL.Example;
using Xunit;

namespace WeChatPamt_DAL.Tests
{
    /// <summary>
    /// The jobs, called as the pay page calls them; WeChat's servers are the stand-in in stubs/WeChatApi.
    /// </summary>
    public class JobTests
    {
        private static readonly TPLAttrHdl Tpl = new TPLAttrHdl();
        private static readonly WeChatApiServer Api;

        /// <summary>
        /// Tpl is loaded first because the server checks order signs with its key.
        /// </summary>
        static JobTests()
        {
            Tpl.Ini_TnPaInfo();
            Api = new WeChatApiServer(0, Tpl.TnPaInfo.Key);
            Environment.SetEnvironmentVariable("WEIXIN_API_BASE", Api.BaseUrl);
        }

        [Fact]
        public void SignInLinkCarriesTheBusinessArgumentsBack()
        {
            // An ampersand, equals signs, spaces and Chinese must survive two encodings: ArgsCont
            // inside redirect_uri, and redirect_uri inside the link.
            string str_ArgsCont = "订单=A 1&备注=两个 空格";
            Uri uri_Link = new Uri(new AuthRequestHandler().Get_AuthAddr(str_ArgsCont));
            var query = HttpUtility.ParseQueryString(uri_Link.Query);
            Uri uri_Redirect = new Uri(query["redirect_uri"]);

            Assert.Equal("https://open.weixin.qq.com/connect/oauth2/authorize", uri_Link.GetLeftPart(UriPartial.Path));
            Assert.Equal("snsapi_base", query["scope"]);
            Assert.Equal(string.Empty, query["state"]);
            Assert.Equal("https://pay.example/PubNberPay.aspx", uri_Redirect.GetLeftPart(UriPartial.Path));
            Assert.Equal(str_ArgsCont, HttpUtility.ParseQueryString(uri_Redirect.Query)["ArgsCont"]);
        }

        [Fact]
        public void PayRequestSignsTheOtherFiveFields()
        {
            var pay = JsonConvert.DeserializeObject<Dictionary<string, string>>(new OdePamtHdl().Gen_PamtOder(Tpl.TnPaInfo, "wx42"));
            // Rebuilds the sign independently: the other five fields in ordinal order, as in
            // appId=…&nonceStr=…&package=prepay_id=wx42&signType=MD5&timeStamp=…, then &key= and
            // the merchant key.
            string str_Signed = string.Join("&", pay.Where(p => p.Key != "paySign").OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value))
                + "&key=" + Tpl.TnPaInfo.Key;

            Assert.Equal(new[] { "appId", "nonceStr", "package", "paySign", "signType", "timeStamp" }, pay.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(Tpl.TnPaInfo.AppId, pay["appId"]);
            Assert.Equal("prepay_id=wx42", pay["package"]);
            Assert.Equal("MD5", pay["signType"]);
            // X2 per byte gives the uppercase hex that paySign must match.
            using (var md5 = MD5.Create())
                Assert.Equal(string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str_Signed)).Select(b => b.ToString("X2"))), pay["paySign"]);
        }

        [Fact]
        public void UserFlagIsExchangedOnceAndKeptInTheSession()
        {
            Program.Session = Program.NewSession();
            Program.Page("code=c1");
            string[] str_First = new AuthRequestHandler().Get_UserFlag("c1");
            // The server rejects a reused code, so Assert.Same can pass only if this second call
            // returns the array kept in the session.
            Program.Page("code=c1");

            Assert.Equal("1", str_First[0]);
            Assert.StartsWith("o", str_First[1]);
            Assert.Same(str_First, new AuthRequestHandler().Get_UserFlag("c1"));

            // With a fresh session, an empty code must answer "-1", and a failed attempt must not
            // block a later code.
            Program.Session = Program.NewSession();
            Program.Page("code=");
            Assert.Equal("-1", new AuthRequestHandler().Get_UserFlag(string.Empty)[0]);
            Program.Page("code=c2");
            Assert.Equal("1", new AuthRequestHandler().Get_UserFlag("c2")[0]);
        }

        [Fact]
        public void PrePayIdComesFromTheSignedJsapiOrder()
        {
            Program.Session = Program.NewSession();
            Program.Page(string.Empty);
            // A new order number for each run.
            string[] str_PrePayId = new OdePamtHdl().Gen_PrePayId(Tpl.TnPaInfo, 12.34m, "T" + Guid.NewGuid().ToString("N"), "JSAPI", "o1");

            // The prepay id must pass through unchanged from the server's answer.
            Assert.Equal(new[] { "1", Api.LastPrepayId }, str_PrePayId);
            // A JSAPI order without an openid must fail with "-1".
            Assert.Equal("-1", new OdePamtHdl().Gen_PrePayId(Tpl.TnPaInfo, 12.34m, "T2", "JSAPI", null)[0]);
        }
    }
}
