using System;

namespace Kissle
{
    /// <summary>
    /// Where a list of pages comes from.
    /// </summary>
    public enum PageListSource
    {
        /// <summary>The pages of a category; see <see cref="CategoryPageListArgs"/>.</summary>
        Category,
        /// <summary>The newest pages; see <see cref="NewPagesPageListArgs"/>.</summary>
        NewPages,
        /// <summary>The pages that a page transcludes; see <see cref="TranscludedByPageListArgs"/>.</summary>
        TranscludedBy
    }

    /// <summary>
    /// The arguments of <see cref="PageListSource.Category"/>.
    /// </summary>
    public class CategoryPageListArgs
    {
        /// <summary>The title of the category, with its namespace.</summary>
        public string CategoryName { get; set; }

        /// <summary>The namespace of the listed pages; -1 lists all.</summary>
        public int wpNamespace { get; set; } = -1;
    }

    /// <summary>
    /// The arguments of <see cref="PageListSource.NewPages"/>.
    /// </summary>
    public class NewPagesPageListArgs
    {
        /// <summary>Whether redirects are listed.</summary>
        public bool IncludeRedirects { get; set; }

        /// <summary>Whether patrolled pages are listed.</summary>
        public bool IncludePatrolled { get; set; }

        /// <summary>Whether the list starts from the oldest page; otherwise it starts from the newest page older than <see cref="StartDelay"/>.</summary>
        public bool StartFromOlder { get; set; }

        /// <summary>How old a page must be before it is listed, when the list does not start from the oldest page.</summary>
        public TimeSpan StartDelay { get; set; }
    }

    /// <summary>
    /// The arguments of <see cref="PageListSource.TranscludedBy"/>.
    /// </summary>
    public class TranscludedByPageListArgs
    {
        /// <summary>The title of the page whose transcluded pages are listed.</summary>
        public string PageName { get; set; }

        /// <summary>The namespace of the listed pages; -1 lists all.</summary>
        public int wpNamespace { get; set; } = -1;
    }

    /// <summary>
    /// How an edit changes the text of a page.
    /// </summary>
    public enum EditType
    {
        /// <summary>The text is added at the end.</summary>
        Append,
        /// <summary>The text is added at the start.</summary>
        Prepend,
        /// <summary>The text replaces the whole page.</summary>
        Replace
    }

    /// <summary>Receives the answer of an asynchronous query.</summary>
    public delegate void APICallback(string response);

    /// <summary>Receives a revision read asynchronously.</summary>
    public delegate void APIRevisionCallback(Revision revision);

    /// <summary>Receives the new revision id of an asynchronous edit, or <c>null</c>.</summary>
    public delegate void EditCallback(string revid);

    /// <summary>Receives the moved page of an asynchronous move, or <c>null</c>.</summary>
    public delegate void MoveCallback(Page page);

    /// <summary>Receives whether an asynchronous patrol succeeded.</summary>
    public delegate void PatrolCallback(bool success);

    /// <summary>Receives whether an asynchronous deletion succeeded.</summary>
    public delegate void DeleteCallback(bool success);

    /// <summary>
    /// The data of <see cref="IAPI.EditCompleted"/>.
    /// </summary>
    public class EditCompletedEventArgs : EventArgs
    {
        public EditCompletedEventArgs(Page page, string summary, string revid, string response)
        {
            this.Page = page;
            this.Summary = summary;
            this.RevID = revid;
            this.Response = response;
        }

        /// <summary>The edited page.</summary>
        public Page Page { get; private set; }

        /// <summary>The summary sent, with its tag.</summary>
        public string Summary { get; private set; }

        /// <summary>The new revision id, or <c>null</c> if the edit failed.</summary>
        public string RevID { get; private set; }

        /// <summary>The wiki's answer.</summary>
        public string Response { get; private set; }
    }

    /// <summary>
    /// The data of <see cref="IAPI.MoveCompleted"/>.
    /// </summary>
    public class MoveCompletedEventArgs : EventArgs
    {
        public MoveCompletedEventArgs(Page page, string reason, Page newPage, string response)
        {
            this.Page = page;
            this.Reason = reason;
            this.NewPage = newPage;
            this.Response = response;
        }

        /// <summary>The page as it was before the move.</summary>
        public Page Page { get; private set; }

        /// <summary>The reason given.</summary>
        public string Reason { get; private set; }

        /// <summary>The moved page, or <c>null</c> if the move failed.</summary>
        public Page NewPage { get; private set; }

        /// <summary>The wiki's answer.</summary>
        public string Response { get; private set; }
    }

    /// <summary>
    /// The data of <see cref="IAPI.PatrolCompleted"/>.
    /// </summary>
    public class PatrolCompletedEventArgs : EventArgs
    {
        public PatrolCompletedEventArgs(Page page, bool success, string response)
        {
            this.Page = page;
            this.Success = success;
            this.Response = response;
        }

        /// <summary>The patrolled page.</summary>
        public Page Page { get; private set; }

        /// <summary>Whether the patrol succeeded.</summary>
        public bool Success { get; private set; }

        /// <summary>The wiki's answer.</summary>
        public string Response { get; private set; }
    }

    /// <summary>
    /// The data of <see cref="IAPI.DeleteCompleted"/>.
    /// </summary>
    public class DeleteCompletedEventArgs : EventArgs
    {
        public DeleteCompletedEventArgs(Page page, string reason, bool success, string response)
        {
            this.Page = page;
            this.Reason = reason;
            this.Success = success;
            this.Response = response;
        }

        /// <summary>The deleted page.</summary>
        public Page Page { get; private set; }

        /// <summary>The reason given.</summary>
        public string Reason { get; private set; }

        /// <summary>Whether the deletion succeeded.</summary>
        public bool Success { get; private set; }

        /// <summary>The wiki's answer.</summary>
        public string Response { get; private set; }
    }
}
