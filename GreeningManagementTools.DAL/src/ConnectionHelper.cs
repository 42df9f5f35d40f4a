/*
 * Keeps one shared domain-admin connection for the whole DAL, created on first use, and sends
 * every service call through it. SendRequest asks GetDomainAdminConnection for the connection. On
 * first use that method connects with ap_url, uid and pwd, and on success takes DomainName from
 * uid. If connecting fails, the error is shown in a message box and cn stays null, so a later call
 * tries again.
 */
using System;
using System.Windows.Forms;
using FISCA.DSAClient;

namespace GreeningManagementTools.DAL
{
    // 連線資訊與 hepler 正常使用者，請注意相關連線資訊
    class ConnectionHelper
    {
        public static string ap_url = "http://service.example/service/shared";
        public static string uid = "admin@school.example";
        // No password is built in: the program that uses the DAL sets pwd (and uid) before it signs in.
        public static string pwd = "";

        public static string DomainName = "";

        public static Envelope SendRequest(string serviceName, Envelope req)
        {
            Connection cn = GetDomainAdminConnection();
            return cn.SendRequest(serviceName, req);
        }
        public static Connection cn;

        public static Connection GetDomainAdminConnection()
        {
            if (cn == null)
                try
                {
                    cn = new Connection();
                    cn.EnableSession = true;
                    cn.Connect(ap_url, "domain_admin", uid, pwd);

                    // Takes the text after the first '@', so "x@y" gives "y"; a uid with no '@'
                    // leaves DomainName unchanged.
                    if (uid.IndexOf("@") > -1)
                        DomainName = uid.Substring(uid.IndexOf("@") + 1);

                }
                catch (Exception e)
                {
                    MessageBox.Show("登入主機發生錯誤！ \r\n" + e.Message, "錯誤",
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // Setting cn back to null means the next call connects again instead of
                    // reusing a failed object.
                    cn = null;
                }
            return cn;
        }

        public static void ReConnect()
        {
            Connection cn = GetDomainAdminConnection();
            // Connects again with the session's security token, not with uid and pwd.
            if (cn != null)
                cn.Connect(ap_url, "domain_admin", cn.SecurityToken);
        }
    }
}
