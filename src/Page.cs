namespace Kissle
{
    /// <summary>
    /// A page of the wiki.
    /// </summary>
    public class Page
    {
        private readonly IReadAPI api;

        /// <summary>
        /// Initializes a new instance of the <see cref="Page"/> class.
        /// </summary>
        /// <param name="api">The API that reads the page.</param>
        /// <param name="title">The title of the page.</param>
        /// <param name="rcid">The id of the page's creation in the recent changes, or <c>null</c>.</param>
        /// <param name="pageid">The id of the page, or <c>null</c>.</param>
        /// <param name="creator">The user who created the page, or <c>null</c>.</param>
        public Page(IReadAPI api, string title, string rcid, string pageid, string creator)
        {
            this.api = api;
            this.Title = title;
            this.RCID = rcid;
            this.PageID = pageid;
            this.Creator = creator;
        }

        /// <summary>
        /// The title of the page.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// The id of the page's creation in the recent changes, with which it is patrolled.
        /// </summary>
        public string RCID { get; private set; }

        /// <summary>
        /// The id of the page.
        /// </summary>
        public string PageID { get; private set; }

        /// <summary>
        /// The user who created the page.
        /// </summary>
        public string Creator { get; private set; }

        /// <summary>
        /// The newest revision of the page, read from the wiki.
        /// </summary>
        public Revision CurrentRevision
        {
            get { return this.api.GetNewestRevision(this); }
        }

        /// <summary>
        /// Gives the title of the page.
        /// </summary>
        public override string ToString()
        {
            return this.Title;
        }
    }

    /// <summary>
    /// A revision of a page of the wiki.
    /// </summary>
    public class Revision
    {
        private readonly IReadAPI api;

        /// <summary>
        /// Initializes a new instance of the <see cref="Revision"/> class.
        /// </summary>
        public Revision(IReadAPI api, string timestamp, string revid, string user, string comment, int size, bool minor)
        {
            this.api = api;
            this.Timestamp = timestamp;
            this.ID = revid;
            this.User = user;
            this.Comment = comment;
            this.Size = size;
            this.Minor = minor;
        }

        /// <summary>
        /// When the revision was saved, in ISO 8601 form.
        /// </summary>
        public string Timestamp { get; private set; }

        /// <summary>
        /// The id of the revision.
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// The user who saved the revision.
        /// </summary>
        public string User { get; private set; }

        /// <summary>
        /// The edit summary.
        /// </summary>
        public string Comment { get; private set; }

        /// <summary>
        /// The size of the content in bytes.
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// Whether the revision was marked minor.
        /// </summary>
        public bool Minor { get; private set; }

        /// <summary>
        /// The content of the revision, read from the wiki.
        /// </summary>
        public string Text
        {
            get { return this.api.GetRevisionText(this); }
        }
    }
}
