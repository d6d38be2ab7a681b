/*
 * Wraps a wiki's web API behind the API class. Every call goes through MakeAPIRequest, which sends
 * a GET or POST with one shared cookie container and returns the raw XML reply, and each public
 * method reads that XML with XPath to build Page or Revision objects, booleans or strings. The
 * list methods are lazy iterators that follow query-continue values batch by batch, so a request
 * is sent only when the caller reaches the next batch. Edit, move, patrol and delete first refresh
 * a cached edit or patrol token, logging in again when the token comes back too short, then post
 * the action and raise a completion event. Each Async variant runs the matching synchronous call
 * on the thread pool and passes its result to a callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Xml.XPath;
using Kissle;
using System.Threading;

namespace Kissle
{
    /// <summary>
    /// One instance holds the login details, cookie container, cached tokens and cached group flags
    /// that all of its calls share, and the Async methods reach that same state from pool threads.
    /// </summary>
    public class API : IAPI
    {
        /// <summary>
        /// Makes a query to the API with the given parameters string.
        /// </summary>
        /// <param name="QueryString"></param>
        /// <returns></returns>
        public string Query(string QueryString)
        {
            // Sends the parameters as the GET query with no post body; MakeAPIRequest moves them
            // into a POST body once they reach 255 characters.
            return this.MakeAPIRequest("query", QueryString, null);
        }

        public void QueryAsync(string QueryString, APICallback callback)
        {
            // The callback runs on the pool thread, and nothing here catches an exception thrown
            // by Query.
            ThreadPool.QueueUserWorkItem(delegate
            {
                callback(this.Query(QueryString));
            });
        }

        public Page GetPage(string title)
        {
            // Spaces in the title become underscores before URL-encoding. With rvdir=newer and
            // rvlimit=1 the single revision returned is the first one, so the user read below is
            // the user who made that first revision.
            string str = this.Query("titles=" + HttpUtility.UrlEncode(title.Replace(' ', '_')) + "&prop=info|revisions&rvprop=user&rvdir=newer&rvlimit=1");
            XPathDocument doc = new XPathDocument(new StringReader(str));
            XPathNavigator nav = doc.CreateNavigator();
            // XPath string() of an absent attribute yields an empty string, so a missing page
            // gives an empty page id and user rather than null; the rcid slot is always null here.
            return new Page(this, title, null, nav.Evaluate("string(//@pageid)") as string, nav.Evaluate("string(//@user)") as string);
        }

        public Page GetPageByID(string pageid)
        {
            // The page id is put into the query without URL-encoding.
            string str = this.Query("pageids=" + pageid + "&prop=info|revisions&rvprop=user&rvdir=newer&rvlimit=1");
            XPathDocument doc = new XPathDocument(new StringReader(str));
            XPathNavigator nav = doc.CreateNavigator();
            // The title comes from the response because the caller only supplied the id.
            return new Page(this, nav.Evaluate("string(//@title)") as string, null, nav.Evaluate("string(//@pageid)") as string, nav.Evaluate("string(//@user)") as string);
        }

        public Revision GetNewestRevision(string title)
        {
            // No rvdir is given, so the API lists newest first and rvlimit=1 returns the newest
            // revision.
            string str = this.Query("titles=" + HttpUtility.UrlEncode(title.Replace(' ', '_')) + "&prop=revisions&rvprop=ids|flags|timestamp|user|comment|size&rvlimit=1");
            XPathDocument doc = new XPathDocument(new StringReader(str));
            XPathNavigator nav = doc.CreateNavigator();
            int size;
            // TryParse leaves size at 0 when the attribute is absent or not a number.
            int.TryParse(nav.Evaluate("string(//@size)") as string, out size);
            // Minor is true when a minor attribute exists at all, whatever its value.
            return new Revision(this, nav.Evaluate("string(//@timestamp)") as string, nav.Evaluate("string(//@revid)") as string, nav.Evaluate("string(//@user)") as string, nav.Evaluate("string(//@comment)") as string, size, (bool)nav.Evaluate("boolean(//@minor)"));
        }

        public Revision GetNewestRevision(Page page)
        {
            return this.GetNewestRevision(page.Title);
        }

        public string GetRevisionText(Revision rev)
        {
            // With rvprop=content the revision's wikitext is the text of the rev element.
            string str = this.Query("revids=" + rev.ID + "&prop=revisions&rvprop=content");
            XPathDocument doc = new XPathDocument(new StringReader(str));
            XPathNavigator nav = doc.CreateNavigator();
            // Returns the text of the first rev element, or an empty string when the response has
            // none.
            return nav.Evaluate("string(//rev)") as string;
        }

        public void GetNewestRevisionAsync(string title, APIRevisionCallback callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                callback(this.GetNewestRevision(title));
            });
        }

        public bool DoesPageExist(Page page)
        {
            // The lookup goes by PageID only, so the Page must carry an id for the answer to mean
            // anything.
            string str = this.Query("prop=info&pageids=" + page.PageID);
            XPathDocument doc = new XPathDocument(new StringReader(str));
            XPathNavigator nav = doc.CreateNavigator();
            // True when some page element in the result lacks the missing attribute.
            return (bool)nav.Evaluate("boolean(//pages/page[not(@missing)])");
        }

        /// <summary>
        /// The args object is cast with as, so an args object of the wrong type becomes null and
        /// the chosen enumerator yields nothing; an unlisted source returns null rather than an
        /// empty sequence.
        /// </summary>
        public IEnumerable<Page> GetPageEnumerator(PageListSource sourceType, object pageListArgs)
        {
            switch (sourceType)
            {
                case PageListSource.Category:
                    return this.GetCategoryMembersEnumerator(pageListArgs as CategoryPageListArgs);
                case PageListSource.NewPages:
                    return this.GetNewPagesEnumerator(pageListArgs as NewPagesPageListArgs);
                case PageListSource.TranscludedBy:
                    return this.GetTranscludedPagesEnumerator(pageListArgs as TranscludedByPageListArgs);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Being an iterator, nothing runs and no request is sent until enumeration starts; each
        /// further request is sent only when the previous batch of up to 50 has been consumed.
        /// </summary>
        private IEnumerable<Page> GetCategoryMembersEnumerator(CategoryPageListArgs args)
        {
            string next;
            if (args != null)
            {
                string baseQuery = "list=categorymembers&cmsort=timestamp&cmdir=asc&cmlimit=50&cmtitle=" + HttpUtility.UrlEncode(args.CategoryName);
                // A namespace of -1 means no namespace filter is added.
                if (args.wpNamespace != -1)
                    baseQuery += "&cmnamespace=" + args.wpNamespace;
                next = null;
                do
                {
                    string query = baseQuery;
                    if (next != null)
                        query += "&cmstart=" + HttpUtility.UrlEncode(next);
                    string str = this.Query(query);
                    XPathDocument doc = new XPathDocument(new StringReader(str));
                    XPathNavigator nav = doc.CreateNavigator();
                    // The continuation value is read before this batch is yielded, so it is ready
                    // when the caller asks for more.
                    if ((bool)nav.Evaluate("boolean(//query-continue)"))
                        next = (string)nav.Evaluate("string(//@cmstart)");
                    else
                        next = null;
                    // Each cm element is one category member; only its title and page id are kept.
                    XPathNodeIterator iterator = (XPathNodeIterator)nav.Evaluate("//cm");
                    foreach (XPathNavigator xml in iterator)
                    {
                        string title = xml.GetAttribute("title", "");
                        string id = xml.GetAttribute("pageid", "");
                        yield return new Page(this, title, null, id, null);
                    }
                }
                while (!string.IsNullOrEmpty(next));
            }
        }

        /// <summary>
        /// Lists page creations in namespace 0, either walking forward once from the oldest entry
        /// or, in the other mode, polling without end within a window that trails the current time
        /// by StartDelay.
        /// </summary>
        private IEnumerable<Page> GetNewPagesEnumerator(NewPagesPageListArgs args)
        {
            string next;
            if (args != null)
            {
                string baseQuery = "list=recentchanges&rcnamespace=0&rctype=new&rcprop=title|timestamp|ids|user&rclimit=50";
                // An rcshow filter is added only when something is excluded. Example:
                // IncludePatrolled false and IncludeRedirects true gives "&rcshow=!patrolled|",
                // trimmed to "&rcshow=!patrolled"; both false gives
                // "&rcshow=!patrolled|!redirect".
                if (!(args.IncludeRedirects && args.IncludePatrolled))
                {
                    baseQuery += "&rcshow=";
                    baseQuery += args.IncludePatrolled ? "" : "!patrolled|";
                    baseQuery += args.IncludeRedirects ? "" : "!redirect";
                    baseQuery = baseQuery.TrimEnd(new char[] { '|' });
                }
                next = null;
                // Oldest-first mode: requests run forward in time and the loop ends after the
                // batch that carries no rcstart continuation.
                if (args.StartFromOlder)
                {
                    baseQuery += "&rcdir=newer";
                    while (true)
                    {
                        string query = baseQuery;
                        if (next != null)
                            query += "&rcstart=" + HttpUtility.UrlEncode(next);
                        string str = this.Query(query);
                        XPathDocument doc = new XPathDocument(new StringReader(str));
                        XPathNavigator nav = doc.CreateNavigator();
                        // Only a continuation that carries an rcstart attribute counts; any other
                        // continuation ends the walk.
                        if ((bool)nav.Evaluate("boolean(//query-continue//@rcstart)"))
                            next = (string)nav.Evaluate("string(//@rcstart)");
                        else
                            next = null;
                        XPathNodeIterator iterator = (XPathNodeIterator)nav.Evaluate("//rc");
                        foreach (XPathNavigator xml in iterator)
                        {
                            string title = xml.GetAttribute("title", "");
                            string rcid = xml.GetAttribute("rcid", "");
                            string id = xml.GetAttribute("pageid", "");
                            string creator = xml.GetAttribute("user", "");
   
                            // Each listed page gets its own prop=info request by page id, because
                            // the recent-changes entry shows the page as it was created, not as it
                            // is now.
                            str = this.Query("prop=info&pageids=" + id);
                            doc = new XPathDocument(new StringReader(str));
                            nav = doc.CreateNavigator();
                            // With IncludeRedirects false the test becomes
                            // boolean(//pages/page[not(@missing or @redirect)]), dropping pages
                            // that are now gone or now redirects; with it true only gone pages are
                            // dropped.
                            if ((bool)nav.Evaluate("boolean(//pages/page[not(@missing" + (args.IncludeRedirects ? "" : " or @redirect") + ")])"))
                                yield return new Page(this, title, rcid, id, creator);

                        }
                        // A null cursor means the batch just yielded was the last one.
                        if (next == null)
                            break;

                    }
                }
                else
                {
                    // Polling mode keeps two cursors: firstElementOrLater moves forward toward the
                    // trailing edge, and next moves backward from the first edge into older
                    // entries until it becomes the "END" marker.
                    string firstElementOrLater = null;
                    while (true)
                    {
                        // Entries newer than now minus StartDelay are outside the window, so a
                        // page is reported only once it is at least StartDelay old; the "s" format
                        // gives yyyy-MM-ddTHH:mm:ss, to which Z is added.
                        string delayEnd = (DateTime.UtcNow - args.StartDelay).ToString("s") + "Z"; // Timestamp in UTC iso8601 zulu format
                        // The first pass has no forward cursor yet, so it skips the forward query
                        // and only records the current edge.
                        if (firstElementOrLater != null)
                        {
                            // The forward query lists oldest first from the cursor up to the
                            // current edge.
                            string query2 = baseQuery + "&rcdir=newer&rcstart=" + HttpUtility.UrlEncode(firstElementOrLater) + "&rcend=" + HttpUtility.UrlEncode(delayEnd);
                            string str = this.Query(query2);
                            XPathDocument doc = new XPathDocument(new StringReader(str));
                            XPathNavigator nav = doc.CreateNavigator();
                            XPathNodeIterator iterator = (XPathNodeIterator)nav.Evaluate("//rc");
                            // Without a continuation the next forward query starts at this pass's
                            // edge, so the window moves on with the clock.
                            if ((bool)nav.Evaluate("boolean(//query-continue//@rcstart)"))
                                firstElementOrLater = (string)nav.Evaluate("string(//@rcstart)");
                            else
                                firstElementOrLater = delayEnd;

                            // The loop stops only when a forward batch comes back empty after the
                            // backward scan has reached "END"; until then it keeps polling.
                            if (iterator.Count != 0 || next != "END")
                            {
                                foreach (XPathNavigator xml in iterator)
                                {
                                    string title = xml.GetAttribute("title", "");
                                    string rcid = xml.GetAttribute("rcid", "");
                                    string id = xml.GetAttribute("pageid", "");
                                    string creator = xml.GetAttribute("user", "");

                                    str = this.Query("prop=info&pageids=" + id);
                                    doc = new XPathDocument(new StringReader(str));
                                    nav = doc.CreateNavigator();
                                    if ((bool)nav.Evaluate("boolean(//pages/page[not(@missing" + (args.IncludeRedirects ? "" : " or @redirect") + ")])"))
                                        yield return new Page(this, title, rcid, id, creator);

                                }
                            }
                            else
                                break;
                        }
                        else
                            firstElementOrLater = delayEnd;
                        // The backward query lists newest first, from the edge or from the last
                        // backward continuation.
                        string query = baseQuery + "&rcdir=older&rcstart=";
                        // The "END" marker means the backward scan is finished, and no more
                        // backward requests are sent.
                        if (next != "END")
                        {

                            // The first backward request starts at the same edge the forward
                            // cursor began at.
                            if (next == null)
                                query += HttpUtility.UrlEncode(delayEnd);
                            else
                                query += HttpUtility.UrlEncode(next);
                            string str = this.Query(query);
                            XPathDocument doc = new XPathDocument(new StringReader(str));
                            XPathNavigator nav = doc.CreateNavigator();
                            XPathNodeIterator iterator = (XPathNodeIterator)nav.Evaluate("//rc");
                            // When no rcstart continuation comes back, the backward cursor becomes
                            // "END".
                            if ((bool)nav.Evaluate("boolean(//query-continue//@rcstart)"))
                                next = (string)nav.Evaluate("string(//@rcstart)");
                            else
                                next = "END";
                            foreach (XPathNavigator xml in iterator)
                            {
                                string title = xml.GetAttribute("title", "");
                                string rcid = xml.GetAttribute("rcid", "");
                                string id = xml.GetAttribute("pageid", "");
                                string creator = xml.GetAttribute("user", "");
   
                                str = this.Query("prop=info&pageids=" + id);
                                doc = new XPathDocument(new StringReader(str));
                                nav = doc.CreateNavigator();
                                if ((bool)nav.Evaluate("boolean(//pages/page[not(@missing" + (args.IncludeRedirects ? "" : " or @redirect") + ")])"))
                                    yield return new Page(this, title, rcid, id, creator);

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the named page to the templates generator with prop=info; each page element in
        /// the result becomes a Page carrying only its title and id.
        /// </summary>
        private IEnumerable<Page> GetTranscludedPagesEnumerator(TranscludedByPageListArgs args)
        {
            string next;
            if (args != null)
            {
                string baseQuery = "generator=templates&gtllimit=50&prop=info&titles=" + HttpUtility.UrlEncode(args.PageName);
                // A namespace of -1 means no namespace filter is added.
                if (args.wpNamespace != -1)
                    baseQuery += "&gtlnamespace=" + args.wpNamespace;
                next = null;
                do
                {
                    string query = baseQuery;
                    if (next != null)
                        query += "&gtlcontinue=" + HttpUtility.UrlEncode(next);
                    string str = this.Query(query);
                    XPathDocument doc = new XPathDocument(new StringReader(str));
                    XPathNavigator nav = doc.CreateNavigator();
                    // An empty gtlcontinue value ends the loop just as a missing one does, because
                    // of the IsNullOrEmpty test.
                    if ((bool)nav.Evaluate("boolean(//query-continue)"))
                        next = (string)nav.Evaluate("string(//@gtlcontinue)");
                    else
                        next = null;
                    XPathNodeIterator iterator = (XPathNodeIterator)nav.Evaluate("//page");
                    foreach (XPathNavigator xml in iterator)
                    {
                        string title = xml.GetAttribute("title", "");
                        string id = xml.GetAttribute("pageid", "");
                        yield return new Page(this, title, null, id, null);
                    }
                }
                while (!string.IsNullOrEmpty(next));
            }
        }

        /// <summary>
        /// Lazily lists a page's revisions in batches of 50 in the API's default order, newest
        /// first, one request per batch.
        /// </summary>
        public IEnumerable<Revision> GetRevisionEnumerator(Page page)
        {   
            string start = null;
            string baseQuery = "prop=revisions&rvprop=ids|flags|timestamp|user|comment|size&rvlimit=50&pageids=" + page.PageID;
            do
            {
                string query = baseQuery;
                // Continuation uses the rvstartid returned by query-continue. The loop ends when
                // no continuation with an rvstartid is present.
                if (start != null)
                    query += "&rvstartid=" + start;
                string str = this.Query(query);
                XPathDocument doc = new XPathDocument(new StringReader(str));
                XPathNavigator nav = doc.CreateNavigator();
                if ((bool)nav.Evaluate("boolean(//query-continue//@rvstartid)"))
                    start = (string)nav.Evaluate("string(//@rvstartid)");
                else
                    start = null;
                XPathNodeIterator iterator = (XPathNodeIterator)nav.Evaluate("//rev");
                foreach (XPathNavigator xml in iterator)
                {
                    // The XPath here is relative to this rev element, so each revision's minor
                    // flag is read from its own attributes.
                    bool minor = (bool)xml.Evaluate("boolean(@minor)");
                    int size;
                    // Size stays 0 when the attribute is absent or not a number.
                    int.TryParse(xml.GetAttribute("size", ""), out size);
                    string timestamp = xml.GetAttribute("timestamp", "");
                    string user = xml.GetAttribute("user", "");
                    string revID = xml.GetAttribute("revid", "");
                    string comment = xml.GetAttribute("comment", "");
                    yield return new Revision(this, timestamp, revID, user, comment, size, minor);
                }
            }
            while (start != null);
        }

        #region Misc API querying

        /// <summary>
        /// Gets the HTML parsed output of the given wikitext.
        /// </summary>
        /// <param name="wikitext">Wikitext to be parsed.</param>
        /// <returns></returns>
        public string GetParsedHtml(string wikitext)
        {
            // The wikitext goes in the POST body; pst asks the server for a pre-save transform
            // before parsing, and the HTML comes back in the text element.
            string str = this.MakeAPIRequest("parse", null, "text=" + HttpUtility.UrlEncode(wikitext) + "&pst&prop=text");
            XPathDocument doc = new XPathDocument(new StringReader(str));
            XPathNavigator nav = doc.CreateNavigator();
            return nav.Evaluate("string(//text)") as string;
        }

        #endregion

        #region Editing
        #region Page Edit

        /// <summary>
        /// Edits a page.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="newText"></param>
        /// <param name="summary"></param>
        /// <param name="type"></param>
        /// <param name="timestamp"></param>
        /// <param name="noCreate"></param>
        /// <returns></returns>
        public string EditPage(string title, string newText, string summary, EditType type, string timestamp, bool noCreate, bool? markMinor)
        {
            // Wraps the title in a Page that has no ids; the editing overload reads only its Title
            // and passes it on in the event.
            return this.EditPage(new Page(this, title, null, null, null), newText, summary, type, timestamp, noCreate, markMinor);
        }

        /// <summary>
        /// Edits a page.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="newText"></param>
        /// <param name="summary"></param>
        /// <param name="type"></param>
        /// <param name="timestamp"></param>
        /// <param name="noCreate"></param>
        /// <returns></returns>
        public string EditPage(string title, string newText, string summary, EditType type, string timestamp, bool noCreate)
        {
            return this.EditPage(new Page(this, title, null, null, null), newText, summary, type, timestamp, noCreate, null);
        }

        public string EditPage(Page p, string newText, string summary, EditType type, string timestamp, bool noCreate)
        {
            return this.EditPage(p, newText, summary, type, timestamp, noCreate, null);
        }

        /// <summary>
        /// Edits a page.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="newText"></param>
        /// <param name="summary"></param>
        /// <param name="type"></param>
        /// <param name="timestamp"></param>
        /// <param name="noCreate"></param>
        /// <returns></returns>
        public string EditPage(Page p, string newText, string summary, EditType type, string timestamp, bool noCreate, bool? markMinor)
        {
            // The token is refreshed first because it goes into the post body below; this can log
            // in again or throw APILoggedOutException.
            this.UpdateEditToken(p.Title);
            // The suffix is added to every summary, and the changed summary is also what the
            // EditCompleted event carries.
            summary += " ([[WP:KSL|KSL]])";
            string post = "title=" + HttpUtility.UrlEncode(p.Title);
            // Append and Prepend add text to the existing page; any other EditType replaces the
            // whole page text.
            if (type == EditType.Append)
                post += "&appendtext=" + HttpUtility.UrlEncode(newText);
            else if (type == EditType.Prepend)
                post += "&prependtext=" + HttpUtility.UrlEncode(newText);
            else
                post += "&text=" + HttpUtility.UrlEncode(newText);

            post += "&summary=" + HttpUtility.UrlEncode(summary);
            if (!String.IsNullOrEmpty(timestamp))
                post += "&basetimestamp=" + HttpUtility.UrlEncode(timestamp);
            // A null markMinor sends neither flag, leaving the choice to the server.
            if (markMinor == true)
                post += "&minor=1";
            else if (markMinor == false)
                post += "&notminor=1";
            post += "&token=" + HttpUtility.UrlEncode(this.EditToken);

            if (noCreate)
                post += "&nocreate=1";
            string str = this.MakeAPIRequest("edit", null, post);
            string revid;
            // A result other than Success gives null; a success reply with no newrevid attribute
            // gives an empty string, because GetXmlAttribute returns "" for a missing attribute.
            if (this.GetXmlAttribute(str, "result") != "Success")
                revid = null;
            else
                revid = this.GetXmlAttribute(str, "newrevid");
            // The event is raised on whichever thread ran the edit, which for EditPageAsync is a
            // pool thread.
            if (EditCompleted != null)
                EditCompleted(this, new EditCompletedEventArgs(p, summary, revid, str));
            return revid;
        }

        /// <summary>
        /// Edits a page asynchronously.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="newText"></param>
        /// <param name="summary"></param>
        /// <param name="type"></param>
        /// <param name="timestamp"></param>
        /// <param name="noCreate"></param>
        /// <param name="callback"></param>
        public void EditPageAsync(Page p, string newText, string summary, EditType type, string timestamp, bool noCreate, bool? markMinor, EditCallback callback)
        {
            // The callback runs on the pool thread after the EditCompleted event has been raised.
            ThreadPool.QueueUserWorkItem(delegate
            {
                string revid = this.EditPage(p, newText, summary, type, timestamp, noCreate, markMinor);
                if (callback != null)
                    callback(revid);
            });
        }


        public void EditPageAsync(string title, string newText, string summary, EditType type, string timestamp, bool noCreate, bool? markMinor, EditCallback callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                string revid = this.EditPage(title, newText, summary, type, timestamp, noCreate, markMinor);
                if (callback != null)
                    callback(revid);
            });
        }

        public event EventHandler<EditCompletedEventArgs> EditCompleted;
        #endregion
        #region Page Move

        public event EventHandler<MoveCompletedEventArgs> MoveCompleted;
        /// <summary>
        /// Wraps the old title in a Page with no ids before moving it.
        /// </summary>
        public Page MovePage(string title, string newTitle, string reason, bool movetalk, bool noredirect)
        {
            return this.MovePage(new Page(this, title, null, null, null), newTitle, reason, movetalk, noredirect);
        }

        public Page MovePage(Page p, string newTitle, string reason, bool movetalk, bool noredirect)
        {
            // The move is authorised with the same cached edit token used for edits.
            this.UpdateEditToken(p.Title);
            string post = "from=" + HttpUtility.UrlEncode(p.Title) + 
                            "&to=" + HttpUtility.UrlEncode(newTitle) + 
                            "&reason=" + HttpUtility.UrlEncode(reason) + 
                            "&token=" + HttpUtility.UrlEncode(this.EditToken);
            // These flags are sent as bare names without a value.
            if (movetalk)
                post += "&movetalk";
            if (noredirect)
                post += "&noredirect";
            string str = this.MakeAPIRequest("move", null, post);
            XPathDocument doc = new XPathDocument(new StringReader(str));
            XPathNavigator nav = doc.CreateNavigator();
            Page newPage;
            // A move element in the reply counts as success; the new Page then costs one more
            // query by the new title, and on failure the result is null.
            if ((bool)nav.Evaluate("boolean(//move)"))
                newPage = this.GetPage(newTitle);
            else
                newPage = null;
            MoveCompletedEventArgs args = new MoveCompletedEventArgs(p, reason, newPage, str);
            if (MoveCompleted != null)
                MoveCompleted(this, args);
            return newPage;
        }

        public void MovePageAsync(string title, string newTitle, string reason, bool movetalk, bool noredirect, MoveCallback callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                Page page = this.MovePage(title, newTitle, reason, movetalk, noredirect);
                if (callback != null)
                    callback(page);
            });
        }

        public void MovePageAsync(Page p, string newTitle, string reason, bool movetalk, bool noredirect, MoveCallback callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                Page newPage = this.MovePage(p, newTitle, reason, movetalk, noredirect);
                if (callback != null)
                    callback(newPage);
            });
        }

        #endregion


        #region Newpage patrol
        /// <summary>
        /// Marks a page as patrolled.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool PatrolPage(Page p)
        {
            // The patrol token has its own cache and timestamp, separate from the edit token.
            this.UpdatePatrolToken();
            // The page's RCID goes into the post without encoding.
            string post = "rcid=" + p.RCID + "&token=" + HttpUtility.UrlEncode(this.PatrolToken);
            string str = this.MakeAPIRequest("patrol", null, post);
            XPathDocument doc = new XPathDocument(new StringReader(str));
            XPathNavigator nav = doc.CreateNavigator();
            // Success means the reply contains a patrol element.
            bool success = (bool)nav.Evaluate("boolean(//patrol)");
            if (PatrolCompleted != null)
                PatrolCompleted(this, new PatrolCompletedEventArgs(p, success, str));
            return success;
        }

        public void PatrolPageAsync(Page p, PatrolCallback callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                bool success = this.PatrolPage(p);
                if (callback != null)
                    callback(success);
            });
        }

        public event EventHandler<PatrolCompletedEventArgs> PatrolCompleted;
        #endregion

        #region Page Delete
        public bool DeletePage(Page page, string reason)
        {
            // Without the sysop group the method returns false without sending a delete request;
            // the first check costs one userinfo query.
            if (!this.IsUserAdmin)
                return false;
            this.UpdateEditToken(page);
            string post = "title=" + HttpUtility.UrlEncode(page.Title) + 
                            "&reason=" + HttpUtility.UrlEncode(reason) + 
                            "&token=" + HttpUtility.UrlEncode(this.EditToken);
            string str = this.MakeAPIRequest("delete", null, post);
            XPathDocument doc = new XPathDocument(new StringReader(str));
            XPathNavigator nav = doc.CreateNavigator();
            // Success means the reply contains a delete element.
            bool success = (bool)nav.Evaluate("boolean(//delete)");
            if (DeleteCompleted != null)
                DeleteCompleted(this, new DeleteCompletedEventArgs(page, reason, success, str));
            return success;
        }

        public void DeletePageAsync(Page page, string reason, DeleteCallback callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                bool success = this.DeletePage(page, reason);
                if (callback != null)
                    callback(success);
            });
        }

        public event EventHandler<DeleteCompletedEventArgs> DeleteCompleted;

        #endregion
        #endregion
        #region Public functions/properties

        /// <summary>
        /// Logs the bot in. This must occur before any editing. The bot is automatically logged in for each request if it tries to edit a page.
        /// </summary>
        public bool Login()
        {
            // The credentials go in the POST body, which MakeAPIRequest keeps out of its error
            // message for the login action.
            string post = "lgname=" + HttpUtility.UrlEncode(this.Username) + "&lgpassword=" + HttpUtility.UrlEncode(this.Password);
            string str;
            str = this.MakeAPIRequest("login", null, post);
            if (this.GetXmlAttribute(str, "result") == "Success")
                return true;
            // Two-step login: the first reply can carry NeedToken and a token, and the same
            // credentials are sent again with lgtoken; the session cookies land in the shared
            // container.
            if (this.GetXmlAttribute(str, "result") == "NeedToken")
            {
                string token = this.GetXmlAttribute(str, "token");
                post += "&lgtoken=" + HttpUtility.UrlEncode(token);
                return (this.GetXmlAttribute(this.MakeAPIRequest("login", null, post), "result") == "Success");
            }
            return false;
        }

        public bool IsUserAdmin
        {
            // The group check runs once and its result is cached in IsAdmin. It reads the
            // user's group list, not the user's name.
            get { return this.IsAdmin ?? (this.IsAdmin = this.IsUserInGroup("sysop")).Value; }
        }

        public bool IsUserRollback
        {
            // This is cached the same way as IsUserAdmin, looking for the "rollbacker" group.
            get { return this.IsRollback ?? (this.IsRollback = this.IsUserInGroup("rollbacker")).Value; }
        }

        /// <summary>
        /// True when any g element in the user's groups list equals the name; the name is placed
        /// inside single quotes in the XPath expression.
        /// </summary>
        private bool IsUserInGroup(string group)
        {
            XPathDocument doc = new XPathDocument(new StringReader(this.Query("meta=userinfo&uiprop=groups")));
            return (bool)doc.CreateNavigator().Evaluate("boolean(//userinfo/groups/g[. = '" + group + "'])");
        }

        #endregion
        #region Private functions/attributes

        #region Private

        /// <summary>
        /// Returns the first attribute with this name anywhere in the document, or an empty string
        /// when none exists.
        /// </summary>
        private string GetXmlAttribute(string xml, string name)
        {
            XPathDocument doc = new XPathDocument(new StringReader(xml));
            XPathNavigator nav = doc.CreateNavigator();
            return (string)nav.Evaluate("string(//@" + name + ")");
        }

        /// <summary>
        /// Updates the current edit token, or throws an exception is the edit token could not be retrieved.
        /// </summary>
        private void UpdateEditToken(string title)
        {
            // A cached token is reused while it has at least 16 characters and is younger than
            // EditUpdateInterval; a shorter one is treated as a sign of not being logged in.
            if (this.EditToken.Length >= 16 && DateTime.Now - this.EditUpdate < this.EditUpdateInterval)
                return;
            string query = "prop=info&intoken=edit&titles=" + HttpUtility.UrlEncode(title);
            string str = this.Query(query);
            this.EditToken = this.GetXmlAttribute(str, "edittoken");
            // One login and one retry are tried; the retried token is stored without a second
            // length check.
            if (this.EditToken.Length < 16)
            {
                if (this.Login())
                {
                    str = this.Query(query);
                    this.EditToken = this.GetXmlAttribute(str, "edittoken");
                }
                else
                {
                    throw new APILoggedOutException();
                }
            }
            // The refresh time is taken from local time, the same clock the freshness check above
            // compares against.
            this.EditUpdate = DateTime.Now;
        }

        private void UpdatePatrolToken()
        {
            // Same rule as for the edit token: at least 16 characters and younger than
            // PatrolUpdateInterval.
            if (this.PatrolToken.Length >= 16 && DateTime.Now - this.PatrolUpdate < this.PatrolUpdateInterval)
                return;
            // The patrol token is requested through a recent-changes query limited to one new
            // page.
            string query = "list=recentchanges&rctoken=patrol&rctype=new&rclimit=1";
            string str = this.Query(query);
            this.PatrolToken = this.GetXmlAttribute(str, "patroltoken");
            if (this.PatrolToken.Length < 16)
            {
                if (this.Login())
                {
                    str = this.Query(query);
                    this.PatrolToken = this.GetXmlAttribute(str, "patroltoken");
                }
                else
                {
                    throw new APILoggedOutException();
                }
            }
            this.PatrolUpdate = DateTime.Now;
        }

        private void UpdateEditToken(Page page)
        {
            this.UpdateEditToken(page.Title);
        }

        /// <summary>
        /// Makes an api request with given parameters. IF the query can be fit into the length of the get request
        /// then it should be sent in the query variable, otherwise it should be appended to the post data,
        /// decreasing the load on the server. the post data should also contain any data which should not be 
        /// visible in a server log (eg, passwords).
        /// </summary>
        /// <param name="action">The API action to perform.</param>
        /// <param name="query">Query string for the get request.</param>
        /// <param name="post">Query string for the post request.</param>
        /// <returns>A response to the API request.</returns>
        private string MakeAPIRequest(string action, string query, string post)
        {
            try
            {
                // format=xml is fixed here, which is why every caller parses the reply with XPath.
                string getstr = this.APIPath + "?action=" + action + "&format=xml";
                // A query under 255 characters goes into the URL; a longer one is placed in front
                // of the post data. Example: a 300-character query with post "a=b" becomes post
                // "query&a=b", and the request turns into a POST.
                if (!string.IsNullOrEmpty(query))
                    if (query.Length < 255)
                        getstr += "&" + query;
                    else
                        post = query + (string.IsNullOrEmpty(post) ? "" : "&" + post);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(getstr);
                // Every request shares one cookie container, which carries the login session to
                // later calls.
                request.CookieContainer = this.Cookies;
                // The user agent ends with the version of the assembly held by
                // Application.component.
                request.UserAgent = "Kissle ([[w:en:WP:KSL]])/" + (Kissle.Application.component as System.Reflection.Assembly).GetName().Version;

                if (string.IsNullOrEmpty(post))
                    request.Method = "GET";
                else
                {
                    // Any non-empty post data makes this a form-encoded POST whose body is the
                    // post string in UTF-8.
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    byte[] bytes = Encoding.UTF8.GetBytes(post);
                    request.ContentLength = bytes.Length;
                    using (Stream requestStream = request.GetRequestStream())
                        requestStream.Write(bytes, 0, bytes.Length);
                }
                // The whole reply is read as UTF-8 and returned unparsed; API errors inside a
                // successful HTTP reply are left to the callers.
                using (WebResponse response = request.GetResponse())
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return streamReader.ReadToEnd();
            }
            catch (WebException e)
            {
                // Login post data carries the password, so it is replaced in the exception
                // message.
                string shownPost = action == "login" ? "(hidden)" : post;
                throw new APIWebException("Action \"" + action + "\" failed, the query string was " + query + " and the post string was " + shownPost + ".", e);
            }
        }

        private CookieContainer Cookies = new CookieContainer();
        #endregion
        #endregion
        #region Private properties/fields
        #region Private
        private string APIPath;
        private string Username;
        private string Password;
        /// <summary>
        /// Starting empty fails the 16-character check, so the first edit or move always fetches a
        /// token.
        /// </summary>
        private string EditToken = string.Empty;
        private string PatrolToken = string.Empty;
        /// <summary>
        /// One hour between patrol-token fetches while the cached token looks valid.
        /// </summary>
        public readonly TimeSpan PatrolUpdateInterval = TimeSpan.FromHours(1);
        private DateTime PatrolUpdate;
        public readonly TimeSpan EditUpdateInterval = TimeSpan.FromHours(1);
        private DateTime EditUpdate;
        /// <summary>
        /// Null means the group has not been checked yet; the IsUserAdmin and IsUserRollback
        /// getters fill these in.
        /// </summary>
        private bool? IsAdmin = null;
        private bool? IsRollback = null;
        #endregion
        #endregion
        #region Constructors
        public API(string username, string password)
        {
            // Turns off the Expect: 100-continue header for HTTP requests in the whole process,
            // not only this instance.
            ServicePointManager.Expect100Continue = false;
            // This constructor uses a fixed default API path; the overload below takes the path
            // from the caller.
            this.APIPath = @"https://en.wikipedia.org/w/api.php";
            this.Username = username;
            this.Password = password;
        }
        public API(string username, string password, string path)
        {
            ServicePointManager.Expect100Continue = false;
            this.APIPath = path;
            this.Username = username;
            this.Password = password;
        }
        #endregion
        /// <summary>
        /// Returns a ReadOnlyAPI built around this same instance.
        /// </summary>
        public IReadAPI ToReadOnly()
        {
            return new ReadOnlyAPI(this);
        }
    }

    #region Possible bad values

    /// <summary>
    /// Base type for the API exceptions below, so a caller can catch them all in one handler.
    /// </summary>
    [Serializable]
    public class APIException : Exception
    {
        public APIException() : base() { }
        public APIException(string message) : base(message) { }
        public APIException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class APIForbiddenException : APIException
    {
        public APIForbiddenException() { }
    }

    [Serializable]
    public class APILoggedOutException : APIException
    {
        /// <summary>
        /// Thrown by the token refresh methods when logging in again fails.
        /// </summary>
        public APILoggedOutException() { }
    }

    [Serializable]
    public class APIMalformedResponseException : APIException
    {
        public APIMalformedResponseException() { }
    }

    [Serializable]
    public class APIQueryDeniedException : APIException
    {
        public APIQueryDeniedException() { }
    }

    [Serializable]
    public class APIWebException : APIException
    {
        public APIWebException() { }
        /// <summary>
        /// MakeAPIRequest uses this form, keeping the WebException as the inner exception.
        /// </summary>
        public APIWebException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class APILoginFailed : APIException
    {
        public APILoginFailed() { }
        public APILoginFailed(string result, string passcorrect) : base(result) { }
    }

    #endregion
}
