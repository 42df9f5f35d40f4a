/*
 * Exercises the kernel's module API through its static state. It covers feature registration and
 * wizard-style invocation, deploy parameters read from a module URL, HTTP trip statistics, the
 * notification history, the observer CSV log and the error box. Each test registers feature codes
 * that no other test uses, or sets RTContext.Modules itself, so no test depends on another's
 * registrations. The statics are still shared, so the tests run one at a time. The trip test
 * raises HttpManager's completion event through reflection, and the error-box test closes a modal
 * form from a timer on the same thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FISCA;
using FISCA.DSAClient.HttpUtil;
using Xunit;

// The kernel keeps its state in statics (RTContext, MotherForm, DSAServices, Features), and the
// forms need one thread at a time: the tests of this assembly run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kernel.Tests
{
    /// <summary>The module API of the kernel.</summary>
    public class ModuleApiTests
    {
        [Fact]
        public void WizardBackupReturnsToTheLastWizardStepPastPlainFeatures()
        {
            var calls = new List<string>();
            int third = 0;
            Features.Register("test.wiz.first", args => { calls.Add("first"); return ContinueDirection.Next; });
            Features.Register("test.wiz.plain", args => { calls.Add("plain"); });
            Features.Register("test.wiz.third", args =>
            {
                calls.Add("third");
                // The counter makes the step go back exactly once. On the first call ++third is 1,
                // so it returns Backup; after the replay the second call gives 2 and returns Next,
                // so the run ends after six calls.
                return ++third == 1 ? ContinueDirection.Backup : ContinueDirection.Next;
            });

            var arg = new ArgDictionary();
            Features.Invoke(arg, "test.wiz.first", "test.wiz.plain", "test.wiz.third");

            // Backup from the third step passes over the plain feature, which cannot be backed up to.
            Assert.Equal(new[] { "first", "plain", "third", "first", "plain", "third" }, calls);
        }

        [Fact]
        public void WizardSkipGoesOnInTheLastDirectionAndCancelStops()
        {
            var calls = new List<string>();
            Features.Register("test.skip.a", args => { calls.Add("a"); return ContinueDirection.Next; });
            Features.Register("test.skip.b", args => { calls.Add("b"); return ContinueDirection.Skip; });
            Features.Register("test.skip.c", args => { calls.Add("c"); return ContinueDirection.Cancel; });
            Features.Register("test.skip.d", args => { calls.Add("d"); return ContinueDirection.Next; });

            // Skip from b continues forward, because a's Next was the last direction, so c runs;
            // Cancel from c ends the run, so d never runs. Null is accepted as the argument
            // dictionary.
            Features.Invoke(null, "test.skip.a", "test.skip.b", "test.skip.c", "test.skip.d");

            Assert.Equal(new[] { "a", "b", "c" }, calls);
        }

        [Fact]
        public void RegisterRefusesATakenCodeButReplacesATriedOne()
        {
            // TryRegister reports true for a free code, and a code taken this way can still be
            // replaced by Register; the Cancel result below shows that the second handler is the
            // one that runs.
            Assert.True(Features.TryRegister("test.taken", args => { }));
            Features.Register("test.taken", args => ContinueDirection.Cancel);

            Assert.Equal(ContinueDirection.Cancel, Features.Invoke("test.taken"));
            // A second Register on a code already held through Register throws. A code containing
            // a space is rejected as a bad argument, and invoking a code never registered throws.
            Assert.Throws<FeatureException>(() => Features.Register("test.taken", args => { }));
            Assert.Throws<ArgumentException>(() => Features.Register("test bad code", args => { }));
            Assert.Throws<FeatureException>(() => Features.Invoke("test.missing"));
        }

        [Fact]
        public void DeployParametersComeFromTheModuleUrl()
        {
            // The module's install folder is the test assembly's own folder, so GetCurrentModule,
            // asked about a type from this assembly, can match this module.
            string folder = Path.GetDirectoryName(typeof(ModuleApiTests).Assembly.Location);
            var module = new Module("http://update.example/app/app.xml#School=North&Mode=a%20b") { InstallFolder = folder };
            RTContext.Modules = new ModuleCollection(new List<Module> { module });

            DeployParameters found = Module.GetCurrentModule(typeof(ModuleApiTests)).GetDeployParametsers();

            // Parameters come from the URL fragment after '#', split on '&' into name=value pairs.
            // A name is found whatever its case, and a value is unescaped, so Mode=a%20b gives "a
            // b".
            Assert.Equal("North", found["school"]);
            Assert.Equal("a b", found["Mode"]);
            // A URL without a fragment gives an empty set rather than an error.
            Assert.Empty(new Module("http://update.example/app/app.xml").GetDeployParametsers());
        }

        /// <summary>Reports a finished trip of the given bytes in no measurable time, as HttpManager does.</summary>
        private static void FinishTrip(HttpManager manager, long bytes)
        {
            // Only Status and TotalBytesToSend are set, through reflection; the trip's times stay
            // unset, so its duration is zero.
            var trip = new HttpTrip();
            typeof(HttpTrip).GetProperty("Status").SetValue(trip, TripStatus.Finished);
            typeof(HttpTrip).GetProperty("TotalBytesToSend").SetValue(trip, bytes);
            // TripCompleted is raised by invoking the event's backing delegate field with the
            // manager as sender. With no handler attached the field is null, so this helper is
            // only called after a TripStatistics has been given the manager as its Target.
            var raise = (Delegate)typeof(HttpManager).GetField("TripCompleted", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(manager);
            raise.DynamicInvoke(manager, new HttpTripEventArgs(trip));
        }

        [Fact]
        public void TripStatisticsAverageTheLatestThousandTrips()
        {
            var manager = new HttpManager();
            var statistics = new TripStatistics { Target = manager };
            // Two thousand trips are reported. Averaging all of them would give 1.5 bytes per ms,
            // or 1500; only the last thousand, at 2 bytes each, give 2000.
            for (int i = 0; i < 1000; i++)
                FinishTrip(manager, 1);
            for (int i = 0; i < 1000; i++)
                FinishTrip(manager, 2);

            // 2 bytes in the 1 ms that a zero time counts as: 2000 bytes a second.
            Assert.Equal(2000m, statistics.GetEvaluateValue());
        }

        [Fact]
        public void EveryNotificationIsKeptInTheHistory()
        {
            // Marks the test thread as the UI thread before any notification is raised.
            RTContext.SetUIThread();
            NotifyService.Notify("test.first", "", null);
            NotifyService.Notify("test.second", "", null);
            // The history is read after Cleanup, and both entries are expected to remain in the
            // order they were raised.
            NotifyService.Cleanup();

            // Under Mono the second balloon closes the first inside ShowBalloonTip.
            Assert.Equal(new[] { "test.first", "test.second" }, NotifyService.NotifyList.Select(item => item == null ? null : item.Title));
        }

        [Fact]
        public void ObserverReportKeepsLoggingAfterARowThatFails()
        {
            // A row with no first value fails, and the row after it must still be written.
            FISCA.Observer.ObserverReport.Log(null, "lost");
            FISCA.Observer.ObserverReport.Log("test.open", "a,\"b\"");

            // The newest Observer.*.csv under the startup folder, by last write time, holds the
            // rows just logged.
            string file = Directory.GetFiles(Path.Combine(Application.StartupPath, "Observer"), "Observer.*.csv").OrderBy(File.GetLastWriteTimeUtc).Last();
            // Each field is quoted and inner quotes are doubled, so a,"b" is written as "a,""b""",
            // followed by three empty quoted fields.
            Assert.Contains("\"test.open\",\"a,\"\"b\"\"\",\"\",\"\",\"\"", File.ReadAllText(file));
        }

        [Fact]
        public void ErrorBoxShowsTheMessageAndTheExceptionReport()
        {
            string message = null, detail = null;
            // ErrorBox.Show blocks in its own modal loop. A forms timer ticks on this same thread
            // inside that loop, so every 50 ms it can look for the form, read its two controls and
            // close it.
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                Form shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "ErrorForm");
                if (shown == null) return;
                // Stopped first so that a later tick cannot act on the form again while it is
                // closing.
                timer.Stop();
                message = shown.Controls["lblMessage"].Text;
                detail = shown.Controls["txtDetail"].Text;
                shown.Close();
            };
            timer.Start();

            // Returns only after the timer has closed the form, so message and detail are already
            // set when the asserts run.
            ErrorBox.Show("讀取失敗", new InvalidOperationException("disk gone"));

            Assert.Equal("讀取失敗", message);
            Assert.Contains("disk gone", detail);
            Assert.Contains("InvalidOperationException", detail);
        }
    }
}
