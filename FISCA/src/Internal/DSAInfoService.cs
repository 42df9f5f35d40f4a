/*
 * Looks up one access point name on a name service in the background and hands back its
 * Application element. Query records the name and starts the worker; if a lookup is already
 * running, it only flags that a newer one is waiting. The completion handler then either restarts
 * with the newest name, or parses the reply into Result and raises QueryComplete. All instances
 * share one static connection, which the worker thread creates on first use.
 */
using System;
using System.Xml.Linq;
using System.ComponentModel;
using FISCA.DSAClient;
using System.Xml;

namespace FISCA.Internal
{
    internal class DSAInfoService
    {
        BackgroundWorker Background = new BackgroundWorker();
        /// <summary>
        /// Set when Query is called during a running lookup, and cleared at the end of every
        /// completion.
        /// </summary>
        private bool Padding;
        private string DSName;

        /// <summary>
        /// Static, so one connection serves every instance once it has connected.
        /// </summary>
        static Connection DSNameServer { get; set; }

        /// <summary>
        /// 呼叫端請事先訂閱 QueryComplete 事件。
        /// </summary>
        public DSAInfoService()
        {
            Background.DoWork += new DoWorkEventHandler(Background_DoWork);
            Background.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Background_RunWorkerCompleted);
        }

        void Background_DoWork(object sender, DoWorkEventArgs e)
        {

            string name = e.Argument.ToString();


            // Kept only once connected, so a failed first connect is tried again by the next query.
            if (DSNameServer == null)
            {
                Connection server = new Connection();
                server.EnableSession = false;
                server.Connect("http://dsns.nameservice.example/dsns/dsns", "", "", "");
                DSNameServer = server;
            }


            // The name is XML-escaped, so characters such as < or & stay text inside the Name
            // element instead of breaking the request.
            XmlHelper request = new XmlHelper(string.Format("<Name>{0}</Name>", System.Security.SecurityElement.Escape(name)));

            Envelope rsp = DSNameServer.SendRequest("DS.NameService.GetAccessPointInfo", new Envelope(request));

            e.Result = rsp.Body;
        }

        void Background_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A query that arrived while busy is started here with the newest name. The result
            // that just finished belongs to an older name and is dropped.
            if (Padding)
                Background.RunWorkerAsync(DSName);
            else if (e.Error == null)
            {
                // A reply without an Application element gives a null Result but still raises
                // QueryComplete. A failed request raises nothing and leaves the null that Query
                // set.
                XmlHelper rsp = new XmlHelper(e.Result as IXmlable);
                XmlElement app = rsp.GetElement("Application");
                if (app != null)
                    Result = XElement.Parse(app.OuterXml);
                else
                    Result = null;

                if (QueryComplete != null)
                    QueryComplete(this, EventArgs.Empty);
            }

            Padding = false;
        }

        /// <summary>
        /// null表示查询失败
        /// </summary>
        public XElement Result { get; set; }

        public void Query(string dsname)
        {
            Result = null;
            DSName = dsname;
            
            if (Background.IsBusy)
            {
                Padding = true;
            }
            else
            {
                Background.RunWorkerAsync(DSName);
            }
        }

        public event EventHandler QueryComplete;

    }
}
