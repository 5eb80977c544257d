using System.Web;

namespace WeChatPamt_DAL
{
    /// <summary>
    /// 微信支付常量
    /// </summary>
    public class WeChatPayConfig
    {
        /// <summary>
        /// 验证回调地址
        /// </summary>
        private const string str_AuthCallbackUrl = "https://pay.example/PubNberPay.aspx";

        /// <summary>
        /// 公众号 Key
        /// </summary>
        private const string str_AppId = "YOUR_APP_ID";

        /// <summary>
        /// 公众号 Secret
        /// </summary>
        private const string str_AppSecret = "YOUR_APP_SECRET";

        /// <summary>
        /// 微信支付-支付完成异步通知(回调)地址
        /// </summary>
        private const string str_PayNotifyUrl = "https://pay.example/AsyNtfyRcv.aspx";

        /// <summary>
        /// 财付通接口KEY
        /// </summary>
        private const string str_PayApiKey = "YOUR_PAY_API_KEY";

        /// <summary>
        /// 商品类别
        /// </summary>
        private const string str_GoodsCategory = "实物|通信|电信运营商";

        /// <summary>
        /// 财付通商户号
        /// </summary>
        private const string str_MchId = "YOUR_MCH_ID";

        /// <summary>
        /// 财付通商户名称
        /// </summary>
        private const string str_MchName = "示例商户有限公司";

        /// <summary>
        /// 微信支付-交易请求应答地址
        /// </summary>
        private const string str_PayRestReceiveUrl = "https://pay.example/PayRestRcv.aspx";

        #region 公开变量
        /// <summary>
        /// 验证回调地址
        /// </summary>
        protected internal static string AuthCallbackUrl
        {
            // This is the login callback page. Get_AuthAddr appends ArgsCont to it, so it must not
            // already carry a query string.
            get
            {
                return str_AuthCallbackUrl;
            }
        }

        /// <summary>
        /// 公众号 Key
        /// </summary>
        protected internal static string AppId
        {
            // The same app id is used for the login link, the token exchange and the pay
            // parameters.
            get { return str_AppId; }
        }

        /// <summary>
        /// 公众号 Secret
        /// </summary>
        protected internal static string AppSecret
        {
            get { return str_AppSecret; }
        }

        /// <summary>
        /// 微信支付-支付完成异步通知(回调)地址
        /// </summary>
        protected internal static string PayNotifyUrl
        {
            // The pay service posts the final payment result here asynchronously, separately from
            // what the page sees.
            get { return str_PayNotifyUrl; }
        }

        /// <summary>
        /// 财付通接口KEY
        /// </summary>
        protected internal static string PayApiKey
        {
            // This key signs both the order request and the in-page payment parameters, and it is
            // never sent itself.
            get { return str_PayApiKey; }
        }

        /// <summary>
        /// 商品类别
        /// </summary>
        protected internal static string GoodsCategory
        {
            get
            {
                // This value is joined to MchName with "-" to form the order body for JSAPI
                // payments.
                return str_GoodsCategory;
            }
        }

        /// <summary>
        /// 财付通商户号
        /// </summary>
        protected internal static string MchId
        {
            get { return str_MchId; }
        }

        /// <summary>
        /// 财付通商户名称
        /// </summary>
        protected internal static string MchName
        {
            get { return str_MchName; }
        }

        /// <summary>
        /// 微信支付-交易请求应答地址
        /// </summary>
        public static string PayRestReceiveUrl
        {
            // Unlike the other members, this one is public, so code outside the assembly can read
            // it.
            get { return str_PayRestReceiveUrl; }
        }
        #endregion
    }
}
