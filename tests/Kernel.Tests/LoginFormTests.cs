using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FISCA.Authentication;
using FISCA.DSAClient;
using FISCA.DSAClient.HttpUtil;
using FISCA.Internal;
using Xunit;

namespace Kernel.Tests
{
    /// <summary>J4: signing in through the built-in LoginForm, against the server stand-in in-process.</summary>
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
            Server.Stop();
            File.Delete(DataFile);
        }

        private Control Find(string name)
        {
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

            Assert.True(Form.IsDisposed || !Form.Visible);
            Assert.Equal(DialogResult.OK, Form.DialogResult);
            Assert.True(DSAServices.IsLogined);
            Assert.Equal("demo", DSAServices.UserAccount);

            using (LoginForm next = new LoginForm())
            {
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
            Assert.NotEqual(DialogResult.OK, Form.DialogResult);
            Form.Close();
        }

        [Fact]
        public void EmptyFieldIsCaughtBeforeAskingTheServer()
        {
            int trips = 0;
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
            Assert.Equal(0, trips);
            Form.Close();
        }
    }
}
