using System;
using System.Text;

namespace FISCA
{
    /// <summary>
    /// 自動更新當下狀態。
    /// </summary>
    public class UpdateProgress
    {
        /// <summary>
        /// Everything starts at zero or empty. Message collects live messages for this request,
        /// apart from UpdateLog.Messages.
        /// </summary>
        internal UpdateProgress()
        {
            this.Percentage = 0;
            this.ProgressSize = 0;
            this.TotalSize = 0;
            this.Message = new StringBuilder();
            this.Error = null;
            this.HasNewVersion = false;
        }

        /// <summary>
        /// 取得自動更新下載全部檔案的百分比。
        /// </summary>
        public int Percentage { get; internal set; }

        /// <summary>
        /// 取得目前自動更新下載的檔案大小。
        /// </summary>
        public int ProgressSize { get; internal set; }

        /// <summary>
        /// 取得目前自動更新下載全部檔案的總大小。
        /// </summary>
        public int TotalSize { get; internal set; }

        /// <summary>
        /// 取得自動更新過程的訊息紀錄。
        /// </summary>
        public StringBuilder Message { get; internal set; }

        /// <summary>
        /// 確認遠端是否有新版本。
        /// </summary>
        public bool HasNewVersion { get; internal set; }

        /// <summary>
        /// 確認或自動更新過程是否拋出例外狀況。若為 null 為正常。
        /// </summary>
        public Exception Error { get; internal set; }
    }
}
