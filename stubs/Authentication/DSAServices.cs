// Stand-in for the FISCA.Authentication library: DSAServices, the signed-in session of the client.
// Login signs in to the access point's "SmartSchool" contract with a session, asks DS.Base.GetMyInfo
// whether the user is a system administrator and sets FISCA.Permission.UserAcl.Current accordingly.
using System.Xml.Linq;
using FISCA.DSAClient;
using FISCA.Permission;

namespace FISCA.Authentication
{
    public static class DSAServices
    {
        /// <summary>Signs in; on failure throws the server's exception and keeps the earlier state.</summary>
        public static void Login(string accessPoint, string userName, string password)
        {
            Connection connection = new Connection { EnableSession = true };
            connection.Connect(accessPoint, "SmartSchool", userName, password);

            Envelope info = connection.SendRequest("DS.Base.GetMyInfo", new Envelope());
            bool isSysAdmin;
            bool.TryParse((string)XElement.Parse(info.Body.XmlString).Element("IsSysAdmin"), out isSysAdmin);

            DefaultDataSource = connection;
            AdminConnection = new AdminConnection(connection.AsContract("admin"));
            AccessPoint = accessPoint;
            UserAccount = userName;
            IsSysAdmin = isSysAdmin;
            UserAcl.Current = new UserAcl(isSysAdmin);
            IsLogined = true;
        }

        public static bool IsLogined { get; private set; }

        /// <summary>The account signed in with.</summary>
        public static string UserAccount { get; private set; }

        /// <summary>The access point as given to Login (a name or a URL).</summary>
        public static string AccessPoint { get; private set; }

        public static bool IsSysAdmin { get; private set; }

        /// <summary>The session on the "SmartSchool" contract.</summary>
        public static Connection DefaultDataSource { get; private set; }

        /// <summary>The same session on the "admin" contract.</summary>
        public static AdminConnection AdminConnection { get; private set; }

        /// <summary>
        /// Would show a loading message on MotherForm while DSA requests run. The DSAClient stand-in
        /// reports a trip only when it has ended (HttpManager.TripCompleted), so there is no moment
        /// to show it at: this stand-in does nothing.
        /// </summary>
        public static void AutoDisplayLoadingMessageOnMotherForm()
        {
        }
    }
}
