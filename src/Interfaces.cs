using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Kissle {
    /// <summary>
    /// The application that hosts a UI, through which the UI reaches the wiki and reports its work.
    /// </summary>
    public interface IKissleApp {
        /// <summary>
        /// The API with which the UI reads and edits the wiki.
        /// </summary>
        IAPI api { get; }

        /// <summary>
        /// Removes the shown page from the list and shows the next one.
        /// </summary>
        void NextPage();

        /// <summary>
        /// Clears the list of pages and fills it again from the UI's page generator.
        /// </summary>
        void ReloadAllPages();

        /// <summary>
        /// Shows a status text.
        /// </summary>
        void SetStatus(string newStatus);

        /// <summary>
        /// Shows a progress; a progress of -1 is unknown, and a maximum of -1 keeps the maximum.
        /// </summary>
        void SetProgress(long newProgress, long newMaximum);

        /// <summary>
        /// Adds the given number of edits to the pending edits.
        /// </summary>
        void IncrementPendingEdits(int number);

        /// <summary>
        /// Counts one pending edit as completed.
        /// </summary>
        void EditCompleted();

        /// <summary>
        /// Resets the pending edits once all of them have completed.
        /// </summary>
        void ClearPendingEdits();

        /// <summary>
        /// Runs an action on the application's thread and waits for it.
        /// </summary>
        void Invoke(MethodInvoker action);

        /// <summary>
        /// Runs an action on the application's thread without waiting for it.
        /// </summary>
        void AsyncInvoke(MethodInvoker action);
    }

    /// <summary>
    /// A user interface with which the user works through a list of pages.
    /// </summary>
    public interface IKissleUI {
        /// <summary>
        /// Attaches the UI to the application that shows it.
        /// </summary>
        void Attach(IKissleApp app);

        /// <summary>
        /// Detaches the UI from its application.
        /// </summary>
        void Detach();

        /// <summary>
        /// Gets the view that shows the page.
        /// </summary>
        UserControl GetArticleView();

        /// <summary>
        /// Gets the view with the actions on the page; see <see cref="HasActionView"/>.
        /// </summary>
        UserControl GetActionView();

        /// <summary>
        /// Whether the UI has an action view.
        /// </summary>
        bool HasActionView { get; }

        /// <summary>
        /// Whether the UI has a list customization menu.
        /// </summary>
        bool IsListGeneratorCustomizable { get; }

        /// <summary>
        /// Gets the items of the list customization menu.
        /// </summary>
        IEnumerable<ToolStripMenuItem> GetListCustomizationMenu();

        /// <summary>
        /// Gets the generator of the pages to work on.
        /// </summary>
        IPageListGenerator GetPageGenerator();

        /// <summary>
        /// Whether the UI has tool strip items of its own.
        /// </summary>
        bool HasToolStripItems { get; }

        /// <summary>
        /// Gets the UI's own tool strip items.
        /// </summary>
        IEnumerable<ToolStripItem> GetToolStripItems();

        /// <summary>
        /// The image of the UI's tool strip button.
        /// </summary>
        Image ToolStripItemImage { get; }

        /// <summary>
        /// The colour of the UI's tool strip button.
        /// </summary>
        Color ToolStripItemColor { get; }

        /// <summary>
        /// Whether the UI takes plugins.
        /// </summary>
        bool AcceptPlugin { get; }

        /// <summary>
        /// The UI's plugin members.
        /// </summary>
        IKissleUIEx UIEx { get; }

        /// <summary>
        /// The smallest size of the UI's views.
        /// </summary>
        Size MinimumUISize { get; }

        /// <summary>
        /// How many pages are listed at first.
        /// </summary>
        int InitialPageCount { get; }

        /// <summary>
        /// How many pages a refill adds.
        /// </summary>
        int ManualRefillCount { get; }

        /// <summary>
        /// Shows the given page.
        /// </summary>
        void GoToPage(Page page);
    }

    /// <summary>
    /// The plugin members of a UI.
    /// </summary>
    public interface IKissleUIEx {
        /// <summary>
        /// The GUID that compatible plugins accept.
        /// </summary>
        Guid PluginCompatibilityGUID { get; }

        /// <summary>
        /// Adds a plugin to the UI.
        /// </summary>
        /// <returns><c>true</c> if the plugin was added.</returns>
        bool AddPlugin(IKisslePlugin plugin);

        /// <summary>
        /// Removes a plugin from the UI.
        /// </summary>
        /// <returns><c>true</c> if the plugin was removed.</returns>
        bool RemovePlugin(IKisslePlugin plugin);
    }

    /// <summary>
    /// A plugin that adds to a UI.
    /// </summary>
    public interface IKisslePlugin {
        /// <summary>
        /// Whether the plugin works with the UI of the given compatibility GUID.
        /// </summary>
        bool IsCompatibleWithUI(Guid uiGuid);

        /// <summary>
        /// The image of the plugin's tool strip button.
        /// </summary>
        Image ToolStripItemImage { get; }

        /// <summary>
        /// The colour of the plugin's tool strip button.
        /// </summary>
        Color ToolStripItemColor { get; }
    }

    /// <summary>
    /// Makes the list of pages to work on.
    /// </summary>
    public interface IPageListGenerator {
        /// <summary>
        /// Gets the pages to work on.
        /// </summary>
        IEnumerable<Page> GetPageListEnumerator();

        /// <summary>
        /// Takes up to <paramref name="count"/> of the pages handed back to the generator, which are listed before new ones.
        /// </summary>
        IList<Page> GetReturnedPages(int count);
    }
}
