using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using FISCA.Authentication;
using FISCA.DSAClient;
using FISCA.DSAClient.HttpUtil;
using FISCA.Internal;
using Xunit;

namespace Kernel.Tests
{
    /// <summary>Signing in through the built-in LoginForm, against the server stand-in in-process.</summary>
    public class LoginFormTests : IDisposable
    {
        private readonly DSAServer.Server Server;
        private readonly string DataFile = Path.GetTempFileName();
        private LoginForm Form;
        private string AccessPoint { get { return Server.BaseUrl + "/service/shared"; } }

        public LoginFormTests()
        {
            Server = StandIn.Start(DataFile, Path.GetTempPath());
        }

        public void Dispose()
        {
            Connection.DefaultHttpManager.HttpSetup.WebProxy = null;
            Server.Stop();
            File.Delete(DataFile);
        }

        private Control Find(string name)
        {
            // Searches child controls too; Single throws unless exactly one control in the form
            // has that name.
            return Form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Opens the form and signs in. The form lives within one test method: Mono's Windows Forms
        /// wait on the creating thread for some calls, and the runner may switch threads after the
        /// constructor.
        /// </summary>
        private void SignIn(string accessPoint, string account, string password)
        {
            Form = new LoginForm();
            Form.Show();
            Find("txtAccessPoint").Text = accessPoint;
            Find("txtAccount").Text = account;
            Find("txtPassword").Text = password;
            ((Button)Find("btnLogin")).PerformClick();
        }

        [Fact]
        public void SampleUserSignsInAndIsRemembered()
        {
            SignIn(AccessPoint, "demo", "demo1234");

            // A good sign-in leaves the form closed or hidden, with DialogResult OK.
            Assert.True(Form.IsDisposed || !Form.Visible);
            Assert.Equal(DialogResult.OK, Form.DialogResult);
            Assert.True(DSAServices.IsLogined);
            Assert.Equal("demo", DSAServices.UserAccount);

            using (LoginForm next = new LoginForm())
            {
                // A new form is prefilled with the access point and account of the last successful
                // sign-in.
                Assert.Equal(AccessPoint, next.Controls.Find("txtAccessPoint", true).Single().Text);
                Assert.Equal("demo", next.Controls.Find("txtAccount", true).Single().Text);
            }
        }

        [Fact]
        public void WrongPasswordShowsTheServerMessageAndTheFormStays()
        {
            string refusal = Assert.Throws<DSAServerException>(
                () => new Connection().Connect(AccessPoint, "SmartSchool", "demo", "wrong")).Message;

            SignIn(AccessPoint, "demo", "wrong");

            Assert.False(string.IsNullOrEmpty(refusal));
            Assert.Equal(refusal, Find("lblMessage").Text);
            Assert.True(Form.Visible);
            // On refusal the form stays open without OK; the test closes it itself.
            Assert.NotEqual(DialogResult.OK, Form.DialogResult);
            Form.Close();
        }

        /// <summary>The access point names that QueryComplete reported, read from Result as LoginForm does.</summary>
        private static List<string> Answers(DSAInfoService service)
        {
            var answers = new List<string>();
            service.QueryComplete += delegate
            {
                // A null Result is recorded as null, so an answer that carries no name still shows
                // up in the list.
                answers.Add(service.Result == null ? null : (string)service.Result.Attribute("Name"));
            };
            return answers;
        }

        [Fact]
        public void NameLookupAnswersOnlyTheLatestName()
        {
            Connection.DefaultHttpManager.HttpSetup.WebProxy = new WebProxy(Server.BaseUrl);
            var service = new DSAInfoService();
            List<string> answers = Answers(service);

            // Typed on: the second name comes while the first is still being looked up.
            service.Query("demo");
            service.Query("demo.school");
            // Waits for a first answer, then keeps pumping with a condition that is never true,
            // bounded by the 300 argument, so a late answer for "demo" would still be caught.
            StartTests.Pump(() => answers.Count > 0);
            StartTests.Pump(() => false, 300);

            // Only the latest query is answered; the superseded "demo" lookup adds nothing.
            Assert.Equal(new[] { "demo.school" }, answers);
        }

        [Fact]
        public void NameLookupConnectsAgainAfterTheNameServerWasUnreachable()
        {
            var service = new DSAInfoService();
            List<string> answers = Answers(service);
            int trips = 0;
            // Counts every completed trip, failed ones included, to know when the first connect
            // attempt has ended.
            EventHandler<HttpTripEventArgs> count = (s, e) => trips++;
            Connection.DefaultHttpManager.TripCompleted += count;
            try
            {
                // The first connect cannot reach the name server: nothing listens on port 1.
                Connection.DefaultHttpManager.HttpSetup.WebProxy = new WebProxy("http://127.0.0.1:1");
                service.Query("demo.school");
                StartTests.Pump(() => trips > 0);
                // Pumps on after the failed trip so that any late QueryComplete lands in answers
                // before the second query starts.
                StartTests.Pump(() => false, 300);
            }
            finally
            {
                Connection.DefaultHttpManager.TripCompleted -= count;
            }

            Connection.DefaultHttpManager.HttpSetup.WebProxy = new WebProxy(Server.BaseUrl);
            service.Query("demo.school");
            StartTests.Pump(() => answers.Count > 0);

            // The failed lookup adds nothing. The second one, through a reachable proxy, answers
            // demo.school, so the service did not stay stuck after the failure.
            Assert.Equal(new[] { "demo.school" }, answers);
        }

        [Fact]
        public void EmptyFieldIsCaughtBeforeAskingTheServer()
        {
            int trips = 0;
            // Only trips to the access point are counted; any other traffic is ignored.
            EventHandler<HttpTripEventArgs> count = (s, e) => { if (e.Trip.TargetUrl == AccessPoint) trips++; };
            Connection.DefaultHttpManager.TripCompleted += count;
            try
            {
                SignIn(AccessPoint, "demo", "");
            }
            finally
            {
                Connection.DefaultHttpManager.TripCompleted -= count;
            }

            Assert.Equal("請輸入密碼。", Find("lblMessage").Text);
            Assert.True(Form.Visible);
            // The empty password is reported on lblMessage, the form stays open, and no trip
            // reached the access point.
            Assert.Equal(0, trips);
            Form.Close();
        }
    }
}
