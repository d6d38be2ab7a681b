// A stand-in for the separately shipped Kissle UIs: new-page patrol. It lists the wiki's new pages,
// shows the text of the chosen one, and patrols or skips it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Kissle;

namespace Kissle.Stubs
{
    /// <summary>
    /// Patrols the wiki's new pages.
    /// </summary>
    [KissleComponentDescription("Patrol", "new page patrol", "Patrol the new pages of the wiki")]
    public class NewPagesUI : IKissleUI, IKissleUIEx, IPageListGenerator
    {
        /// <summary>
        /// The GUID that the plugins of this UI accept.
        /// </summary>
        public static readonly Guid CompatibilityGUID = new Guid("6f1c2a3e-8d4b-4c5e-9a7f-1b2c3d4e5f60");

        private readonly NewPagesPageListArgs args = new NewPagesPageListArgs { StartFromOlder = true };
        private readonly List<Page> returnedPages = new List<Page>();
        private readonly List<IKisslePlugin> plugins = new List<IKisslePlugin>();
        private IKissleApp app;
        private Page page;
        private UserControl articleView, actionView;
        private TextBox txtText;
        private Label lblPlugins;

        public void Attach(IKissleApp app)
        {
            this.app = app;
            if (this.articleView != null)
                return;
            this.txtText = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            this.lblPlugins = new Label { Dock = DockStyle.Bottom, Height = 40 };
            this.articleView = new UserControl();
            this.articleView.Controls.Add(this.txtText);
            this.articleView.Controls.Add(this.lblPlugins);
            Button btnPatrol = new Button { Text = "Patrol", Location = new Point(10, 10), Size = new Size(120, 30) };
            btnPatrol.Click += (s, e) => this.Patrol();
            Button btnSkip = new Button { Text = "Skip", Location = new Point(10, 50), Size = new Size(120, 30) };
            btnSkip.Click += (s, e) => this.Skip();
            this.actionView = new UserControl();
            this.actionView.Controls.Add(btnPatrol);
            this.actionView.Controls.Add(btnSkip);
        }

        public void Detach()
        {
            this.app = null;
            this.page = null;
        }

        public UserControl GetArticleView()
        {
            return this.articleView;
        }

        public UserControl GetActionView()
        {
            return this.actionView;
        }

        public bool HasActionView
        {
            get { return true; }
        }

        public bool IsListGeneratorCustomizable
        {
            get { return true; }
        }

        public IEnumerable<ToolStripMenuItem> GetListCustomizationMenu()
        {
            ToolStripMenuItem patrolled = new ToolStripMenuItem("Include patrolled pages") { CheckOnClick = true, Checked = this.args.IncludePatrolled };
            patrolled.Click += (s, e) =>
            {
                this.args.IncludePatrolled = patrolled.Checked;
                this.app.ReloadAllPages();
            };
            ToolStripMenuItem older = new ToolStripMenuItem("Oldest first") { CheckOnClick = true, Checked = this.args.StartFromOlder };
            older.Click += (s, e) =>
            {
                this.args.StartFromOlder = older.Checked;
                this.app.ReloadAllPages();
            };
            return new[] { patrolled, older };
        }

        public IPageListGenerator GetPageGenerator()
        {
            lock (this.returnedPages)
                this.returnedPages.Clear();
            return this;
        }

        public bool HasToolStripItems
        {
            get { return true; }
        }

        public IEnumerable<ToolStripItem> GetToolStripItems()
        {
            ToolStripButton btnClear = new ToolStripButton("Clear pending");
            btnClear.Click += (s, e) => this.app.ClearPendingEdits();
            return new ToolStripItem[] { btnClear };
        }

        public Image ToolStripItemImage
        {
            get { return null; }
        }

        public Color ToolStripItemColor
        {
            get { return Color.LightGreen; }
        }

        public bool AcceptPlugin
        {
            get { return true; }
        }

        public IKissleUIEx UIEx
        {
            get { return this; }
        }

        public Size MinimumUISize
        {
            get { return new Size(500, 400); }
        }

        public int InitialPageCount
        {
            get { return 10; }
        }

        public int ManualRefillCount
        {
            get { return 5; }
        }

        /// <summary>
        /// Shows the page's text, read off the UI thread, with the lines of the added plugins.
        /// </summary>
        public void GoToPage(Page page)
        {
            this.page = page;
            IKissleApp app = this.app;
            if (page == null || app == null)
                return;
            app.SetStatus("Loading " + page.Title + "...");
            app.SetProgress(-1, -1);
            ThreadPool.QueueUserWorkItem(state =>
            {
                string text = page.CurrentRevision.Text;
                app.AsyncInvoke(() =>
                {
                    if (this.page != page)
                        return;
                    this.txtText.Text = text;
                    this.ShowPluginLines();
                });
                app.SetProgress(1, 1);
                app.SetStatus("Loaded " + page.Title);
            });
        }

        public Guid PluginCompatibilityGUID
        {
            get { return CompatibilityGUID; }
        }

        public bool AddPlugin(IKisslePlugin plugin)
        {
            if (this.plugins.Contains(plugin))
                return false;
            this.plugins.Add(plugin);
            this.ShowPluginLines();
            return true;
        }

        public bool RemovePlugin(IKisslePlugin plugin)
        {
            if (!this.plugins.Remove(plugin))
                return false;
            this.ShowPluginLines();
            return true;
        }

        public IEnumerable<Page> GetPageListEnumerator()
        {
            return this.app.api.GetPageEnumerator(PageListSource.NewPages, this.args);
        }

        public IList<Page> GetReturnedPages(int count)
        {
            lock (this.returnedPages)
            {
                List<Page> pages = this.returnedPages.Take(count).ToList();
                this.returnedPages.RemoveRange(0, pages.Count);
                return pages;
            }
        }

        private void ShowPluginLines()
        {
            this.lblPlugins.Text = string.Join("\n", this.plugins.OfType<WordCountPlugin>().Select(p => p.GetLine(this.txtText.Text)));
        }

        private void Patrol()
        {
            Page page = this.page;
            IKissleApp app = this.app;
            if (page == null)
                return;
            app.IncrementPendingEdits(1);
            app.api.PatrolPageAsync(page, success =>
            {
                app.EditCompleted();
                app.SetStatus((success ? "Patrolled " : "Could not patrol ") + page.Title);
            });
            app.NextPage();
        }

        private void Skip()
        {
            if (this.page == null)
                return;
            lock (this.returnedPages)
                this.returnedPages.Add(this.page);
            this.app.NextPage();
        }
    }
}
