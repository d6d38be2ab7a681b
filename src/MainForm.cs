using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Kissle {
    /// <summary>
    /// Represents the main interface with which the user backlogs pages to edit.
    /// </summary>
    public partial class MainForm : Form, IKissleApp {
        /// <summary>
        /// Initializes a new instance of MainForm.
        /// </summary>
        /// <param name="initialUI">The initial UI, which cannot be <c>null</c> and must not have been attached to another application.</param>
        public MainForm(IKissleUI initialUI) {
            // The designer controls must exist before ChangeUI runs, because it repositions
            // lstPages and rebuilds the tool strip.
            InitializeComponent();
            ChangeUI(initialUI);
        }

        /// <summary>
        /// Exits the message loop when this form is closed.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e) {
            // Closing this form also ends the application's message loop, so closing the main
            // window ends the program.
            base.OnFormClosed(e);
            // Makes sure the thread in question stops.
            Application.Exit();
        }

        /// <summary>
        /// Changes the UI to the specified value.
        /// </summary>
        /// <param name="newUI">The new UI. A <c>null</c> value removes the UI without replacement.</param>
        private void ChangeUI(IKissleUI newUI) {
            // The old UI is detached before the new one is attached, so only one UI is attached to
            // this form at a time.
            if (CurrentUI != null) CurrentUI.Detach();
            CurrentUI = newUI;
            // Attach receives this form as the IKissleApp through which the UI reports status,
            // progress and pending edits.
            CurrentUI.Attach(this);

            // Load the article viewing UI.
            ToolStripContainer.ContentPanel.Controls.Clear();
            // Clearing the panel also removes lstPages, so it is added back first; the article
            // view is placed relative to it.
            ToolStripContainer.ContentPanel.Controls.Add(lstPages);
            UserControl articleView = CurrentUI.GetArticleView();
            articleView.Size = new System.Drawing.Size(900, 700);
            // With lstPages at X = 3 and 175 wide, the article view starts at X = 3 + 175 + 3 =
            // 181, leaving a 3 pixel gap.
            articleView.Location = new System.Drawing.Point(lstPages.Location.X + lstPages.Width + 3, lstPages.Location.Y);
            articleView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            
            // Adjust the size of the view to the size of the panel.
            if (!(articleView.Bottom < ToolStripContainer.ContentPanel.ClientSize.Height - 15))
                articleView.Height -= articleView.Bottom - ToolStripContainer.ContentPanel.ClientSize.Height + 30;
            
            // When the article view reaches past the panel's bottom margin, it has already been
            // shortened before it is added here.
            ToolStripContainer.ContentPanel.Controls.Add(articleView);
            if (CurrentUI.HasActionView) {
                UserControl actionView = CurrentUI.GetActionView();
                // The action view takes the article view's height after the shrink above, so both
                // views end at the same bottom edge.
                actionView.Size = new System.Drawing.Size(275, articleView.Height);
                actionView.Location = new System.Drawing.Point(articleView.Location.X + articleView.Width + 3, articleView.Location.Y);
                actionView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
                ToolStripContainer.ContentPanel.Controls.Add(actionView);

                // Adjust the size of the view to the size of the panel.
                if (!(actionView.Right < ToolStripContainer.ContentPanel.ClientSize.Width - 15)) {
                    // The article view gives up the width by which the action view reaches past the
                    // panel's 15 pixel right margin, and then the action view is moved back next to
                    // its narrower left neighbour.
                    articleView.Width -= actionView.Right - ToolStripContainer.ContentPanel.ClientSize.Width + 15;
                    actionView.Location = new System.Drawing.Point(articleView.Location.X + articleView.Width + 3, articleView.Location.Y);
                }
            } else {
                // Without an action view, the form's width changes so the panel ends 15 pixels
                // past the article view. For example, a 1284 wide panel and an article view ending
                // at 1081 make the form 1284 - 15 - 1081 = 188 pixels narrower.
                Width = Width - (ToolStripContainer.ContentPanel.ClientSize.Width - 15 - articleView.Right);
            }
            // Load the list generation algorithm customization menu.
            if (CurrentUI.IsListGeneratorCustomizable) {
                // The old UI's menu items are removed first, so menus from earlier UIs do not pile
                // up.
                btnListGenerationAlgorithm.DropDownItems.Clear();
                // An earlier UI without a customizable list may have hidden the menu.
                btnListGenerationAlgorithm.Visible = true;
                separator.Visible = true;
                foreach (ToolStripMenuItem menu in CurrentUI.GetListCustomizationMenu()) {
                    btnListGenerationAlgorithm.DropDownItems.Add(menu);
                }
            } else {
                btnListGenerationAlgorithm.Visible = false;
                separator.Visible = false;
            }
            // Each UI supplies its own page generator, and later refills read from this generator
            // from its start.
            Generator = CurrentUI.GetPageGenerator();
            PageEnumerator = null;
            
            // Load the tool strip.
            ToolStrip.Items.Clear();
            // Clearing the strip also removes the designer items, so they are added back in a
            // fixed order, with the UI's own items between About and the list menu.
            ToolStrip.Items.Add(btnQuit);
            ToolStrip.Items.Add(btnAbout);
            if (CurrentUI.HasToolStripItems) {
                foreach (ToolStripItem item in CurrentUI.GetToolStripItems())
                    ToolStrip.Items.Add(item);
            }
            ToolStrip.Items.Add(btnListGenerationAlgorithm);
            ToolStrip.Items.Add(separator);
            ToolStrip.Items.Add(btnRefill);
            ToolStrip.Items.Add(new ToolStripSeparator());
            // One button is made per loaded UI. Each lambda captures the ui and btn of its own
            // loop pass.
            foreach (KissleComponentInfo uiInfo in Kissle.UIs) {
                ToolStripButton btn = new ToolStripButton(uiInfo.ComponentDescription.VeryShortDescription);
                IKissleUI ui = uiInfo.component as IKissleUI;
                btn.Click += (sender, args)=> {
                    // Change the UI if the current UI is not this UI. If the current UI is this UI, set the button's "checked" state.
                    if (CurrentUI != ui) {
                        // The switch only happens when every counted edit has completed (Value ==
                        // Maximum), which also holds at 0/0.
                        if (barPending.Maximum == barPending.Value) ChangeUI(ui);
                        else MessageBox.Show("There are still pending edits. Please wait for them to complete.", "Error");
                    }
                    else btn.Checked = true;
                };
                btn.CheckOnClick = true;
                btn.AutoSize = false;
                btn.Size = new System.Drawing.Size(55, 55);
                if (CurrentUI == ui) btn.Checked = true;
                btn.Image = ui.ToolStripItemImage;
                btn.BackColor = ui.ToolStripItemColor;
                btn.ToolTipText = uiInfo.ComponentDescription.Description;
                ToolStrip.Items.Add(btn);
            }

            // Load plugins, if the UI allows it.
            if (CurrentUI.AcceptPlugin) {
                ToolStrip.Items.Add(new ToolStripSeparator());
                foreach (KissleComponentInfo pluginInfo in Kissle.Plugins) {
                    // Each plugin gets a button only when it is compatible with this UI's
                    // compatibility GUID and the user is authorized.
                    IKisslePlugin plugin = pluginInfo.component as IKisslePlugin;
                    // Check to make sure the plugin is compatible with the UI, and is authorized.
                    if (plugin.IsCompatibleWithUI(CurrentUI.UIEx.PluginCompatibilityGUID) && pluginInfo.IsUserAuthorized) {
                        ToolStripButton btn = new ToolStripButton(pluginInfo.ComponentDescription.VeryShortDescription);
                        btn.Click += (sender, args)=> {
                            // CheckOnClick toggles Checked before Click runs, so Checked is the
                            // state the user asked for. On failure the toggle is undone.
                            if (btn.Checked) {
                                if (!CurrentUI.UIEx.AddPlugin(plugin)) {
                                    MessageBox.Show("Cannot add the plugin.", "Error");
                                    btn.Checked = false;
                                }
                            } else {
                                if (!CurrentUI.UIEx.RemovePlugin(plugin)) {
                                    MessageBox.Show("Cannot remove the plugin.", "Error");
                                    btn.Checked = true;
                                }
                            }
                        };
                        btn.CheckOnClick = true;
                        btn.AutoSize = false;
                        btn.Size = new System.Drawing.Size(55, 55);
                        btn.Image = plugin.ToolStripItemImage;
                        btn.BackColor = plugin.ToolStripItemColor;
                        btn.ToolTipText = pluginInfo.ComponentDescription.Description;
                        ToolStrip.Items.Add(btn);
                    } else if (!pluginInfo.IsUserAuthorized) {
                        // An unauthorized plugin shows its message every time the UI changes. A
                        // compatibility mismatch alone is skipped without a message.
                        MessageBox.Show("The plugin " + pluginInfo.ComponentDescription.ShortDescription + " has been disabled because of the following problem:\n" + pluginInfo.Message, "Not authorized");
                    }
                }
            }
            // Adjust the minimum size of the main form.
            MinimumSize = new System.Drawing.Size(lstPages.Width + 10 + CurrentUI.MinimumUISize.Width, CurrentUI.MinimumUISize.Height + ToolStripContainer.TopToolStripPanel.Height + ToolStripContainer.BottomToolStripPanel.Height);
        }

        #region Event handlers

            private void MainForm_Load(object sender, EventArgs e) {
                // This loads the first batch of pages once the form has loaded, using the UI's own
                // initial count.
                RefillPages(CurrentUI.InitialPageCount);
            }

            private void lstPages_SelectedIndexChanged(object sender, EventArgs e) {
                // SelectedItem is null when nothing is selected, and that value is passed on to
                // the UI as it is.
                Page page = (Page)lstPages.SelectedItem;
                CurrentUI.GoToPage(page);
            }

            private void btnQuit_Click(object sender, EventArgs e) {
                Close();
            }

            private void btnRefill_Click(object sender, EventArgs e) {
                RefillPages(CurrentUI.ManualRefillCount);
            }

            private void MainForm_Resize(object sender, EventArgs e) {
                // Make sure that the controls' background are refreshed when the main form containing them is resized.
                foreach (Control control in ToolStripContainer.ContentPanel.Controls)
                    control.Refresh();
            }

            private void btnAbout_Click(object sender, EventArgs e) {
            string description = @"Program copyright 2009, 2010 by Sam Placeholder. Available under GPL.
Logo (c) 2009 by logodesigner

Kissle is free software: you can redistribute it and/or modify
it under the terms of the GNU General Public License as published by
the Free Software Foundation, either version 3 of the License, or
(at your option) any later version.

Kissle is distributed in the hope that it will be useful,
but WITHOUT ANY WARRANTY; without even the implied warranty of
MERCHANTABILITY or FITNESS FOR A PARTICULAR PURPOSE.  See the
GNU General Public License for more details.

You should have received a copy of the GNU General Public License
along with Kissle.  If not, see <http://www.gnu.org/licenses/>.

The GetCSD library by libraryauthor, if distributed with this release, 
is not available under GPL. You may obtain a fully GPL-compliant version
of Kissle by removing the library and the article text analyzer plugin,
or by downloading a version of the article text analyzer plugin that does
not use the GetCSD library.

Kissle-related assemblies loaded:
";
            // Only assemblies marked with KissleAttribute are listed. Those without a description
            // attribute show just their assembly name and version.
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                if (assembly.IsDefined(typeof(KissleAttribute), false)) {
                    KissleAssemblyDescriptionAttribute attr = (KissleAssemblyDescriptionAttribute)Attribute.GetCustomAttribute(assembly, typeof(KissleAssemblyDescriptionAttribute));
                    if (attr != null) {
                        description += attr.Name + " by " + attr.Author + ": " + attr.Description;
                        description += "\nVersion: " + assembly.GetName().Version.ToString() + "\n";
                    } else {
                        description += assembly.GetName().Name;
                        description += "\nVersion: " + assembly.GetName().Version.ToString() + "\n";
                    }
                }
            }
            MessageBox.Show(description, "About Kissle");
            }        
        #endregion

        #region Private Members

            /// <summary>
            /// An object that doesn't change with the UI and provides methods that create a list of pages to edit.
            /// </summary>
            private IPageListGenerator Generator;

            /// <summary>
            /// An un-enumerated (or being-enumerated) list of pages to edit.
            /// </summary>
            private IEnumerator<Page> PageEnumerator;

            /// <summary>
            /// The current UI displayed, may change by event handlers in this class.
            /// </summary>
            private IKissleUI CurrentUI;

            /// <summary>
            /// Keeps track of how many refills have been started. The program may have several refills at the same time.
            /// </summary>
            private int RefillsExecuting = 0;

            /// <summary>
            /// Used to indicate to the refill task that the refill should be stopped, because the underlying items are changing.
            /// </summary>
            private bool StopRefills = false;

            /// <summary>
            /// Removes the currently selected item from the list of pages for the user to edit.
            /// </summary>
            private void RemoveCurrentItem() {
                // The index is taken before the selection moves, so the page that was showing is
                // the one removed. Selecting the next item fails at the end of the list, and then
                // the previous item is selected instead.
                if (lstPages.Items.Count > 0) {
                    int index = lstPages.SelectedIndex;
                    try {
                        lstPages.SelectedIndex += 1;
                    } catch (ArgumentOutOfRangeException) {
                        lstPages.SelectedIndex -= 1;
                    }
                    object shown = lstPages.SelectedItem;
                    lstPages.Items.RemoveAt(index);
                    // Mono keeps the selected index when an earlier item is removed, which would
                    // select the item after the shown one, so the selection is put back.
                    if (lstPages.SelectedItem != shown) lstPages.SelectedItem = shown;
                    // One new page is requested for each page removed, so the queue keeps its
                    // length while the generator has pages.
                    RefillPages(1);
                }
            }

            /// <summary>
            /// Fills the list of pages to edit with however many pages specified.
            /// </summary>
            /// <param name="count">The count of pages to fill in.</param>
            private void RefillPages(int count) {
                // The enumerator is created once per generator and then kept, so each refill
                // continues where the last one stopped. ReloadAllPages and ChangeUI set it to null
                // to start over.
                if (PageEnumerator == null) PageEnumerator = Generator.GetPageListEnumerator().GetEnumerator();
                // While a reload is waiting for refills to drain, no new refill is queued.
                if (StopRefills) return;
                // A UI switch may reset the field while this refill runs, so it keeps its own.
                IEnumerator<Page> enumerator = PageEnumerator;
                // ReloadAllPages polls this counter to learn when every queued or running refill
                // has ended, so it is counted before it is queued.
                Interlocked.Increment(ref RefillsExecuting);

                // The fetching runs on a pool thread, and list changes go through Invoke because
                // the ListBox must be changed on its own thread.
                ThreadPool.QueueUserWorkItem((e) => {
                    // The lock keeps two refills from advancing the shared enumerator at the same
                    // time.
                    lock (enumerator) {
                        // Get the list of already-returned pages.
                        IList<Page> returnedPages = Generator.GetReturnedPages(count);
                        lstPages.Invoke(new MethodInvoker(()=> {
                            foreach (Page page in returnedPages)
                                lstPages.Items.Add(page);
                        }));
                        // Fill it in.
                        for (int i = returnedPages.Count; i < count && !StopRefills && enumerator.MoveNext(); i++)
                            lstPages.Invoke(new MethodInvoker(()=> lstPages.Items.Add(enumerator.Current)));
                    }
                    Interlocked.Decrement(ref RefillsExecuting);
                });
                
            }
        #endregion

        #region Interface methods

            /// <summary>
            /// The app exposes the shared static API to its UIs.
            /// </summary>
            IAPI IKissleApp.api {
                get {
                    return Kissle.api;
                }
            }

            void IKissleApp.NextPage() {
                Invoke(new MethodInvoker(RemoveCurrentItem));
            }

            void IKissleApp.ReloadAllPages() {
                // The flag makes running refills stop at their next page, and the wait runs on a
                // pool thread so the UI thread is not blocked.
                StopRefills = true;
                ThreadPool.QueueUserWorkItem((e) => {
                    // Wait for all refills to stop
                    while (RefillsExecuting > 0) Thread.Sleep(400);
                    StopRefills = false;
                    // The list, generator and enumerator are reset on the UI thread only after
                    // every refill has ended, then a fresh initial batch is requested.
                    Invoke(new MethodInvoker(()=> {
                        lstPages.Items.Clear();
                        Generator = CurrentUI.GetPageGenerator();
                        PageEnumerator = null;
                        RefillPages(CurrentUI.InitialPageCount);
                    }));
                });
            }

            void IKissleApp.SetStatus(string newStatus) {
                Invoke(new MethodInvoker(()=> {
                    lblStatus.Text = newStatus;
                }));
            }

            void IKissleApp.SetProgress(long newProgress, long newMaximum) {
                Invoke(new MethodInvoker(()=> {
                    // A progress of -1 means the progress is unknown and shows a marquee. A
                    // maximum of -1 keeps the current maximum.
                    if (newProgress == -1) {
                        barProgress.Style = ProgressBarStyle.Marquee;
                    } else {
                        // ToolStripProgressBar.Maximum is an int, so the new maximum, which can be up to a long, must fit into an int.
                        barProgress.Style = ProgressBarStyle.Continuous;
                        try {
                            if (newMaximum != -1) barProgress.Maximum = (int)newMaximum;
                            barProgress.Value = (int)newProgress;
                        } catch (ArgumentOutOfRangeException) {
                            // When the new value is out of the bar's range, the bar is shown full
                            // instead of throwing.
                            barProgress.Value = barProgress.Maximum;
                        }
                    }
                }));
            }

            void IKissleApp.IncrementPendingEdits(int number) {
                Invoke(new MethodInvoker(()=> {
                    // Each call raises the total. The label shows completed edits over that total.
                    barPending.Maximum += number;
                    lblPending.Text = "Pending edits (" + barPending.Value + "/" + barPending.Maximum + "):";
                }));
            }

            void IKissleApp.EditCompleted() {
                Invoke(new MethodInvoker(()=> {
                    try {
                        // Setting Value above Maximum throws, and then the count and label are
                        // left as they were.
                        barPending.Value += 1;
                        lblPending.Text = "Pending edits (" + barPending.Value + "/" + barPending.Maximum + "):";
                    } catch (ArgumentOutOfRangeException) {
                        // we just ignore it.
                    }
                }));
            }

            void IKissleApp.ClearPendingEdits() {
                Invoke(new MethodInvoker(()=> {
                    // The counters are reset only once every counted edit has completed, so edits
                    // still running keep their count.
                    if (barPending.Value == barPending.Maximum) {
                        barPending.Value = 0;
                        barPending.Maximum = 0;
                        lblPending.Text = "Pending edits (0/0):";
                    }
                }));
            }

            /// <summary>
            /// Invoke blocks the caller until the action has run on the UI thread.
            /// </summary>
            void IKissleApp.Invoke(MethodInvoker action) {
                Invoke(action);
            }

            /// <summary>
            /// BeginInvoke queues the action and returns at once without waiting.
            /// </summary>
            void IKissleApp.AsyncInvoke(MethodInvoker action) {
                BeginInvoke(action);
            }

        #endregion
    }
}
