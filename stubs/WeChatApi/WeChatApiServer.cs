// Stand-in for WeChat's servers, which can't be reached here: the sign-in token exchange of api.weixin.qq.com
// and the unified order of api.mch.weixin.qq.com, on a loopback port that WEIXIN_API_BASE points at.
// It issues openids and prepay orders only; it never says that anything is paid.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Senparc.Weixin.MP.TenPayLibV3;

namespace WeChatApi
{
    public class WeChatApiServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _exchangedCodes = new HashSet<string>();
        private readonly string _key;

        /// <summary>
        /// Listens on 127.0.0.1:port (a free port when port is 0); key is the merchant key that orders are signed with.
        /// </summary>
        public WeChatApiServer(int port, string key)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _key = key;
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; private set; }

        public string LastPrepayId { get; private set; }

        public static void Main(string[] args)
        {
            Console.WriteLine("WeChat stand-in at " + new WeChatApiServer(int.Parse(args[0]), args[1]).BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context = _listener.GetContext();
                string answer = null;
                if (context.Request.Url.AbsolutePath == "/sns/oauth2/access_token")
                    answer = AccessToken(context.Request.QueryString);
                else if (context.Request.Url.AbsolutePath == "/pay/unifiedorder")
                    answer = Unifiedorder(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                else
                    context.Response.StatusCode = 404;
                byte[] body = Encoding.UTF8.GetBytes(answer ?? string.Empty);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// A code works once; the openid is the same for the same app id and code.
        /// </summary>
        private string AccessToken(NameValueCollection query)
        {
            string code = query["code"];
            if (string.IsNullOrEmpty(code) || !_exchangedCodes.Add(code))
                return JsonConvert.SerializeObject(new { errcode = 40029, errmsg = "invalid code" });
            string openid;
            using (var md5 = MD5.Create())
                openid = "o" + BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(query["appid"] + "|" + code))).Replace("-", string.Empty).Substring(0, 27);
            return JsonConvert.SerializeObject(new { access_token = Guid.NewGuid().ToString("N"), expires_in = 7200, openid, scope = "snsapi_base" });
        }

        /// <summary>
        /// Checks the order's fields and sign, and answers with a new prepay_id or with FAIL and a return_msg.
        /// </summary>
        private string Unifiedorder(string xml)
        {
            var order = new RequestHandler();
            var answer = new RequestHandler();
            order.Init();
            answer.Init();
            foreach (XElement field in XDocument.Parse(xml).Root.Elements())
                order.SetParameter(field.Name.LocalName, field.Value);
            SortedDictionary<string, string> fields = order.GetAllParameters();
            Func<string, string> value = name => fields.TryGetValue(name, out string found) ? found : null;
            var required = new List<string> { "appid", "mch_id", "out_trade_no", "total_fee", "trade_type" };
            if (value("trade_type") == "JSAPI")
                required.Add("openid");
            string missing = required.FirstOrDefault(name => string.IsNullOrEmpty(value(name)));
            string failure = missing != null ? "missing " + missing : value("sign") != order.CreateMd5Sign("key", _key) ? "sign error" : null;
            if (failure != null)
            {
                answer.SetParameter("return_code", "FAIL");
                answer.SetParameter("return_msg", failure);
                return answer.ParseXML();
            }
            LastPrepayId = "wx" + Guid.NewGuid().ToString("N");
            answer.SetParameter("return_code", "SUCCESS");
            answer.SetParameter("result_code", "SUCCESS");
            answer.SetParameter("trade_type", value("trade_type"));
            answer.SetParameter("prepay_id", LastPrepayId);
            return answer.ParseXML();
        }
    }
}
