namespace FISCA
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// 通知服務。
    /// </summary>
    public static class NotifyService
    {
        /// <summary>
        /// Null until the first notification is shown on the UI thread. Entries are only ever
        /// added, never removed.
        /// </summary>
        internal static NotifyItemCollection NotifyList { get; private set; }

        /// <summary>
        /// The item whose balloon is showing; set back to null when the balloon closes.
        /// </summary>
        internal static NotifyItem Current { get; set; }

        internal static NotifyIcon NotifyIcon = null;

        /// <summary>
        /// Hides the tray icon so it does not linger after the UI thread exits.
        /// </summary>
        internal static void Cleanup()
        {
            if (NotifyIcon != null)
            {
                NotifyIcon.Visible = false;
            }
        }

        /// <summary>
        /// 發送一則通知。
        /// </summary>
        /// <param name="title">標題。</param>
        /// <param name="description">說明。</param>
        /// <param name="response">回應動作。</param>
        public static void Notify(string title, string description, Action<NotifyItem> response)
        {
            // The default balloon timeout is 30000 ms (30 seconds), with no state attached.
            Notify(title, description, 30000, response, null);
        }

        /// <summary>
        /// 發送一則通知。
        /// </summary>
        /// <param name="title">標題。</param>
        /// <param name="description">說明。</param>
        /// <param name="timeout">逾時時間，單位為毫秒。</param>
        /// <param name="response">回應動作。</param>
        /// <param name="state">夾帶物件。</param>
        public static void Notify(string title, string description, int timeout, Action<NotifyItem> response, object state)
        {
            // The icon and the history list are touched only on the UI thread. Calls from other
            // threads re-enter through RTContext.Invoke with the same arguments.
            if (!RTContext.IsCurrentOnUIThread)
            {
                //
                // 移至主執行緒。
                //
                RTContext.Invoke(new Action<string, string, int, Action<NotifyItem>, object>((x1, x2, x3, x4, x5) => { Notify(x1, x2, x3, x4, x5); }), new object[] { title, description, timeout, response, state });
            }
            else
            {
                // One-time setup on the first notification: the history list, icon, event handlers
                // and exit hook are created together.
                if (NotifyIcon == null)
                {
                    NotifyList = new NotifyItemCollection();

                    // Instantiate the NotifyIcon component and set the icon.
                    NotifyIcon = new NotifyIcon();
                    NotifyIcon.Icon = Properties.Resources.notify;

                    // The Visible property must be set to true to display the icon 
                    // and BalloonTip in the system tray.
                    NotifyIcon.Visible = true;

                    // Assign event handler to the BalloonTipClicked event.
                    NotifyIcon.BalloonTipClicked += new EventHandler(NotifyIcon_BalloonTipClicked);
                    NotifyIcon.BalloonTipClosed += new EventHandler(NotifyIcon_BalloonTipClosed);
                    NotifyIcon.MouseDoubleClick += new MouseEventHandler(NotifyIcon_MouseDoubleClick);

                    Application.ThreadExit += new EventHandler(Application_ThreadExit);
                }

                NotifyItem item = new NotifyItem()
                {
                    Title = title,
                    Description = description,
                    ResponseAction = response,
                    Timestamp = DateTime.Now,
                    State = state
                };

                // Every notification is added to the history, whether or not its balloon is seen.
                NotifyList.Add(item);

                //Attach references
                NotifyIcon.BalloonTipTitle = item.Title;
                NotifyIcon.BalloonTipText = item.Description;
                NotifyIcon.ShowBalloonTip(timeout);
                /*紀錄當下的通知物件。*/
                // Only once shown: under Mono the call closes the balloon before it, whose handler clears Current.
                Current = item;
            }
        }

        private static void Application_ThreadExit(object sender, EventArgs e)
        {
            Cleanup();
        }

        private static void NotifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Each double-click opens a new history window with its own snapshot of the list.
            new NotificationForm().Show();
        }

        private static void NotifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            /*丟棄所有當下的通知動作。*/
            Current = null;
        }

        private static void NotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            /*執行當下通知的回應動作。*/
            if ((Current != null) && (Current.ResponseAction != null))
            {
                Current.ResponseAction(Current);
            }
        }
    }
}
