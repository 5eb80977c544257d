/*
 * Holds the WeChat Pay parameter set built from the fixed configuration; TnPaInfo stays null until
 * Ini_TnPaInfo is called.
 */
using System.Web;
using Senparc.Weixin.MP.TenPayLibV3;

namespace WeChatPamt_DAL
{
    public class TPLAttrHdl
    {
        private TenPayV3Info _tnPaInfo;

        /// <summary>
        /// 微信支付接口参数
        /// </summary>
        public TenPayV3Info TnPaInfo
        {
            get { return _tnPaInfo; }
            private set { _tnPaInfo = value; }
        }

        /// <summary>
        /// 初始化微信支付接口参数
        /// </summary>
        public void Ini_TnPaInfo()
        {
            // Each call replaces the instance with a fresh one built from the same constants.
            TnPaInfo = new TenPayV3Info(WeChatPayConfig.AppId, WeChatPayConfig.AppSecret, WeChatPayConfig.MchId, WeChatPayConfig.PayApiKey, WeChatPayConfig.PayNotifyUrl);
        }
    }
}
