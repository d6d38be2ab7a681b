/*
 * Wraps another reader and forwards each reading call to it unchanged. Since the class implements
 * only IReadAPI, a caller holding it cannot cast it to IAPI to reach the editing, moving,
 * patrolling or deleting members.
 */
using System.Collections.Generic;

namespace Kissle
{
    /// <summary>
    /// Hands an API's reading members on, and nothing else.
    /// </summary>
    public class ReadOnlyAPI : IReadAPI
    {
        /// <summary>
        /// The wrapped reader. No member here adds caching, checks or error handling, so results
        /// and exceptions are exactly the wrapped reader's.
        /// </summary>
        private readonly IReadAPI api;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyAPI"/> class.
        /// </summary>
        /// <param name="api">The API to read through.</param>
        public ReadOnlyAPI(IReadAPI api)
        {
            // The argument is not checked, so a null reader fails only when a member is first
            // called.
            this.api = api;
        }

        public string Query(string QueryString)
        {
            return this.api.Query(QueryString);
        }

        /// <summary>
        /// The callback is handed over as is, so the wrapped reader decides on which thread it
        /// runs.
        /// </summary>
        public void QueryAsync(string QueryString, APICallback callback)
        {
            this.api.QueryAsync(QueryString, callback);
        }

        public Page GetPage(string title)
        {
            return this.api.GetPage(title);
        }

        public Page GetPageByID(string pageid)
        {
            return this.api.GetPageByID(pageid);
        }

        public Revision GetNewestRevision(string title)
        {
            return this.api.GetNewestRevision(title);
        }

        public Revision GetNewestRevision(Page page)
        {
            return this.api.GetNewestRevision(page);
        }

        public void GetNewestRevisionAsync(string title, APIRevisionCallback callback)
        {
            this.api.GetNewestRevisionAsync(title, callback);
        }

        public string GetRevisionText(Revision rev)
        {
            return this.api.GetRevisionText(rev);
        }

        public bool DoesPageExist(Page page)
        {
            return this.api.DoesPageExist(page);
        }

        /// <summary>
        /// The wrapped sequence itself is returned, so iterating it runs the wrapped reader's code.
        /// </summary>
        public IEnumerable<Page> GetPageEnumerator(PageListSource sourceType, object pageListArgs)
        {
            return this.api.GetPageEnumerator(sourceType, pageListArgs);
        }

        public IEnumerable<Revision> GetRevisionEnumerator(Page page)
        {
            return this.api.GetRevisionEnumerator(page);
        }

        public string GetParsedHtml(string wikitext)
        {
            return this.api.GetParsedHtml(wikitext);
        }

        public bool IsUserAdmin
        {
            get { return this.api.IsUserAdmin; }
        }

        public bool IsUserRollback
        {
            get { return this.api.IsUserRollback; }
        }
    }
}
