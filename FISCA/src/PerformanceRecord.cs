/*
 * Turns one DSA HTTP trip into a record for performance logging. The constructor copies the trip's
 * timing, byte counts and error, plus the current user, machine and OS. It then scans the request
 * XML for the target service and contract and, when a response exists, scans the response XML for
 * the log ID and server process time. Scan failures are written to RTOut and leave those fields at
 * their defaults. ToXmlData renders the record and its client stack frames as a Record element,
 * and ToString prints that element.
 */
using System;
using System.Xml.Linq;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace FISCA
{
    internal class PerformanceRecord
    {
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Internal Used")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "不知道會有哪些類別的 Exception 及其必要性")]
        public PerformanceRecord(string app, FISCA.DSAClient.HttpUtil.HttpTrip trip, List<FrameInfo> clientStack)
        {
            User = FISCA.Authentication.DSAServices.UserAccount;
            Application = app;
            TargetUrl = trip.TargetUrl;
            TotalSpendTime = trip.TotalSpendTime;
            TotalBytesToSend = trip.TotalBytesToSend;
            TotalBytesToReceive = trip.TotalBytesToReceive;
            Error = trip.Error;
            ClientStack = clientStack;
            MachineName = Environment.MachineName;
            OSVersion = Environment.OSVersion.VersionString;
            // This is the local time the record is built, not the time the trip started.
            Timestamp = DateTime.Now;

            // The guard still yields a record when the request is malformed or missing; Contract
            // and Service then stay null.
            try
            {
                ReadContractAndService(trip);
            }
            catch (Exception ex)
            {
                RTOut.WriteError(ex);
            }

            // Set before the response check, so a record without a response carries an empty UUID.
            // In that case ServerSpendTime stays 0, unlike the -1 that ReadLogUUID sets when
            // ProcessTime is missing.
            LogUUID = string.Empty;

            if (trip.Response == null)
                return;

            try
            {
                ReadLogUUID(trip);
            }
            catch (Exception ex)
            {
                RTOut.WriteError(ex);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Used by Readers")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Internal Used")]
        private void ReadLogUUID(FISCA.DSAClient.HttpUtil.HttpTrip trip)
        {
            using (MemoryStream ms = new MemoryStream(trip.Response))
            {
                using (XmlReader reader = XmlReader.Create(ms))
                {
                    // The scan result is ignored. ProcessTime is searched only from the LogID
                    // position onward, so it must come after LogID in the response.
                    ReadToFollowing(reader, "Envelope/Header/LogID");
                    LogUUID = reader.ReadString();

                    // -1 marks a response without a parseable ProcessTime, such as a missing
                    // element or text like "12ms".
                    ServerSpendTime = -1;
                    int value;
                    if (ReadToFollowing(reader, "ProcessTime") && int.TryParse(reader.ReadString(), out value))
                        ServerSpendTime = value;
                }
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Used by Readers")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Internal Used")]
        private void ReadContractAndService(FISCA.DSAClient.HttpUtil.HttpTrip trip)
        {
            // A null trip.Request makes MemoryStream throw ArgumentNullException, which the
            // constructor catches and logs.
            using (MemoryStream ms = new MemoryStream(trip.Request))
            {
                using (XmlReader reader = XmlReader.Create(ms))
                {
                    ReadToFollowing(reader, "Envelope/Header/TargetService");
                    string service = reader.ReadString();

                    // The search continues from TargetService, so TargetContract must appear after
                    // it in the request; a contract placed earlier is not found.
                    ReadToFollowing(reader, "TargetContract");
                    string contract = reader.ReadString();

                    // Assigned only after both reads succeed, so a parse exception leaves both
                    // properties null.
                    Contract = contract;
                    Service = service;
                }
            }
        }

        public string User { get; private set; }
        public string Application { get; private set; }
        public string Contract { get; private set; }
        public string Service { get; private set; }
        public string TargetUrl { get; private set; }

        /// <summary>
        /// 毫秒
        /// </summary>
        public int TotalSpendTime { get; private set; }
        /// <summary>
        /// 毫秒
        /// </summary>
        public int ServerSpendTime { get; private set; }
        public long TotalBytesToSend { get; private set; }
        public long TotalBytesToReceive { get; private set; }
        public string MachineName { get; private set; }
        public string OSVersion { get; private set; }
        public Exception Error { get; private set; }
        public string LogUUID { get; private set; }
        public DateTime Timestamp { get; private set; }
        public List<FrameInfo> ClientStack { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Internal Used")]
        internal static bool ReadToFollowing(XmlReader reader, string path)
        {
            string[] paths = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string p in paths)
            {
                if (!reader.ReadToFollowing(p))
                    return false;
            }
            return true;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "Internal Used")]
        public XElement ToXmlData()
        {
            XElement record = new XElement("Record");
            // SetAttributeValue removes the attribute when the value is null, so a null User,
            // Contract or Service leaves that attribute out, while an empty LogUUID still writes
            // UUID="".
            record.SetAttributeValue("User", User);
            record.SetAttributeValue("App", Application);
            record.SetAttributeValue("TargetUrl", TargetUrl);
            record.SetAttributeValue("Contract", Contract);
            record.SetAttributeValue("Service", Service);
            record.SetAttributeValue("Spend", TotalSpendTime);
            record.SetAttributeValue("ServerSpend", ServerSpendTime);
            record.SetAttributeValue("BTS", TotalBytesToSend);
            record.SetAttributeValue("BTR", TotalBytesToReceive);
            record.SetAttributeValue("UUID", LogUUID);
            record.SetAttributeValue("Machine", MachineName);
            record.SetAttributeValue("OS", OSVersion);
            record.SetAttributeValue("T", Timestamp.ToString("yyyy/MM/dd HH:mm:ss"));

            XElement stack = new XElement("Stack");
            // ClientStack must not be null; an empty list gives an empty Stack element.
            foreach (var frame in ClientStack)
                stack.Add(frame.ToXmlData());
            record.Add(stack);

            if (Error != null)
                record.Add(new XElement("Error", XElement.Parse(ErrorReport.Generate(Error))));

            return record;
        }

        public override string ToString()
        {
            return ToXmlData().ToString();
        }

        /// <summary>
        /// One client stack frame, written as a Frame element with attributes M, C, A and V holding
        /// method, class, assembly and version; null parts are left out.
        /// </summary>
        internal class FrameInfo
        {
            private string Method;
            private string ClassName;
            private string AssemblyName;
            private string Version;

            public FrameInfo(string method, string className, string assemblyName, string version)
            {
                this.Method = method;
                this.ClassName = className;
                this.AssemblyName = assemblyName;
                this.Version = version;
            }

            public XElement ToXmlData()
            {
                XElement frame = new XElement("Frame");
                frame.SetAttributeValue("M", Method);
                frame.SetAttributeValue("C", ClassName);
                frame.SetAttributeValue("A", AssemblyName);
                frame.SetAttributeValue("V", Version);
                return frame;
            }
        }
    }
}
