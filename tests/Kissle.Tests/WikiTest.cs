using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Kissle.Stubs;
using Xunit;

// The windows and the static Kissle members are shared, so the tests run one at a time. The
// assembly is marked for Kissle but skipped, so Program.Main must not register SkippedPlugin.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: Kissle.KissleAttribute, Kissle.KissleSkipAssembly]

namespace Kissle.Tests
{
    /// <summary>
    /// Starts a wiki stand-in with the tests' own seed on a free loopback port for each test.
    /// </summary>
    public abstract class WikiTest : IDisposable
    {
        protected readonly string Url;
        private readonly WikiServer server;

        protected WikiTest()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/w/api.php";
            probe.Stop();
            server = new WikiServer(Seed());
            server.Start(Url);
        }

        public virtual void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Users with the password "pw"; more new pages, category members, templates of Hub and
        /// revisions of History than one batch (50) of Wiki.cs holds; and a redirect.
        /// </summary>
        private static XDocument Seed()
        {
            XElement wiki = new XElement("wiki");
            foreach (string[] user in new[] { new[] { "Admin", "sysop" }, new[] { "Roller", "rollbacker" }, new[] { "Plain", "" }, new[] { "Not a sysop or rollbacker", "" }, new[] { "Listed", "" } })
                wiki.Add(new XElement("user", new XAttribute("name", user[0]), new XAttribute("password", "pw"), new XAttribute("groups", user[1])));
            DateTime time = new DateTime(2009, 6, 1, 0, 0, 0, DateTimeKind.Utc);
            Action<string, string> page = (title, text) => wiki.Add(new XElement("page", new XAttribute("title", title), new XAttribute("author", "Plain"),
                new XAttribute("timestamp", (time = time.AddMinutes(1)).ToString("s") + "Z"), text));
            page("Project:Admins", "Intro\n<!--start-->\n* Listed\n<!--end-->\n* Plain");
            page("Hub", string.Concat(Enumerable.Range(0, 55).Select(i => "{{T" + i + "}}")));
            for (int i = 0; i < 55; i++)
                page("History", "Revision " + i);
            for (int i = 0; i < 55; i++)
                page("Page " + i.ToString("00"), "Text " + i + " [[Category:Many]]");
            page("Redirect", "#REDIRECT [[Page 00]]");
            return new XDocument(wiki);
        }

        protected API Login(string user)
        {
            API api = new API(user, "pw", Url);
            Assert.True(api.Login());
            return api;
        }

        /// <summary>
        /// Logs in as Kissle.api and Kissle.username, as the Login dialog does.
        /// </summary>
        protected void LoginAsKissle(string user)
        {
            Kissle.api = Login(user);
            Kissle.username = user;
        }

        /// <summary>
        /// Runs the window's messages until the condition holds.
        /// </summary>
        protected static void Pump(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        protected static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs an action that shows a message box, closes the box, and gives its caption and text.
        /// </summary>
        protected static string CloseMessageBox(Action action)
        {
            string shown = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                if (box == null)
                    return;
                timer.Stop();
                shown = box.Text + ": " + Field<string>(box, "msgbox_text");
                box.Close();
            };
            timer.Start();
            action();
            timer.Stop();
            return shown;
        }
    }

    /// <summary>
    /// A plugin in an assembly marked KissleSkipAssembly, which Kissle must not load.
    /// </summary>
    public class SkippedPlugin : IKisslePlugin
    {
        public bool IsCompatibleWithUI(Guid uiGuid)
        {
            return true;
        }

        public System.Drawing.Image ToolStripItemImage
        {
            get { return null; }
        }

        public System.Drawing.Color ToolStripItemColor
        {
            get { return System.Drawing.Color.Empty; }
        }
    }
}
