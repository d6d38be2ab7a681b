// A stand-in for the separately shipped Kissle UIs: it lists the pages of a category and shows the
// history of the chosen one. It has no actions, list menu, tool strip items or plugins.
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Kissle;

namespace Kissle.Stubs
{
    /// <summary>
    /// Shows the history of the pages of a category.
    /// </summary>
    [KissleComponentDescription("History", "page history", "Show the history of the pages of Category:Fruit")]
    public class PageHistoryUI : IKissleUI, IPageListGenerator
    {
        private IKissleApp app;
        private Page page;
        private UserControl articleView;
        private ListBox lstHistory;

        public void Attach(IKissleApp app)
        {
            this.app = app;
            if (this.articleView != null)
                return;
            this.lstHistory = new ListBox { Dock = DockStyle.Fill };
            this.articleView = new UserControl();
            this.articleView.Controls.Add(this.lstHistory);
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
            return null;
        }

        public bool HasActionView
        {
            get { return false; }
        }

        public bool IsListGeneratorCustomizable
        {
            get { return false; }
        }

        public IEnumerable<ToolStripMenuItem> GetListCustomizationMenu()
        {
            return null;
        }

        public IPageListGenerator GetPageGenerator()
        {
            return this;
        }

        public bool HasToolStripItems
        {
            get { return false; }
        }

        public IEnumerable<ToolStripItem> GetToolStripItems()
        {
            return null;
        }

        public Image ToolStripItemImage
        {
            get { return null; }
        }

        public Color ToolStripItemColor
        {
            get { return Color.LightSkyBlue; }
        }

        public bool AcceptPlugin
        {
            get { return false; }
        }

        public IKissleUIEx UIEx
        {
            get { return null; }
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
        /// Shows the page's revisions, newest first, read off the UI thread.
        /// </summary>
        public void GoToPage(Page page)
        {
            this.page = page;
            IKissleApp app = this.app;
            if (page == null || app == null)
                return;
            ThreadPool.QueueUserWorkItem(state =>
            {
                List<string> lines = new List<string>();
                foreach (Revision rev in app.api.GetRevisionEnumerator(page))
                    lines.Add(rev.Timestamp + " " + rev.User + (rev.Minor ? " m " : " ") + "(" + rev.Size + ") " + rev.Comment);
                app.AsyncInvoke(() =>
                {
                    if (this.page != page)
                        return;
                    this.lstHistory.Items.Clear();
                    this.lstHistory.Items.AddRange(lines.ToArray());
                });
            });
        }

        public IEnumerable<Page> GetPageListEnumerator()
        {
            return this.app.api.GetPageEnumerator(PageListSource.Category, new CategoryPageListArgs { CategoryName = "Category:Fruit" });
        }

        public IList<Page> GetReturnedPages(int count)
        {
            return new List<Page>();
        }
    }
}
