using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace FISCA.Deployment
{
    /// <summary>
    /// <para>表示應用程式檔案的下載鏡像來源。</para>
    /// <para>若鏡像來源會阻擋 Ping 指令，請將 AcceptPing 設為 false，此時 RoundtripTime 預設為 100ms。</para>
    /// </summary>
    public class MediaMirror
    {
        /// <summary>
        /// 初始化 MediaMirror 類別的執行個體。
        /// </summary>
        public MediaMirror(string url, bool acceptPing) 
        {
            this.AcceptPing = acceptPing;
            this.RoundtripTime = (AcceptPing) ? long.MaxValue : 100;

            // 移除末端斜線
            if (url.EndsWith("/") || url.EndsWith("\\"))
            {
                this.UrlString = url.Remove(url.Length - 1, 1);
            }
            else
                this.UrlString = url;

        }

        /// <summary>
        /// 取得鏡像來源的 URL。
        /// </summary>
        public string UrlString { get; private set; }

        /// <summary>
        /// 取得該鏡像是否接受 Ping 指令。
        /// </summary>
        public bool AcceptPing { get; private set; }

        /// <summary>
        /// 取得或設定該鏡像來源的網路延遲時間。
        /// </summary>
        public long RoundtripTime { get; set; }

        /// <summary>
        /// 探測鏡像來源的網路延遲時間。
        /// </summary>
        public void DetectRoundtripTime()
        {
            //若鏡像來源拒絕 Ping，則無法使用此介面探測。
            if (!this.AcceptPing) return;

            //向鏡像來源進行 Ping，取得延遲時間。
            Ping ping = new Ping();

            try
            {
                Uri url = new Uri(this.UrlString);
                PingReply reply = ping.Send(url.Host);
                if (reply.Status == IPStatus.Success)
                {
                    this.RoundtripTime = reply.RoundtripTime;
                }
            }
            catch
            {
            }
            finally
            {
                ping.Dispose();
            }
        }

        /// <summary>
        /// 產生此鏡像來源的 XML 元素。
        /// </summary>
        public XElement ToXml()
        {
            if (AcceptPing)
                return new XElement("Mirror", UrlString);
            else
                return new XElement("Mirror", UrlString,
                    new XAttribute("AcceptPing", AcceptPing));
        }
    }
}
