/*
 * Signs in through ConnectionHelper, then drives GreeningManagementTools.DAL through a fixed
 * sequence. It reads the domain, adds an account, renames it and makes it admin, reconnects,
 * demotes and removes it, then changes the domain caption and reads it back. Body parses each
 * response's body into an XElement, and PrintUsers lists the accounts between steps so each change
 * shows. Main returns 1 for bad arguments or a failed sign-in, 2 when the server refuses a call,
 * and 0 otherwise. Other exceptions are not caught.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using FISCA.DSAClient;
using GreeningManagementTools.DAL;

namespace DALExample
{
    /// <summary>
    /// DALExample.exe ACCESS_POINT_URL [account password]
    /// (account and password default to the domain admin of the stand-in's sample data)
    /// Runs the account and domain calls of GreeningManagementTools.DAL and prints what came back.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Two arguments would leave the password missing, so only 1 or 3 are accepted.
            if (args.Length != 1 && args.Length != 3)
            {
                Console.Error.WriteLine("usage: mono DALExample.exe http://127.0.0.1:PORT/service/shared [account password]");
                return 1;
            }
            ConnectionHelper.ap_url = args[0];
            ConnectionHelper.uid = args.Length == 3 ? args[1] : "admin@school.example";
            ConnectionHelper.pwd = args.Length == 3 ? args[2] : "admin1234";
            // A null connection ends the run with 1 before any DAL call.
            if (ConnectionHelper.GetDomainAdminConnection() == null)
                return 1;
            Console.WriteLine("Signed in to {0} as {1} (domain {2})", ConnectionHelper.ap_url, ConnectionHelper.uid, ConnectionHelper.DomainName);

            try
            {
                // Kept because its fields are passed back unchanged to UpdateDomainInfo at the
                // end.
                XElement domain = Body(DomainDAO.GetMyDomainInfo());
                Console.WriteLine("== GetMyDomainInfo\n" + domain);
                PrintUsers();

                // The same account is added and later removed, so a full run leaves the user list
                // as it found it. A run stopped by a refusal partway leaves the account behind.
                const string user = "student01";
                Console.WriteLine("== AddUsers " + user);
                // One User with UserName, CreateTime and a Field holding DisplayName, Password and
                // Account_Type. The name is a constant, so the concatenated XML needs no escaping.
                AccountDAO.AddUsers("<Request><User><UserName>" + user + "</UserName><CreateTime>13000101</CreateTime><Field>"
                    + "<DisplayName>王小明</DisplayName><Password>pass1234</Password><Account_Type>school</Account_Type></Field></User></Request>");
                PrintUsers();

                Console.WriteLine("== UpdateAccountInfo {0} DisplayName=王大明", user);
                AccountDAO.UpdateAccountInfo(user, "DisplayName", "王大明");
                Console.WriteLine("== AssignAdmin " + user);
                AccountDAO.AssignAdmin(user);
                PrintUsers();

                Console.WriteLine("== ReConnect (session token)");
                ConnectionHelper.ReConnect();
                Console.WriteLine("== RemoveAdmin " + user);
                AccountDAO.RemoveAdmin(user);
                Console.WriteLine("== RemoveUsers " + user);
                AccountDAO.RemoveUsers(new List<string> { user });
                PrintUsers();

                Console.WriteLine("== UpdateDomainInfo Caption=示範學校（DAL 範例）");
                // Only the caption changes; name, default account type and both URL lists go back
                // as first read. A missing DynamicPackage or APUrl element makes Elements run on
                // null and throw, which is not caught here.
                DomainDAO.UpdateDomainInfo((string)domain.Element("DomainName"), "示範學校（DAL 範例）", "",
                    (string)domain.Element("DefaultAccountType"),
                    domain.Element("DynamicPackage").Elements("url").Select(u => u.Value).ToList(),
                    domain.Element("APUrl").Elements("url").Select(u => u.Value).ToList(), "");
                Console.WriteLine("== GetMyDomainInfo\n" + Body(DomainDAO.GetMyDomainInfo()));
                return 0;
            }
            catch (DSAServerException ex)
            {
                // Status is the server's status code, which the stub Connection takes from
                // Header/Status/Code.
                Console.WriteLine("Refused by the server ({0}): {1}", ex.Status, ex.Message);
                return 2;
            }
        }

        /// <summary>
        /// Expects a response with a body; an empty body leaves nothing to parse.
        /// </summary>
        static XElement Body(Envelope rsp)
        {
            return XElement.Parse(rsp.Body.XmlString);
        }

        static void PrintUsers()
        {
            Console.WriteLine("== GetUserList");
            // Prints name and display name left-aligned in 22 and 8 columns. Only a DomainAdmin
            // attribute of exactly "true" marks an admin, and a User without Field throws.
            foreach (XElement user in Body(AccountDAO.GetUserList()).Elements("User"))
                Console.WriteLine("  {0,-22} {1,-8} {2}", (string)user.Element("UserName"),
                    (string)user.Element("Field").Element("DisplayName"),
                    (string)user.Attribute("DomainAdmin") == "true" ? "domain admin" : "");
        }
    }
}
