// Runs the pay page's flow (PubNberPay.aspx) on WeChatPamt_DAL. Mono's xsp4 does not start here, so Page does
// the web host's part and no more: the current request, in one session kept across the steps.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

namespace WeChatPamt_DAL.Example
{
    /// <summary>
    /// Drives the four steps from the console, calling Page before each one so HttpContext.Current
    /// holds that step's request with the shared Session attached.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// 会话，跨请求保持
        /// </summary>
        public static HttpSessionStateContainer Session = NewSession();

        public static HttpSessionStateContainer NewSession()
        {
            // Random 32-hex-digit id, empty items, 20-minute timeout, new, cookieless (UseUri),
            // InProc, writable; tests assign a fresh one to drop stored values.
            return new HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseUri, SessionStateMode.InProc, false);
        }

        /// <summary>
        /// 当前请求：PubNberPay.aspx?查询字符串
        /// </summary>
        public static void Page(string str_Par_Query)
        {
            //应用程序的虚拟路径与物理路径，由宿主设置
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // The SimpleWorkerRequest built below takes the application's virtual and physical
            // paths from these AppDomain values.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            // The query string becomes Request.QueryString; anything the page would write goes to
            // TextWriter.Null.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("PubNberPay.aspx", str_Par_Query, TextWriter.Null));
            // The same container is attached on every call, so values stored in one step survive
            // into the next.
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, Session);
        }

        /// <summary>
        /// Exit codes are 2 for a wrong argument count, 1 when a step answers "-1", and 0
        /// otherwise.
        /// </summary>
        public static int Main(string[] args)
        {
            // UTF-8 without a byte order mark.
            Console.OutputEncoding = new UTF8Encoding(false);
            if (args.Length != 4)
            {
                Console.WriteLine("usage: example.exe <business arguments> <authorization code> <amount> <order number>");
                return 2;
            }

            //1. 授权访问地址
            Page(string.Empty);
            Console.WriteLine("sign-in link: " + new AuthRequestHandler().Get_AuthAddr(args[0]));

            //2. 授权回调：用户标识
            Page("code=" + HttpUtility.UrlEncode(args[1]) + "&ArgsCont=" + HttpUtility.UrlEncode(args[0], Encoding.UTF8));
            // The code is read back from the URL-encoded request rather than from args[1], as on
            // the real callback.
            string[] str_UserFlag = new AuthRequestHandler().Get_UserFlag(HttpContext.Current.Request.QueryString["code"]);
            // Each step answers a string array: [0] is "-1" on failure with the message in [1],
            // otherwise [1] is the value.
            if (str_UserFlag[0] == "-1")
            {
                Console.WriteLine(str_UserFlag[1]);
                return 1;
            }
            Console.WriteLine("openid: " + str_UserFlag[1]);

            //3. 预支付交易会话标识
            TPLAttrHdl tpl_TnPaInfo = new TPLAttrHdl();
            tpl_TnPaInfo.Ini_TnPaInfo();
            OdePamtHdl odh_PamtOder = new OdePamtHdl();
            // Invariant culture makes "12.34" parse the same in every locale; a bad amount throws
            // FormatException, which is not caught.
            string[] str_PrePayId = odh_PamtOder.Gen_PrePayId(tpl_TnPaInfo.TnPaInfo, decimal.Parse(args[2], CultureInfo.InvariantCulture), args[3], "JSAPI", str_UserFlag[1]);
            if (str_PrePayId[0] == "-1")
            {
                Console.WriteLine(str_PrePayId[1]);
                return 1;
            }

            //4. 微信支付订单，支付后的结果页
            Console.WriteLine("pay request: " + odh_PamtOder.Gen_PamtOder(tpl_TnPaInfo.TnPaInfo, str_PrePayId[1]));
            Console.WriteLine("result page: " + WeChatPayConfig.PayRestReceiveUrl);
            return 0;
        }
    }
}
