/*
 * Drives WeChat Pay V3 ordering in two calls. Gen_PrePayId signs a unified order with the merchant
 * key, posts it as XML and returns [status, prepay_id or message]. Gen_PamtOder then wraps that
 * prepay_id into the signed parameter set a JSAPI page needs to start payment, returned as JSON.
 * Both build their fields in a fresh RequestHandler, sign with MD5 over the fields set so far, and
 * add the signature last so it is not part of what it signs.
 */
using System;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.TenPayLibV3;
using Senparc.Weixin.Entities;
using System.Xml.Linq;
using System.Web;
using Newtonsoft.Json;

namespace WeChatPamt_DAL
{
    public class OdePamtHdl
    {
        /// <summary>
        /// 生成用于微信支付的订单
        /// </summary>
        /// <param name="tpi_Par_TnPaInfo">微信支付参数</param>
        /// <param name="str_Par_PrePayId">预支付交易会话标识</param>
        /// <returns>回覆微信支付订单对象</returns>
        public string Gen_PamtOder(TenPayV3Info tpi_Par_TnPaInfo, string str_Par_PrePayId)
        {
            // The JSAPI package field takes the prepay id in the form prepay_id=<id>.
            string str_Pac = "prepay_id=" + str_Par_PrePayId;

            string str_Gen_ResCont = string.Empty;
            string str_Gen_Sign = string.Empty;

            RequestHandler ndr_SetRes = new RequestHandler();

            ndr_SetRes.Init();

            ndr_SetRes.SetParameter("appId", tpi_Par_TnPaInfo.AppId);
            ndr_SetRes.SetParameter("timeStamp", TenPayV3Util.GetTimestamp());
            ndr_SetRes.SetParameter("nonceStr", TenPayV3Util.GetNoncestr());
            ndr_SetRes.SetParameter("package", str_Pac);
            ndr_SetRes.SetParameter("signType", "MD5");

            // Signing happens before paySign is added, so the signature covers only appId,
            // timeStamp, nonceStr, package and signType.
            str_Gen_Sign = ndr_SetRes.CreateMd5Sign("key", tpi_Par_TnPaInfo.Key);
            ndr_SetRes.SetParameter("paySign", str_Gen_Sign);

            str_Gen_ResCont = JsonConvert.SerializeObject(ndr_SetRes.GetAllParameters());

            return str_Gen_ResCont;
        }

        /// <summary>
        /// 生成预支付交易会话标识
        /// </summary>
        /// <param name="tpi_Par_TnPaInfo">微信支付参数</param>
        /// <param name="dcl_Par_TotlAmnt">订单总金额</param>
        /// <param name="str_Par_MchOdeNo">商户订单号</param>
        /// <param name="str_Par_TadeType">交易类型</param>
        /// <param name="str_Par_UserFlag">用户标识</param>
        /// <returns>预支付交易会话标识</returns>
        public string[] Gen_PrePayId(TenPayV3Info tpi_Par_TnPaInfo, decimal dcl_Par_TotlAmnt, string str_Par_MchOdeNo, string str_Par_TadeType, string str_Par_UserFlag)
        {
            //商品描述
            string str_PrdcDesp = string.Empty;
            // Slot 0 holds status "1" or "-1", and slot 1 holds the prepay id or an error message.
            string[] str_Gen_PrePayId = new string[2];

            string str_UnifOderRetn = string.Empty;

            string str_Sign = string.Empty;
            string str_PostDataXML = string.Empty;

            //支付总金额
            string str_TotlAmnt = Convert.ToInt32(dcl_Par_TotlAmnt * 100).ToString();

            // The total amount was converted to integer fen just above, so 12.34 becomes 1234.
            // Convert.ToInt32 rounds half to even, so 0.125 yields 12, and amounts beyond Int32
            // throw before the try below is reached.
            RequestHandler ndr_UnifOder = new RequestHandler();

            ndr_UnifOder.Init();

            ndr_UnifOder.SetParameter("appid", tpi_Par_TnPaInfo.AppId);
            ndr_UnifOder.SetParameter("mch_id", tpi_Par_TnPaInfo.MchId);
            ndr_UnifOder.SetParameter("device_info", string.Empty);
            ndr_UnifOder.SetParameter("nonce_str", TenPayV3Util.GetNoncestr());
            ndr_UnifOder.SetParameter("detail", string.Empty);
            ndr_UnifOder.SetParameter("attach", string.Empty);
            ndr_UnifOder.SetParameter("out_trade_no", str_Par_MchOdeNo);
            ndr_UnifOder.SetParameter("fee_type", string.Empty);
            ndr_UnifOder.SetParameter("total_fee", str_TotlAmnt);
            ndr_UnifOder.SetParameter("time_start", string.Empty);
            ndr_UnifOder.SetParameter("time_expire", string.Empty);
            ndr_UnifOder.SetParameter("goods_tag", string.Empty);
            ndr_UnifOder.SetParameter("notify_url", tpi_Par_TnPaInfo.TenPayV3Notify);
            ndr_UnifOder.SetParameter("trade_type", str_Par_TadeType);
            ndr_UnifOder.SetParameter("limit_pay", string.Empty);

            // Only JSAPI gets body, client IP and openid; other trade types are sent without them.
            switch (str_Par_TadeType)
            {
                case "JSAPI":
                    str_PrdcDesp = WeChatPayConfig.MchName + "-" + WeChatPayConfig.GoodsCategory;

                    ndr_UnifOder.SetParameter("body", str_PrdcDesp);
                    // Reads the live request, so this method must run inside an HTTP request.
                    ndr_UnifOder.SetParameter("spbill_create_ip", HttpContext.Current.Request.UserHostAddress);
                    ndr_UnifOder.SetParameter("product_id", string.Empty);
                    ndr_UnifOder.SetParameter("openid", str_Par_UserFlag);
                    break;
            }

            str_Sign = ndr_UnifOder.CreateMd5Sign("key", tpi_Par_TnPaInfo.Key);

            ndr_UnifOder.SetParameter("sign", str_Sign);

            str_PostDataXML = ndr_UnifOder.ParseXML();

            try
            {
                // Any exception here falls to the catch and yields status -1. This includes a
                // reply without a prepay_id element, which makes reading .Value fail on null.
                str_UnifOderRetn = TenPayV3.Unifiedorder(str_PostDataXML, 10000);

                //成功返回
                str_Gen_PrePayId[0] = "1";
                //预支付会话标识
                str_Gen_PrePayId[1] = XDocument.Parse(str_UnifOderRetn).Element("xml").Element("prepay_id").Value;
            }
            catch (Exception)
            {
                // The fixed message replaces the exception details, so the caller sees the same
                // text for every failure.
                str_Gen_PrePayId[0] = "-1";
                str_Gen_PrePayId[1] = "系统异常，暂时不能进行相关操作！";
            }

            return str_Gen_PrePayId;
        }
    }
}
