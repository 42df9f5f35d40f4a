/*
 * Runs the DAL's AccountDAO, DomainDAO and ConnectionHelper against an in-process DSAServer.Server
 * that reads a temp copy of DSAServer.xml. Through xunit's IClassFixture, one DalServer serves
 * every test in the class. Data written by one test therefore stays for the others, and each test
 * uses its own account names. The test constructor points ConnectionHelper's static fields at this
 * server. Helpers parse the answer envelope's body as XML to find users and their fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using FISCA.DSAClient;
using GreeningManagementTools.DAL;
using Xunit;

namespace DAL.Tests
{
    /// <summary>The server stand-in on a free loopback port, with a temp copy of its sample data.</summary>
    public sealed class DalServer : IDisposable
    {
        public DalServer()
        {
            // A fresh folder for each fixture keeps runs apart; Dispose deletes it along with
            // everything the server wrote.
            Folder = Path.Combine(Path.GetTempPath(), "dal-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DataFile = Path.Combine(Folder, "DSAServer.xml");
            // The sample data is copied so that writes such as the domain caption change only the
            // copy.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DSAServer.xml"), DataFile);
            // Port 0 lets the OS choose a free port; the probe stops before the server binds it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new DSAServer.Server(port, DataFile, Folder);
            Server.Start();
        }

        public string Folder { get; }
        public string DataFile { get; }
        public DSAServer.Server Server { get; }
        public string Url { get { return Server.BaseUrl + "/service/shared"; } }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(Folder, true);
        }
    }

    public class DalTests : IClassFixture<DalServer>
    {
        private readonly DalServer _server;

        public DalTests(DalServer server)
        {
            _server = server;
            ConnectionHelper.ap_url = server.Url;
            ConnectionHelper.uid = "admin@school.example";
            ConnectionHelper.pwd = "admin1234";
            // Cleared so that no connection from an earlier test is reused; the first test expects
            // a DAO call to sign in and set DomainName.
            ConnectionHelper.cn = null;
        }

        private static XElement Body(Envelope rsp) { return XElement.Parse(rsp.Body.XmlString); }

        private static XElement User(string name)
        {
            // Returns null when no User has that UserName, which the removal tests check for.
            return Body(AccountDAO.GetUserList()).Elements("User").FirstOrDefault(u => (string)u.Element("UserName") == name);
        }

        /// <summary>
        /// Reads one child of the user's Field element as a string; if the user is missing, User
        /// returns null and this line throws.
        /// </summary>
        private static string Field(string user, string field) { return (string)User(user).Element("Field").Element(field); }

        private static void Add(string name)
        {
            // The name is placed into the XML as it is. Every added user gets DisplayName 甲, which
            // the add test reads back.
            AccountDAO.AddUsers("<Request><User><UserName>" + name + "</UserName><CreateTime>13000101</CreateTime><Field><DisplayName>甲</DisplayName>"
                + "<Password>p1234</Password><Account_Type>school</Account_Type></Field></User></Request>");
        }

        [Fact]
        public void GetUserList_lists_the_accounts_and_sign_in_sets_the_domain_name()
        {
            Assert.NotNull(User("demo"));
            Assert.Equal("school.example", ConnectionHelper.DomainName);
        }

        [Fact]
        public void AddUsers_then_the_list_shows_the_user()
        {
            Add("t_add");
            Assert.Equal("甲", Field("t_add", "DisplayName"));
        }

        [Fact]
        public void UpdateAccountInfo_and_UpdateUsers_change_the_fields()
        {
            Add("t_upd");
            AccountDAO.UpdateAccountInfo("t_upd", "DisplayName", "乙");
            // UpdateUsers takes a raw Request that holds the new Field values and a Condition
            // picking the user by UserName.
            AccountDAO.UpdateUsers("<Request><User><Field><Password>new1234</Password></Field><Condition><UserName>t_upd</UserName></Condition></User></Request>");
            Assert.Equal("乙", Field("t_upd", "DisplayName"));
            Assert.Equal("new1234", Field("t_upd", "Password"));
            // The value contains & and <; reading it back unchanged shows it survives being sent
            // in the request XML.
            AccountDAO.UpdateAccountInfo("t_upd", "Password", "a&b<c");
            Assert.Equal("a&b<c", Field("t_upd", "Password"));
        }

        [Fact]
        public void AssignAdmin_then_RemoveAdmin()
        {
            Add("t_adm");
            AccountDAO.AssignAdmin("t_adm");
            // DomainAdmin is an attribute on User: "true" while set, and gone entirely, not
            // "false", after RemoveAdmin.
            Assert.Equal("true", (string)User("t_adm").Attribute("DomainAdmin"));
            AccountDAO.RemoveAdmin("t_adm");
            Assert.Null(User("t_adm").Attribute("DomainAdmin"));
        }

        [Fact]
        public void RemoveUsers_removes_each_one()
        {
            Add("t_r1");
            Add("t_r2");
            AccountDAO.RemoveUsers(new List<string> { "t_r1", "t_r2" });
            Assert.Null(User("t_r1"));
            Assert.Null(User("t_r2"));
        }

        [Fact]
        public void GetMyDomainInfo_answers_the_domain()
        {
            XElement info = Body(DomainDAO.GetMyDomainInfo());
            Assert.Equal("school.example", (string)info.Element("DomainName"));
            // DomainUsersCount must equal the number of User elements that GetUserList returns.
            Assert.Equal(Body(AccountDAO.GetUserList()).Elements("User").Count(), (int)info.Element("DomainUsersCount"));
        }

        [Fact]
        public void UpdateDomainInfo_is_answered_back_and_kept_in_the_data_file()
        {
            DomainDAO.UpdateDomainInfo("school.example", "新校名", "", "school", new List<string>(),
                new List<string> { "http://a.example/ap", "http://b.example/ap" }, "");
            XElement info = Body(DomainDAO.GetMyDomainInfo());
            Assert.Equal("新校名", (string)info.Element("Caption"));
            Assert.Equal(new[] { "http://a.example/ap", "http://b.example/ap" }, info.Element("APUrl").Elements("url").Select(u => u.Value));
            // Reading the data file shows the caption was saved to disk, not only held in memory.
            Assert.Equal("新校名", (string)XElement.Load(_server.DataFile).Element("Domain").Element("Caption"));
        }

        [Fact]
        public void ReConnect_signs_in_again_with_the_session_token()
        {
            SecurityToken token = ConnectionHelper.GetDomainAdminConnection().SecurityToken;
            Assert.NotNull(token);
            ConnectionHelper.ReConnect();
            // Assert.Same shows that ReConnect puts the same SecurityToken object on the new
            // connection; the user list then still loads.
            Assert.Same(token, ConnectionHelper.cn.SecurityToken);
            Assert.NotNull(User("demo"));
        }

        [Fact]
        public void AddUsers_refuses_an_existing_account()
        {
            DSAServerException ex = Assert.Throws<DSAServerException>(() => Add("demo"));
            // The server refuses the duplicate, and its message names the existing account.
            Assert.Contains("demo", ex.Message);
        }

        [Fact]
        public void RemoveUser_refuses_a_domain_admin()
        {
            // The signed-in account is a domain admin; removing it is refused and it stays listed.
            Assert.Throws<DSAServerException>(() => AccountDAO.RemoveUser("admin@school.example"));
            Assert.NotNull(User("admin@school.example"));
        }
    }
}
