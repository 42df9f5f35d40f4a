using System.Security;
using System.Text;
using System.Collections.Generic;
using FISCA.DSAClient;
using GreeningManagementTools;

namespace GreeningManagementTools.DAL
{
    /// <summary>
    /// Every call goes through ConnectionHelper.SendRequest, so each one reuses the single shared
    /// domain_admin connection and its session.
    /// </summary>
    class AccountDAO
    {
        /// <summary>
        /// 更新帳號相關資料
        /// </summary>
        /// <param name="userName">帳號</param>
        /// <param name="fieldName">可選值 DisplayName="姓名"；Password="密碼"；Account_Type="帳號類型"</param>
        /// <param name="fieldValue">該類別修改值</param>
        public static void UpdateAccountInfo(string userName, string fieldName, string fieldValue)
        {
            // fieldName becomes the element name; fieldValue and userName are escaped, so a value
            // holding '<' or '&' stays text.
            StringBuilder req = new StringBuilder("<Request> ")
                .Append("<User> ")
                .Append("<Field>")
                .Append(string.Format("<{0}>{1}</{0}>", fieldName, SecurityElement.Escape(fieldValue)))
                .Append("</Field>")
                .Append("<Condition>")
                .Append(string.Format("<UserName>{0}</UserName>", SecurityElement.Escape(userName)))
                .Append("</Condition>")
                .Append("</User>")
                .Append("</Request>");

            string service = "UpdateUserInfo";
            XmlHelper xml = new XmlHelper(req.ToString());
            // The response is not read; success is judged only by SendRequest returning without
            // throwing, and a null connection from a failed login ends in an exception here.
            Envelope rsp = ConnectionHelper.SendRequest(service, new Envelope(xml));
        }

        /// <summary>
        /// 取得 轉出 Domain 中所有User。 Response內容如下：
        /// <Response>
        /// <User>
        ///    <UserName>帳號</UserName>
        ///    <Field>
        ///      <DisplayName>姓名</DisplayName>
        ///      <Password>密碼</Password>
        ///      <Account_Type> school </Account_Type>
        ///    </Field>
        ///  </User>
        /// </Response>
        /// </summary>
        /// <returns></returns>
        public static Envelope GetUserList()
        {
            string service = "ListUser";
            Envelope req = new Envelope();

            // An empty Envelope is enough because ListUser takes no conditions and returns every
            // user in the domain.
            return ConnectionHelper.SendRequest(service, req);
        }

        /// <summary>
        /// 指定"某"帳號成為 轉出 Domain 的 Domain Administrator
        /// </summary>
        /// <param name="userName">帳號名稱</param>
        public static void AssignAdmin(string userName)
        {
            // The request carries only the user name; AssignAdmin and RemoveAdmin share this shape
            // and differ only in the service name.
            string req = string.Format("<Request><UserName>{0}</UserName></Request>", SecurityElement.Escape(userName));

            string service = "AssignAdmin";
            XmlHelper xml = new XmlHelper(req);

            Envelope rsp = ConnectionHelper.SendRequest(service, new Envelope(xml));
        }

        /// <summary>
        /// 取消 "某"帳號 轉出 Domain 的 Domain Administrator 資格
        /// </summary>
        /// <param name="userName">帳號名稱</param>
        public static void RemoveAdmin(string userName)
        {
            string req = string.Format("<Request><UserName>{0}</UserName></Request>", SecurityElement.Escape(userName));

            string service = "RemoveAdmin";
            XmlHelper xml = new XmlHelper(req);

            Envelope rsp = ConnectionHelper.SendRequest(service, new Envelope(xml));
        }

        /// <summary>
        /// 新增User
        /// <Request>
        ///  <User>
        ///    <UserName>帳號</UserName>
        ///    <CreateTime>13000101</CreateTime>
        ///    <Field>
        ///      <DisplayName>姓名</DisplayName>
        ///      <Password>密碼</Password>
        ///      <Account_Type>school</Account_Type>
        ///    </Field>
        ///    </User>
        ///  </Request>
        /// </summary>
        public static void AddUsers(string xml)
        {
            // xml must already be a complete <Request> with one or more <User> elements, as in the
            // summary; it is passed through unchanged.
            string service = "AddUser";
            XmlHelper helper = new XmlHelper(xml);

            Envelope rsp = ConnectionHelper.SendRequest(service, new Envelope(helper));
        }

        /// <summary>
        /// 更新User資訊
        /// </summary>
        public static void UpdateUsers(string xml)
        {
            // Same service as UpdateAccountInfo, but the caller supplies the whole request and so
            // may update several fields or users at once.
            string service = "UpdateUserInfo";
            XmlHelper helper = new XmlHelper(xml);

            Envelope rsp = ConnectionHelper.SendRequest(service, new Envelope(helper));
        }

        /// <summary>
        /// 刪除指定的一個帳號(不允許刪除domain_admin)
        /// </summary>
        /// <param name="userName">帳號</param>
        public static void RemoveUser(string userName)
        {
            // The user name sits under <Condition>, so the server picks the account by matching
            // that element.
            StringBuilder req = new StringBuilder("<Request>")
                .Append("<Condition>")
                .Append(string.Format("<UserName>{0}</UserName>", SecurityElement.Escape(userName)))
                .Append("</Condition>")
                .Append("</Request>");

            string service = "RemoveUser";
            XmlHelper xml = new XmlHelper(req.ToString());
            Envelope rsp = ConnectionHelper.SendRequest(service, new Envelope(xml));
        }

        /// <summary>
        /// 刪除指定的多個帳號
        /// </summary>
        /// <param name="userNames">帳號列表</param>
        public static void RemoveUsers(List<string> userNames)
        {
            // One request per name, in list order; an exception on one name stops the loop and
            // leaves the later names untouched, while earlier removals stay done.
            foreach (string userName in userNames)
            {
                RemoveUser(userName);
            }
        }
    }
}
