/*
 * Fetches an application's app.xml from the given URL, following any redirects, then chooses a
 * download location and fetches and checks the matching release.xml for the chosen version
 * channel. Resolve drives the sequence and must load the app manifest first, because the release
 * step reads its public key, its digests and its mirror list. Mirrors are tried in order of
 * measured round-trip time. A mirror is used only when its own app.xml has the same digest as the
 * one already loaded. Progress text goes out through ProgressMessage and is marshalled onto the
 * thread that owns the object.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Threading;
using FISCA.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace FISCA.Deployment
{
    /// <summary>
    /// 表示由指定的應用程式代表網址來解析最新版本的描述。
    /// </summary>
    public class ManifestResolver : DispatcherObject
    {
        #region 內部屬性
        /// <summary>
        /// 表示 HTTP 存取物件。
        /// </summary>
        internal HttpClient HttpClient { get; set; }
        #endregion

        #region 建構函數
        /// <summary>
        /// 初始化 ManifestResolver 類別的新執行個體，並指定其應用程式代表網址與版本選項。
        /// </summary>
        /// <param name="appUrl">指定應用程式代表網址。</param>
        /// <param name="option">指定版本選項。</param>
        public ManifestResolver(string appUrl, VersionOption option)
        {
            // The resolver and UpdateHelper build their clients with the same settings from
            // NewHttpClient. Signature checking starts enabled, and both resolved URLs stay empty
            // until Resolve has run.
            HttpClient = UpdateHelper.NewHttpClient();
            VersionOption = option;
            AppUrl = appUrl;
            VerifySignature = true;
            this.ReleaseManifest = null;
            this.AppManifest = null;
            ResolvedAppUrl = string.Empty;
            ResolvedReleaseUrl = string.Empty;
        }
        #endregion

        #region 方法：解析
        /// <summary>
        /// 根據應用程式代表網址解析出可用的應用程式最新版本更新路徑。
        /// </summary>
        public virtual void Resolve()
        {
            // A null, empty or whitespace-only AppUrl is rejected before any network access.
            if (string.IsNullOrWhiteSpace(AppUrl))
                throw new ArgumentException("AppUrl 必須指定合法的 Url。", "AppUrl");
            
            // Success is cleared first and set only after both manifests load without throwing. A
            // failed call therefore leaves it false even if AppManifest was already replaced.
            // UpdateHelper reads Success to decide whether Resolve must run again.
            this.Success = false;
            this.AppManifest = LoadAppManifest();
            this.ReleaseManifest = LoadReleaseManifest();
            this.Success = true;
        }

        private AppManifest LoadAppManifest()
        {
            AppManifest header = null;
            string curUrl = AppUrl;
            string extInfo = string.Empty;

            // Each pass fetches and parses one app.xml. When that manifest names a redirect, the
            // next pass fetches the redirect target, so the result is the first manifest that
            // needs no redirect.
            do
            {   //處理 Redirect 事件。
                OnProgressMessage(string.Format("載入 {0} {1}", curUrl, extInfo));
                byte[] data = HttpClient.Get(curUrl);
                // This is set on every pass, so after the loop it holds the address of the final,
                // non-redirected manifest. SelectFastestServer treats that address as the copy
                // already downloaded.
                this.ResolvedAppUrl = curUrl;
                header = LoadManifestFromBinary(data);

                if (header.IsRedirectRequired)
                {
                    curUrl = header.Redirect.OriginalString;
                    extInfo = "(重新導向)";
                }
            } while (header.IsRedirectRequired);

            return header;
        }

        private ReleaseManifest LoadReleaseManifest()
        {
            ReleaseManifest result = new ReleaseManifest();

            OnProgressMessage("測試連線速度…");

            Regex reEndFileName = new Regex(@"\w+\.xml$", RegexOptions.Singleline);

            string baseUrl = reEndFileName.Replace(TrimParametsers(SelectFastestServer()), string.Empty);
            this.ResolvedReleaseUrl = baseUrl + GetReleaseFolder() + @"/release.xml";
            // DownloadAction later removes the trailing /release.xml from this value, leaving the
            // folder that file URNs are appended to.
            this.DownloadUrlBase = this.ResolvedReleaseUrl;//path URL root.

            OnProgressMessage(string.Format("最佳下載位置：{0}", ResolvedReleaseUrl));

            // The downloaded release.xml is decoded as UTF-8 and parsed into the empty manifest
            // created above.
            using (StreamReader data = new StreamReader(new MemoryStream(HttpClient.Get(ResolvedReleaseUrl)), Encoding.UTF8))
            {
                result.Parse(data.ReadToEnd());
            }

            //驗證數位簽章
            if (this.AppManifest.IsContainsIdentity && VerifySignature && !result.Verify(this.AppManifest.PublicKey))
            {
                // This is reached only when the app manifest carries an identity, VerifySignature
                // is on, and release.xml fails verification against the app manifest's public key.
                throw new ManifestInvalidException("release.xml 數位簽章驗證失敗。");
            }

            //比對 release.xml 摘要
            if (result.GetDigestValue() != this.AppManifest.GetReleaseDigestValue(VersionOption))
            {
                // The digest comparison runs whatever VerifySignature says. A release.xml whose
                // digest differs from the value app.xml lists for the chosen version option is
                // rejected here.
                throw new ManifestInvalidException(string.Format("release.xml 的摘要與 app.xml 所提供的不同。\n應該是：「{0}」\n實際：「{1}」", this.AppManifest.GetReleaseDigestValue(VersionOption), result.GetDigestValue()));
            }

            return result;
        }

        /// <summary>
        /// 刪除非必要字串。
        /// </summary>
        /// <param name="url">檔案網址。</param>
        /// <returns>刪除之後的檔案網址。</returns>
        public static string TrimParametsers(string url)
        {
            if (ContainsParameters(url))
            {
                return url.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries)[0];
            }
            return url;
        }

        /// <summary>
        /// 檢查檔案網址是否包含非必要字串。
        /// </summary>
        /// <param name="url">檔案網址。</param>
        public static bool ContainsParameters(string url)
        {
            return url.IndexOf("#", System.StringComparison.OrdinalIgnoreCase) > 0;
        }

        private string GetReleaseFolder()
        {
            // Any option other than Alpha or Beta maps to the stable folder.
            if (this.VersionOption == VersionOption.Alpha) return "alpha";
            if (this.VersionOption == VersionOption.Beta) return "beta";
            return "stable";
        }

        private string SelectFastestServer()
        {
            // The default is the address app.xml was actually loaded from, which is kept when no
            // faster mirror qualifies.
            string fastestServerName = this.ResolvedAppUrl;
            //檢查已下載的 app.xml 是否最新
            foreach (var mirror in GetServerSpeedOrder())
            {
                // The list is sorted fastest first and includes the loaded address. Reaching that
                // address means every faster mirror has been tried, so the loop stops and keeps
                // it.
                if (mirror.UrlString == this.ResolvedAppUrl)
                    break;
                // A download or parse failure on one mirror is swallowed, and the next mirror in
                // speed order is tried.
                try
                {
                    OnProgressMessage(string.Format("嘗試下載：{0}", mirror.UrlString));
                    byte[] appXml = HttpClient.Get(mirror.UrlString);

                    AppManifest testManifest = new AppManifest();
                    using (StreamReader reader = new StreamReader(new MemoryStream(appXml), Encoding.UTF8))
                    {
                        testManifest.Parse(reader.ReadToEnd());
                    }

                    // A mirror counts as current only when its app.xml digest matches the loaded
                    // manifest; a copy with a different digest is passed over.
                    if (testManifest.GetDigestValue() == this.AppManifest.GetDigestValue())
                    {
                        fastestServerName = mirror.UrlString;
                        break;
                    }

                }
                catch
                {
                    //下載失敗
                }
            }

            return fastestServerName;
        }

        private List<MediaMirror> GetServerSpeedOrder()
        {
            var mirrors = new List<MediaMirror>();

            // The loaded address is measured alongside the manifest's mirrors, so it competes in
            // the same ordering.
            MediaMirror downloaded = new MediaMirror(this.ResolvedAppUrl, true);
            downloaded.DetectRoundtripTime();

            mirrors.Add(downloaded);

            // Waits for the mirror list's detection to finish before its entries are copied and
            // compared.
            this.AppManifest.MediaMirrors.WaitDetectComplete();
            mirrors.AddRange(this.AppManifest.MediaMirrors);

            // Sorts in ascending order of RoundtripTime, so the lowest measured time comes first.
            mirrors.Sort((x, y) =>
            {
                return x.RoundtripTime.CompareTo(y.RoundtripTime);
            });

            return mirrors;
        }

        private AppManifest LoadManifestFromBinary(byte[] data)
        {
            AppManifest result;
            using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8))
            {
                result = new AppManifest();
                result.Parse(reader.ReadToEnd());

                //驗證數位簽章
                if (result.IsContainsIdentity && VerifySignature && !result.Verify())
                {
                    // Thrown only when the manifest carries an identity, VerifySignature is on and
                    // Verify fails. A manifest without an identity skips this check. Unlike the
                    // release check, no public key is passed here.
                    throw new ManifestInvalidException("app.xml 數位簽章驗證失敗。");
                }
            }
            return result;
        }
        #endregion

        #region 屬性

        /// <summary>
        /// 表示解析是否成功。
        /// </summary>
        public bool Success { get; protected set; }

        /// <summary>
        /// 取得輸入的應用程式代表網址。
        /// </summary>
        public string AppUrl { get; protected set; }

        /// <summary>
        /// 取得最後解析後所使用的應用程式代表網址。
        /// </summary>
        public string ResolvedAppUrl { get; protected set; }

        /// <summary>
        /// 取得最後解析後所使用的最新版本描述網址。
        /// </summary>
        public string ResolvedReleaseUrl { get; protected set; }

        /// <summary>
        /// 取得實際更新檔的完整位置。
        /// </summary>
        internal string DownloadUrlBase { get; set; }

        /// <summary>
        /// 表示是否進行發行者數位簽章認證。(建議啟用)
        /// </summary>
        public bool VerifySignature { get; set; }

        /// <summary>
        /// 表示解析後使用的版本資料為何。
        /// </summary>
        public VersionOption VersionOption { get; protected set; }

        /// <summary>
        /// 取得解析後包含的應用程式描述。
        /// </summary>
        public AppManifest AppManifest { get; protected set; }

        /// <summary>
        /// 取得解析後包含的最新版本描述。
        /// </summary>
        public ReleaseManifest ReleaseManifest { get; protected set; }
        #endregion

        #region 事件
        /// <summary>
        /// 解析過程有訊息。
        /// </summary>
        public event EventHandler<ProgressMessageEventArgs> ProgressMessage;

        /// <summary>
        /// 引發 ProgressMessage 事件。
        /// </summary>
        /// <param name="msg"></param>
        protected void OnProgressMessage(string msg)
        {
            if (ProgressMessage == null)
                return;
            // CheckAccess is true on the thread that owns this object. Other threads re-enter
            // through a synchronous Dispatcher.Invoke, and that call then takes the direct branch.
            if (CheckAccess())
            {
                ProgressMessage(this, new ProgressMessageEventArgs(msg));
            }
            else
            {
                Dispatcher.Invoke(new Action<string>(x => OnProgressMessage(x)), msg);
            }
        }
        #endregion
    }
}
