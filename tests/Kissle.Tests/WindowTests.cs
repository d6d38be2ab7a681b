/*
 * Drives the Login dialog and MainForm through their private controls, read by reflection through
 * Field. The NewPagesUI, PageHistoryUI and WordCountPlugin components are registered in the static
 * Kissle.UIs and Kissle.Plugins. Buttons are pressed with PerformClick, message boxes are closed
 * and read by CloseMessageBox, and Pump runs window messages until the page list or article view
 * reaches the expected state. Dispose closes every open form before the server stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;
using Kissle.Stubs;
using Xunit;
using Label = System.Windows.Forms.Label;

namespace Kissle.Tests
{
    /// <summary>
    /// The Login dialog and the main window with the stand-in UIs, driven under Xvfb.
    /// </summary>
    public class WindowTests : WikiTest
    {
        private MainForm form;

        public override void Dispose()
        {
            // Walks a copy of OpenForms, because disposing a form removes it from that collection
            // during the loop.
            foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                open.Dispose();
            base.Dispose();
        }

        private void LoadComponents()
        {
            // Fills the static lists that the program's start would fill: two UIs, with the
            // new-pages list first, and the one plugin.
            Kissle.UIs = new List<KissleComponentInfo> { new KissleComponentInfo(new NewPagesUI()), new KissleComponentInfo(new PageHistoryUI()) };
            Kissle.Plugins = new List<KissleComponentInfo> { new KissleComponentInfo(new WordCountPlugin()) };
        }

        /// <summary>
        /// Opens the main window with the new-pages UI, as the Login dialog does, and waits for its pages.
        /// </summary>
        private string Open(string user)
        {
            LoginAsKissle(user);
            LoadComponents();
            // The constructor may show a message box; it is closed, and its text is returned, or
            // null when none appears.
            string message = CloseMessageBox(() => form = new MainForm((IKissleUI)Kissle.UIs[0].component));
            form.Show();
            // The new-pages UI first fills the list with 10 pages.
            Pump(() => Pages().Count == 10);
            return message;
        }

        private List<string> Pages()
        {
            // lstPages holds Page objects, and their titles are read.
            return Field<ListBox>(form, "lstPages").Items.Cast<Page>().Select(p => p.Title).ToList();
        }

        private ToolStripItem Button(string text)
        {
            return Field<ToolStrip>(form, "ToolStrip").Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == text);
        }

        private IKissleUI CurrentUI
        {
            get { return Field<IKissleUI>(form, "CurrentUI"); }
        }

        private string ArticleText()
        {
            return CurrentUI.GetArticleView().Controls.OfType<TextBox>().Single().Text;
        }

        [Fact]
        public void StartRegistersTheComponentsOfKissleAssemblies()
        {
            // Beside Kissle lies an assembly with an abstract plugin before a plugin; the start
            // is made from another working folder.
            AssemblyBuilder extra = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("KissleExtra"), AssemblyBuilderAccess.RunAndSave, AppDomain.CurrentDomain.BaseDirectory);
            // The KissleAttribute marks the saved assembly as one to load.
            extra.SetCustomAttribute(new CustomAttributeBuilder(typeof(KissleAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
            ModuleBuilder module = extra.DefineDynamicModule("KissleExtra.dll", "KissleExtra.dll");
            // Both types derive from WordCountPlugin; the abstract one must be skipped and the
            // concrete one registered.
            module.DefineType("AbstractPlugin", TypeAttributes.Public | TypeAttributes.Abstract, typeof(WordCountPlugin)).CreateType();
            module.DefineType("ExtraPlugin", TypeAttributes.Public, typeof(WordCountPlugin)).CreateType();
            extra.Save("KissleExtra.dll");
            // If assemblies were looked for in the working folder, KissleExtra.dll would not be
            // found from here.
            Environment.CurrentDirectory = Path.GetTempPath();
            EventHandler closeLogin = (s, e) =>
            {
                foreach (Login login in Application.OpenForms.OfType<Login>().ToList())
                    login.Close();
            };
            // Main shows the Login dialog and runs its message loop; closing the dialog on idle
            // lets Invoke return.
            Application.Idle += closeLogin;
            try
            {
                typeof(Login).Assembly.EntryPoint.Invoke(null, null);
            }
            finally
            {
                Application.Idle -= closeLogin;
            }
            Assert.Equal(new[] { typeof(NewPagesUI), typeof(PageHistoryUI) }, Kissle.UIs.Select(ui => ui.component.GetType()));
            // Plugin names are sorted ordinally so the check does not depend on load order;
            // AbstractPlugin and SkippedPlugin must be absent.
            Assert.Equal(new[] { "ExtraPlugin", "WordCountPlugin" }, Kissle.Plugins.Select(p => p.component.GetType().Name).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void LoginRefusesAWrongPasswordAndOpensTheMainWindow()
        {
            LoadComponents();
            Login login = new Login();
            login.Show();
            login.Controls["txtAPIPath"].Text = Url;
            login.Controls["txtUsername"].Text = "Admin";
            login.Controls["txtPassword"].Text = "wrong";
            // A wrong password shows a "Login failed" box and opens no main window.
            Assert.StartsWith("Login failed", CloseMessageBox(((Button)login.Controls["btnLogin"]).PerformClick));
            Assert.Empty(Application.OpenForms.OfType<MainForm>());
            login.Controls["txtPassword"].Text = "pw";
            ((Button)login.Controls["btnLogin"]).PerformClick();
            // With the right password, exactly one MainForm opens, the dialog hides, and the
            // static user and API are set.
            form = Application.OpenForms.OfType<MainForm>().Single();
            Assert.False(login.Visible);
            Assert.Equal("Admin", Kissle.username);
            Assert.True(Kissle.api.IsUserAdmin);
            Pump(() => Pages().Count == 10);
        }

        [Fact]
        public void ThePageListLoadsRefillsAdvancesAndReloads()
        {
            Open("Admin");
            // The new-pages UI lists pages oldest first, in seed order.
            Assert.Equal(new[] { "Hub", "History", "Page 00" }, Pages().Take(3));
            ((ToolStripButton)Button("Refill")).PerformClick();
            // Refill adds 5 pages to the first 10.
            Pump(() => Pages().Count == 15);
            ListBox list = Field<ListBox>(form, "lstPages");
            list.SelectedIndex = 0;
            // Selecting Hub loads its text, which begins with its first template call.
            Pump(() => ArticleText().StartsWith("{{T0}}"));
            ((IKissleApp)form).NextPage();
            // NextPage drops Hub and moves to History, whose newest text is Revision 54; the count
            // stays at 15, so another page takes Hub's place.
            Pump(() => Pages().Count == 15 && ArticleText() == "Revision 54");
            Assert.Equal("History", list.SelectedItem.ToString());
            Assert.DoesNotContain("Hub", Pages());
            ((IKissleApp)form).ReloadAllPages();
            // Reload rebuilds a list of 10, with Hub first again because it was never patrolled.
            Pump(() => Pages().Count == 10 && Pages()[0] == "Hub");
        }

        [Fact]
        public void SwitchingUIsIsRefusedWhileEditsArePending()
        {
            Open("Admin");
            IKissleUI patrol = CurrentUI;
            ((IKissleApp)form).IncrementPendingEdits(1);
            Assert.StartsWith("Error: There are still pending edits", CloseMessageBox(Button("History").PerformClick));
            Assert.Same(patrol, CurrentUI);
            ((IKissleApp)form).EditCompleted();
            Button("History").PerformClick();
            Assert.IsType<PageHistoryUI>(CurrentUI);
            // The history UI hides the list-generation menu and drops the Clear pending button,
            // and its article view goes into the content panel.
            Assert.False(Field<ToolStripDropDownButton>(form, "btnListGenerationAlgorithm").Available);
            Assert.Null(Button("Clear pending"));
            Assert.Contains(CurrentUI.GetArticleView(), Field<ToolStripContainer>(form, "ToolStripContainer").ContentPanel.Controls.Cast<Control>());
            // Creating Apple and refilling gives 11 entries, with Apple last.
            Kissle.api.EditPage("Apple", "[[Category:Fruit]]", "", EditType.Replace, null, false);
            Button("Refill").PerformClick();
            Pump(() => Pages().Count == 11);
            Assert.Equal("Apple", Pages().Last());
            // Switching back reuses the same new-pages UI instance and restores the menu and the
            // button.
            Button("Patrol").PerformClick();
            Assert.Same(patrol, CurrentUI);
            Assert.True(Field<ToolStripDropDownButton>(form, "btnListGenerationAlgorithm").Available);
            Assert.NotNull(Button("Clear pending"));
        }

        [Fact]
        public void PluginsAreToggledOrRefused()
        {
            // Admin may use the plugin, so opening shows no message box.
            Assert.Null(Open("Admin"));
            ToolStripButton words = (ToolStripButton)Button("Words");
            Label lines = CurrentUI.GetArticleView().Controls.OfType<Label>().Single();
            // Checking Words writes a count into the article view's label; unchecking clears it to
            // an empty string.
            words.PerformClick();
            Assert.True(words.Checked);
            Assert.StartsWith("Words: ", lines.Text);
            words.PerformClick();
            Assert.Equal("", lines.Text);
            // Adding the plugin straight to the UI makes the button's own add fail on the next
            // click, which shows the error and leaves the button unchecked.
            CurrentUI.UIEx.AddPlugin((IKisslePlugin)Kissle.Plugins[0].component);
            Assert.Equal("Error: Cannot add the plugin.", CloseMessageBox(words.PerformClick));
            Assert.False(words.Checked);
            form.Dispose();
            // Plain is not allowed the plugin, so opening warns that it is disabled and no Words
            // button is made.
            Assert.StartsWith("Not authorized: The plugin word count has been disabled", Open("Plain"));
            Assert.Null(Button("Words"));
        }

        [Fact]
        public void TheUIReportsThroughTheApp()
        {
            Open("Admin");
            IKissleApp app = form;
            ToolStripStatusLabel pending = Field<ToolStripStatusLabel>(form, "lblPending");
            app.SetStatus("Working");
            Assert.Equal("Working", Field<ToolStripStatusLabel>(form, "lblStatus").Text);
            // Values of -1 and -1 switch the bar to marquee; SetProgress(20, 10) then sets its
            // value to 10.
            app.SetProgress(-1, -1);
            Assert.Equal(ProgressBarStyle.Marquee, Field<ToolStripProgressBar>(form, "barProgress").Style);
            app.SetProgress(20, 10);
            Assert.Equal(10, Field<ToolStripProgressBar>(form, "barProgress").Value);
            // Two pending with one done reads 1/2. The label still reads 1/2 after
            // ClearPendingEdits, and two more completions read 2/2, not 3/2.
            app.IncrementPendingEdits(2);
            app.EditCompleted();
            app.ClearPendingEdits();
            Assert.Equal("Pending edits (1/2):", pending.Text);
            app.EditCompleted();
            app.EditCompleted();
            Assert.Equal("Pending edits (2/2):", pending.Text);
            // The Clear pending button resets the label to 0/0.
            Button("Clear pending").PerformClick();
            Assert.Equal("Pending edits (0/0):", pending.Text);
            int uiThread = Thread.CurrentThread.ManagedThreadId, ranOn = 0;
            // AsyncInvoke is called from a pool thread; the delegate must run on the UI thread,
            // and Pump's message loop gives it the chance to.
            ThreadPool.QueueUserWorkItem(s => app.AsyncInvoke(() => ranOn = Thread.CurrentThread.ManagedThreadId));
            Pump(() => ranOn != 0);
            Assert.Equal(uiThread, ranOn);
        }

        [Fact]
        public void TheListMenuChangesTheList()
        {
            Open("Admin");
            // Patrolling Hub drops it from the default list, so after the reload History leads.
            Kissle.api.PatrolPage(Kissle.api.GetPageEnumerator(PageListSource.NewPages, new NewPagesPageListArgs { StartFromOlder = true }).First());
            ((IKissleApp)form).ReloadAllPages();
            Pump(() => Pages().Count == 10 && Pages()[0] == "History");
            ToolStripDropDownButton menu = Field<ToolStripDropDownButton>(form, "btnListGenerationAlgorithm");
            // The menu item brings patrolled pages back, and Hub leads again.
            menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Include patrolled pages").PerformClick();
            Pump(() => Pages().Count == 10 && Pages()[0] == "Hub");
        }

        [Fact]
        public void AboutListsTheLoadedKissleAssemblies()
        {
            Open("Admin");
            // About shows a box whose text lists the loaded Kissle assemblies, including the line
            // for the test components with its version.
            string about = CloseMessageBox(Button("About").PerformClick);
            Assert.StartsWith("About Kissle: Program copyright", about);
            Assert.Contains("Kissle stand-in components by Kissle developers: Stand-ins for the UIs and plugins shipped apart from Kissle\nVersion: 1.0.0.0", about);
        }

        [Fact]
        public void QuitClosesTheWindow()
        {
            Open("Admin");
            // Quit must dispose the main window, not merely hide it.
            Button("Quit").PerformClick();
            Assert.True(form.IsDisposed);
        }
    }
}
