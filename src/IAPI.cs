using System;
using System.Collections.Generic;

namespace Kissle
{
    /// <summary>
    /// Reads the wiki through its API.
    /// </summary>
    public interface IReadAPI
    {
        /// <summary>
        /// Makes a query to the API with the given parameters string.
        /// </summary>
        string Query(string QueryString);

        /// <summary>
        /// Makes a query on a pool thread and hands the answer to the callback.
        /// </summary>
        void QueryAsync(string QueryString, APICallback callback);

        /// <summary>
        /// Gets the page of the given title.
        /// </summary>
        Page GetPage(string title);

        /// <summary>
        /// Gets the page of the given page id.
        /// </summary>
        Page GetPageByID(string pageid);

        /// <summary>
        /// Gets the newest revision of the page of the given title.
        /// </summary>
        Revision GetNewestRevision(string title);

        /// <summary>
        /// Gets the newest revision of the given page.
        /// </summary>
        Revision GetNewestRevision(Page page);

        /// <summary>
        /// Gets the newest revision on a pool thread and hands it to the callback.
        /// </summary>
        void GetNewestRevisionAsync(string title, APIRevisionCallback callback);

        /// <summary>
        /// Gets the content of the given revision.
        /// </summary>
        string GetRevisionText(Revision rev);

        /// <summary>
        /// Whether the given page exists.
        /// </summary>
        bool DoesPageExist(Page page);

        /// <summary>
        /// Lists the pages of the given source.
        /// </summary>
        IEnumerable<Page> GetPageEnumerator(PageListSource sourceType, object pageListArgs);

        /// <summary>
        /// Lists the revisions of the given page, newest first.
        /// </summary>
        IEnumerable<Revision> GetRevisionEnumerator(Page page);

        /// <summary>
        /// Gets the HTML parsed output of the given wikitext.
        /// </summary>
        string GetParsedHtml(string wikitext);

        /// <summary>
        /// Whether the user is an administrator.
        /// </summary>
        bool IsUserAdmin { get; }

        /// <summary>
        /// Whether the user is a rollbacker.
        /// </summary>
        bool IsUserRollback { get; }
    }

    /// <summary>
    /// Reads and edits the wiki through its API.
    /// </summary>
    public interface IAPI : IReadAPI
    {
        /// <summary>
        /// Edits the page of the given title; see <see cref="EditPage(Page, string, string, EditType, string, bool, bool?)"/>.
        /// </summary>
        string EditPage(string title, string newText, string summary, EditType type, string timestamp, bool noCreate, bool? markMinor);

        /// <summary>
        /// Edits the page of the given title, leaving the minor flag to the wiki.
        /// </summary>
        string EditPage(string title, string newText, string summary, EditType type, string timestamp, bool noCreate);

        /// <summary>
        /// Edits the given page, leaving the minor flag to the wiki.
        /// </summary>
        string EditPage(Page p, string newText, string summary, EditType type, string timestamp, bool noCreate);

        /// <summary>
        /// Edits the given page.
        /// </summary>
        /// <returns>The new revision id, or <c>null</c> if the edit failed.</returns>
        string EditPage(Page p, string newText, string summary, EditType type, string timestamp, bool noCreate, bool? markMinor);

        /// <summary>
        /// Edits the given page on a pool thread.
        /// </summary>
        void EditPageAsync(Page p, string newText, string summary, EditType type, string timestamp, bool noCreate, bool? markMinor, EditCallback callback);

        /// <summary>
        /// Edits the page of the given title on a pool thread.
        /// </summary>
        void EditPageAsync(string title, string newText, string summary, EditType type, string timestamp, bool noCreate, bool? markMinor, EditCallback callback);

        /// <summary>
        /// Raised when an edit has been answered.
        /// </summary>
        event EventHandler<EditCompletedEventArgs> EditCompleted;

        /// <summary>
        /// Raised when a move has been answered.
        /// </summary>
        event EventHandler<MoveCompletedEventArgs> MoveCompleted;

        /// <summary>
        /// Moves the page of the given title.
        /// </summary>
        Page MovePage(string title, string newTitle, string reason, bool movetalk, bool noredirect);

        /// <summary>
        /// Moves the given page.
        /// </summary>
        /// <returns>The moved page, or <c>null</c> if the move failed.</returns>
        Page MovePage(Page p, string newTitle, string reason, bool movetalk, bool noredirect);

        /// <summary>
        /// Moves the page of the given title on a pool thread.
        /// </summary>
        void MovePageAsync(string title, string newTitle, string reason, bool movetalk, bool noredirect, MoveCallback callback);

        /// <summary>
        /// Moves the given page on a pool thread.
        /// </summary>
        void MovePageAsync(Page p, string newTitle, string reason, bool movetalk, bool noredirect, MoveCallback callback);

        /// <summary>
        /// Marks a page as patrolled.
        /// </summary>
        bool PatrolPage(Page p);

        /// <summary>
        /// Marks a page as patrolled on a pool thread.
        /// </summary>
        void PatrolPageAsync(Page p, PatrolCallback callback);

        /// <summary>
        /// Raised when a patrol has been answered.
        /// </summary>
        event EventHandler<PatrolCompletedEventArgs> PatrolCompleted;

        /// <summary>
        /// Deletes a page; only administrators may.
        /// </summary>
        bool DeletePage(Page page, string reason);

        /// <summary>
        /// Deletes a page on a pool thread.
        /// </summary>
        void DeletePageAsync(Page page, string reason, DeleteCallback callback);

        /// <summary>
        /// Raised when a deletion has been answered.
        /// </summary>
        event EventHandler<DeleteCompletedEventArgs> DeleteCompleted;

        /// <summary>
        /// Logs the user in.
        /// </summary>
        bool Login();

        /// <summary>
        /// Gets an API that can read the wiki but not write it.
        /// </summary>
        IReadAPI ToReadOnly();
    }
}
