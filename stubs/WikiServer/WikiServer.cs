// A stand-in for MediaWiki, not MediaWiki itself: a small wiki server that answers the requests of
// src/Wiki.cs in the 2009 form of MediaWiki's action API (tokens from intoken and rctoken,
// query-continue, NeedToken logins), as XML. It keeps its wiki in memory, seeded from an XML file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Kissle.Stubs
{
    /// <summary>
    /// A wiki kept in memory, served over MediaWiki's action API.
    /// </summary>
    public class WikiServer : IDisposable
    {
        /// <summary>
        /// Starts the wiki at the address and with the seed file given, by default
        /// http://127.0.0.1:8080/w/api.php and seed.xml beside the program.
        /// </summary>
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/w/api.php";
            string seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml");
            new WikiServer(XDocument.Load(seed)).Start(address);
            Console.WriteLine("The wiki stand-in is listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        private class User
        {
            public string Name, Password;
            public string[] Groups;
        }

        private class WikiPage
        {
            public int Id;
            public string Title;
            public List<Rev> Revs = new List<Rev>();
            public Rev Latest { get { return this.Revs[this.Revs.Count - 1]; } }
        }

        private class Rev
        {
            public int Id;
            public DateTime Time;
            public string User, Comment, Text;
            public bool Minor;
        }

        private class Change
        {
            public int Id;
            public WikiPage Page;
            public Rev Rev;
            public bool Patrolled;
        }

        private class Session
        {
            public User User;
            public string LoginToken, EditToken;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly List<User> users = new List<User>();
        private readonly List<WikiPage> pages = new List<WikiPage>();
        private readonly List<Change> changes = new List<Change>();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private int lastId;
        private DateTime clock = DateTime.MinValue;

        /// <summary>
        /// Loads the wiki from a seed: &lt;user name password groups/&gt; and &lt;page title author timestamp&gt;text&lt;/page&gt; elements; a title given again adds a revision.
        /// </summary>
        public WikiServer(XDocument seed)
        {
            foreach (XElement u in seed.Root.Elements("user"))
                this.users.Add(new User { Name = (string)u.Attribute("name"), Password = (string)u.Attribute("password"), Groups = ((string)u.Attribute("groups") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) });
            foreach (XElement p in seed.Root.Elements("page"))
                this.Save(this.Find((string)p.Attribute("title")), (string)p.Attribute("title"), p.Value, (string)p.Attribute("author"), "", false, ParseTime((string)p.Attribute("timestamp")));
        }

        /// <summary>
        /// Starts answering requests at the given API address, on a thread of its own.
        /// </summary>
        public void Start(string address)
        {
            this.listener.Prefixes.Add(address.Substring(0, address.LastIndexOf('/') + 1));
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops answering requests.
        /// </summary>
        public void Dispose()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    // Query-string and body parameters are merged into one dictionary, the body
                    // winning on a clash, so write actions work over GET as well, whereas
                    // MediaWiki refuses edits that are not posted.
                    Dictionary<string, string> p = ParseParameters(context.Request.Url.Query.TrimStart('?'));
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        foreach (KeyValuePair<string, string> pair in ParseParameters(reader.ReadToEnd()))
                            p[pair.Key] = pair.Value;
                    Cookie cookie = context.Request.Cookies["wikisession"];
                    XElement api = new XElement("api");
                    lock (this.sessions)
                    {
                        Session session = null;
                        if (cookie != null)
                            this.sessions.TryGetValue(cookie.Value, out session);
                        api.Add(this.Handle(p, session, context.Response));
                    }
                    // The format parameter is ignored here and every answer is bare XML, whereas
                    // MediaWiki chooses its output by format and, without one, wraps it in an HTML
                    // page.
                    byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>" + api.ToString(SaveOptions.DisableFormatting));
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    // A failure leaves a 500 status with no body here, whereas MediaWiki reports
                    // such failures as an error element in its normal output.
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static Dictionary<string, string> ParseParameters(string text)
        {
            // A key without '=' is a flag, such as "movetalk".
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0)
                    result[HttpUtility.UrlDecode(pair)] = "";
                else
                    result[HttpUtility.UrlDecode(pair.Substring(0, eq))] = HttpUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return result;
        }

        private object Handle(Dictionary<string, string> p, Session session, HttpListenerResponse response)
        {
            switch (Get(p, "action"))
            {
                case "login":
                    return this.DoLogin(p, session, response);
                case "query":
                    return this.DoQuery(p, session);
                case "parse":
                    return new XElement("parse", new XElement("text", new XAttribute(XNamespace.Xml + "space", "preserve"), ToHtml(Get(p, "text") ?? "")));
            }
            XElement error = CheckToken(p, session);
            if (error != null)
                return error;
            switch (Get(p, "action"))
            {
                case "edit":
                    return this.DoEdit(p, session);
                case "move":
                    return this.DoMove(p, session);
                case "patrol":
                    Change change = this.changes.FirstOrDefault(c => c.Id.ToString() == Get(p, "rcid"));
                    if (change == null)
                        return Error("nosuchrcid", "There is no change with rcid " + Get(p, "rcid"));
                    change.Patrolled = true;
                    return new XElement("patrol", new XAttribute("rcid", change.Id), new XAttribute("ns", Namespace(change.Page.Title)), new XAttribute("title", change.Page.Title));
                case "delete":
                    if (!session.User.Groups.Contains("sysop"))
                        return Error("permissiondenied", "You don't have permission to delete pages");
                    WikiPage page = this.Find(Get(p, "title"));
                    if (page == null)
                        return Error("missingtitle", "The page you requested doesn't exist");
                    this.pages.Remove(page);
                    return new XElement("delete", new XAttribute("title", page.Title), new XAttribute("reason", Get(p, "reason") ?? ""));
            }
            return Error("unknown_action", "Unrecognized value for parameter 'action'");
        }

        private object DoLogin(Dictionary<string, string> p, Session session, HttpListenerResponse response)
        {
            if (Get(p, "lgtoken") == null || session == null)
            {
                string id = NewToken();
                this.sessions[id] = new Session { LoginToken = NewToken() };
                response.AppendHeader("Set-Cookie", "wikisession=" + id + "; path=/");
                return new XElement("login", new XAttribute("result", "NeedToken"), new XAttribute("token", this.sessions[id].LoginToken), new XAttribute("sessionid", id));
            }
            User user = this.users.FirstOrDefault(u => u.Name == Normalize(Get(p, "lgname") ?? ""));
            string result = Get(p, "lgtoken") != session.LoginToken ? "WrongToken" : user == null ? "NotExists" : user.Password != Get(p, "lgpassword") ? "WrongPass" : "Success";
            if (result != "Success")
                return new XElement("login", new XAttribute("result", result));
            session.User = user;
            session.EditToken = NewToken() + "+\\";
            return new XElement("login", new XAttribute("result", result), new XAttribute("lgusername", user.Name), new XAttribute("lgtoken", NewToken()));
        }

        private object DoQuery(Dictionary<string, string> p, Session session)
        {
            XElement query = new XElement("query");
            XElement more = new XElement("query-continue");
            // The page set: titles, pageids or revids, or the templates that the titles transclude.
            List<string> titles = Split(Get(p, "titles")).Select(Normalize).ToList();
            List<WikiPage> set = this.pages.Where(pg => Split(Get(p, "pageids")).Contains(pg.Id.ToString()) || pg.Revs.Any(r => Split(Get(p, "revids")).Contains(r.Id.ToString()))).ToList();
            if (Get(p, "generator") == "templates")
            {
                // Template names are read straight from the braces of the latest text, so
                // templates used inside templates are not found and variables such as {{PAGENAME}}
                // come out as templates, unlike MediaWiki's stored template links.
                List<string> used = titles.Select(this.Find).Where(pg => pg != null).SelectMany(pg => Regex.Matches(pg.Latest.Text, @"\{\{\s*([^}|]+)").Cast<Match>())
                    .Select(m => "Template:" + Normalize(m.Groups[1].Value)).Where(t => Get(p, "gtlnamespace") == null || Namespace(t).ToString() == Get(p, "gtlnamespace"))
                    .Distinct().OrderBy(t => t, StringComparer.Ordinal).Where(t => string.CompareOrdinal(t, Get(p, "gtlcontinue") ?? "") >= 0).ToList();
                titles = Limit(used, Get(p, "gtllimit"), "templates", "gtlcontinue", t => t, more);
            }
            if (titles.Count + set.Count > 0)
            {
                XElement pagesElement = new XElement("pages");
                foreach (string title in titles)
                {
                    if (this.Find(title) != null)
                        set.Add(this.Find(title));
                    else
                        pagesElement.Add(this.PageElement(null, title, p, session, more));
                }
                foreach (WikiPage page in set)
                    pagesElement.Add(this.PageElement(page, page.Title, p, session, more));
                query.Add(pagesElement);
            }
            if (Get(p, "list") == "recentchanges")
            {
                bool newer = Get(p, "rcdir") == "newer";
                string[] show = Split(Get(p, "rcshow"));
                // Only page creations become changes (see Save), so each entry is of type new with
                // old_revid 0, and only the !patrolled and !redirect values of rcshow filter;
                // MediaWiki also lists edits and log actions and honours its other rcshow values.
                IEnumerable<Change> list = this.changes.Where(c => Get(p, "rcnamespace") == null || Split(Get(p, "rcnamespace")).Contains(Namespace(c.Page.Title).ToString()))
                    .Where(c => !(show.Contains("!patrolled") && c.Patrolled) && !(show.Contains("!redirect") && IsRedirect(c.Page)))
                    .Where(c => Get(p, "rcstart") == null || (newer ? c.Rev.Time >= ParseTime(Get(p, "rcstart")) : c.Rev.Time <= ParseTime(Get(p, "rcstart"))))
                    .Where(c => Get(p, "rcend") == null || (newer ? c.Rev.Time <= ParseTime(Get(p, "rcend")) : c.Rev.Time >= ParseTime(Get(p, "rcend"))));
                list = newer ? list.OrderBy(c => c.Rev.Time) : list.OrderByDescending(c => c.Rev.Time);
                query.Add(new XElement("recentchanges", Limit(list.ToList(), Get(p, "rclimit"), "recentchanges", "rcstart", c => FormatTime(c.Rev.Time), more).Select(c => new XElement("rc",
                    new XAttribute("type", "new"), new XAttribute("ns", Namespace(c.Page.Title)), new XAttribute("title", c.Page.Title), new XAttribute("rcid", c.Id),
                    new XAttribute("pageid", c.Page.Id), new XAttribute("revid", c.Rev.Id), new XAttribute("old_revid", 0), new XAttribute("user", c.Rev.User), new XAttribute("timestamp", FormatTime(c.Rev.Time)),
                    c.Patrolled ? new XAttribute("patrolled", "") : null, IsRedirect(c.Page) ? new XAttribute("redirect", "") : null,
                    Get(p, "rctoken") == "patrol" && session != null && session.User != null ? new XAttribute("patroltoken", session.EditToken) : null))));
            }
            if (Get(p, "list") == "categorymembers")
            {
                string category = Normalize(Get(p, "cmtitle") ?? "");
                // Membership comes from [[Category:...]] links in the latest text, and members are
                // ordered by the time of their first revision, whereas MediaWiki sorts by sort key
                // unless cmsort=timestamp asks for the time each page joined the category.
                IEnumerable<WikiPage> members = this.pages.Where(pg => Regex.Matches(pg.Latest.Text, @"\[\[\s*Category\s*:\s*([^\]|]+)").Cast<Match>().Any(m => "Category:" + Normalize(m.Groups[1].Value) == category))
                    .Where(pg => Get(p, "cmnamespace") == null || Split(Get(p, "cmnamespace")).Contains(Namespace(pg.Title).ToString()));
                bool desc = Get(p, "cmdir") == "desc";
                if (Get(p, "cmstart") != null)
                    members = members.Where(pg => desc ? pg.Revs[0].Time <= ParseTime(Get(p, "cmstart")) : pg.Revs[0].Time >= ParseTime(Get(p, "cmstart")));
                members = desc ? members.OrderByDescending(pg => pg.Revs[0].Time) : members.OrderBy(pg => pg.Revs[0].Time);
                query.Add(new XElement("categorymembers", Limit(members.ToList(), Get(p, "cmlimit"), "categorymembers", "cmstart", pg => FormatTime(pg.Revs[0].Time), more)
                    .Select(pg => new XElement("cm", new XAttribute("pageid", pg.Id), new XAttribute("ns", Namespace(pg.Title)), new XAttribute("title", pg.Title)))));
            }
            if (Get(p, "meta") == "userinfo")
            {
                if (session == null || session.User == null)
                    query.Add(new XElement("userinfo", new XAttribute("id", 0), new XAttribute("name", "127.0.0.1"), new XAttribute("anon", "")));
                else
                    query.Add(new XElement("userinfo", new XAttribute("id", this.users.IndexOf(session.User) + 1), new XAttribute("name", session.User.Name),
                        new XElement("groups", new[] { "*", "user" }.Concat(session.User.Groups).Select(g => new XElement("g", g)))));
            }
            return more.HasElements ? new object[] { query, more } : new object[] { query };
        }

        private XElement PageElement(WikiPage page, string title, Dictionary<string, string> p, Session session, XElement more)
        {
            string[] props = Split(Get(p, "prop"));
            XElement element = new XElement("page", page != null ? new XAttribute("pageid", page.Id) : null, new XAttribute("ns", Namespace(title)), new XAttribute("title", title));
            if (page == null)
                element.Add(new XAttribute("missing", ""));
            if (props.Contains("info") && page != null && IsRedirect(page))
                element.Add(new XAttribute("redirect", ""));
            if (props.Contains("info") && Get(p, "intoken") == "edit")
                element.Add(new XAttribute("edittoken", session != null && session.User != null ? session.EditToken : "+\\"));
            if (!props.Contains("revisions") || page == null)
                return element;
            List<Rev> revs;
            if (Get(p, "revids") != null)
                revs = page.Revs.Where(r => Split(Get(p, "revids")).Contains(r.Id.ToString())).ToList();
            else
            {
                // Without rvlimit, rvstartid or rvdir only the newest revision is given.
                bool newer = Get(p, "rvdir") == "newer";
                IEnumerable<Rev> ordered = newer ? page.Revs : Enumerable.Reverse(page.Revs);
                if (Get(p, "rvstartid") != null)
                    ordered = ordered.SkipWhile(r => newer ? r.Id < int.Parse(Get(p, "rvstartid")) : r.Id > int.Parse(Get(p, "rvstartid")));
                if (Get(p, "rvlimit") == null && Get(p, "rvstartid") == null && Get(p, "rvdir") == null)
                    revs = ordered.Take(1).ToList();
                else
                    revs = Limit(ordered.ToList(), Get(p, "rvlimit"), "revisions", "rvstartid", r => r.Id.ToString(), more);
            }
            element.Add(new XElement("revisions", revs.Select(r => new XElement("rev", new XAttribute("revid", r.Id), r.Minor ? new XAttribute("minor", "") : null,
                new XAttribute("user", r.User), new XAttribute("timestamp", FormatTime(r.Time)), new XAttribute("size", Encoding.UTF8.GetByteCount(r.Text)), new XAttribute("comment", r.Comment),
                Split(Get(p, "rvprop")).Contains("content") ? new object[] { new XAttribute(XNamespace.Xml + "space", "preserve"), r.Text } : null))));
            return element;
        }

        private object DoEdit(Dictionary<string, string> p, Session session)
        {
            string title = Normalize(Get(p, "title") ?? "");
            WikiPage page = this.Find(title);
            if (page == null && Get(p, "nocreate") != null)
                return Error("missingtitle", "The page you specified doesn't exist");
            if (page != null && Get(p, "basetimestamp") != null && page.Latest.Time > ParseTime(Get(p, "basetimestamp")))
                return Error("editconflict", "Edit conflict detected");
            string old = page == null ? "" : page.Latest.Text;
            string text = Get(p, "text") ?? (Get(p, "prependtext") ?? "") + old + (Get(p, "appendtext") ?? "");
            if (page != null && text == old)
                return new XElement("edit", new XAttribute("result", "Success"), new XAttribute("pageid", page.Id), new XAttribute("title", title), new XAttribute("nochange", ""));
            int oldRevId = page == null ? 0 : page.Latest.Id;
            page = this.Save(page, title, text, session.User.Name, Get(p, "summary") ?? "", Get(p, "minor") != null, this.Now());
            return new XElement("edit", new XAttribute("result", "Success"), new XAttribute("pageid", page.Id), new XAttribute("title", title),
                new XAttribute("oldrevid", oldRevId), new XAttribute("newrevid", page.Latest.Id), new XAttribute("newtimestamp", FormatTime(page.Latest.Time)));
        }

        private object DoMove(Dictionary<string, string> p, Session session)
        {
            string from = Normalize(Get(p, "from") ?? ""), to = Normalize(Get(p, "to") ?? "");
            WikiPage page = this.Find(from);
            if (page == null)
                return Error("missingtitle", "The page you requested doesn't exist");
            if (this.Find(to) != null)
                return Error("articleexists", "The destination article already exists");
            page.Title = to;
            XElement move = new XElement("move", new XAttribute("from", from), new XAttribute("to", to), new XAttribute("reason", Get(p, "reason") ?? ""));
            if (Get(p, "noredirect") == null)
            {
                // MediaWiki also adds a null revision noting the move to the moved page's history,
                // which does not happen here.
                this.Save(null, from, "#REDIRECT [[" + to + "]]", session.User.Name, "moved [[" + from + "]] to [[" + to + "]]", false, this.Now(), false);
                move.Add(new XAttribute("redirectcreated", ""));
            }
            WikiPage talk = this.Find("Talk:" + from);
            // Only talk pages of main-namespace pages move here, whereas MediaWiki moves the talk
            // page of a page in any subject namespace, such as User talk for User.
            if (Get(p, "movetalk") != null && Namespace(from) == 0 && talk != null && this.Find("Talk:" + to) == null)
            {
                talk.Title = "Talk:" + to;
                move.Add(new XAttribute("talkfrom", "Talk:" + from), new XAttribute("talkto", talk.Title));
            }
            return move;
        }

        private static XElement CheckToken(Dictionary<string, string> p, Session session)
        {
            if (Get(p, "token") == null)
                return Error("notoken", "The token parameter must be set");
            if (session == null || session.User == null || Get(p, "token") != session.EditToken)
                return Error("badtoken", "Invalid token");
            return null;
        }

        /// <summary>
        /// Saves a revision, making the page (and, unless told otherwise, its new-page change) when it is new.
        /// </summary>
        private WikiPage Save(WikiPage page, string title, string text, string user, string comment, bool minor, DateTime time, bool recordChange = true)
        {
            if (time > this.clock)
                this.clock = time;
            Rev rev = new Rev { Id = ++this.lastId, Time = time, User = user, Comment = comment, Text = text, Minor = minor };
            if (page == null)
            {
                page = new WikiPage { Id = ++this.lastId, Title = Normalize(title) };
                this.pages.Add(page);
                if (recordChange)
                    this.changes.Add(new Change { Id = ++this.lastId, Page = page, Rev = rev });
            }
            page.Revs.Add(rev);
            return page;
        }

        /// <summary>
        /// The time of a new revision: now, but always after the last one, so that timestamps
        /// continue lists without ties.
        /// </summary>
        private DateTime Now()
        {
            DateTime now = ParseTime(FormatTime(DateTime.UtcNow));
            return now > this.clock ? now : this.clock.AddSeconds(1);
        }

        private WikiPage Find(string title)
        {
            return this.pages.FirstOrDefault(pg => pg.Title == Normalize(title));
        }

        /// <summary>
        /// Takes the first items of a list up to the limit (10 by default), and gives query-continue the key of the next one.
        /// </summary>
        private static List<T> Limit<T>(List<T> items, string limit, string module, string name, Func<T, string> key, XElement more)
        {
            // No upper cap applies here, and a limit of max is not understood, whereas MediaWiki
            // accepts max and caps most lists at 500 for ordinary users.
            int count = limit == null ? 10 : int.Parse(limit);
            if (items.Count <= count)
                return items;
            more.Add(new XElement(module, new XAttribute(name, key(items[count]))));
            return items.Take(count).ToList();
        }

        private static string ToHtml(string wikitext)
        {
            // A plain stand-in for MediaWiki's renderer: escaped paragraphs, with [[links]] as links.
            StringBuilder html = new StringBuilder();
            foreach (string paragraph in Regex.Split(wikitext.Trim(), @"\n\s*\n"))
                html.Append("<p>" + Regex.Replace(WebUtility.HtmlEncode(paragraph.Trim()), @"\[\[([^\]|]+)(?:\|([^\]]+))?\]\]",
                    m => "<a href=\"/wiki/" + Uri.EscapeDataString(Normalize(m.Groups[1].Value).Replace(' ', '_')) + "\">" + (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value) + "</a>") + "</p>\n");
            return html.ToString();
        }

        private static bool IsRedirect(WikiPage page)
        {
            return page.Latest.Text.TrimStart().StartsWith("#REDIRECT", StringComparison.OrdinalIgnoreCase);
        }

        private static int Namespace(string title)
        {
            // Only these prefixes, matched with exact case, count as namespaces here; MediaWiki
            // knows more, such as File, Help and User talk, and matches namespace names without
            // regard to case.
            switch (title.Contains(":") ? title.Substring(0, title.IndexOf(':')) : "")
            {
                case "Talk": return 1;
                case "User": return 2;
                case "Wikipedia":
                case "Project": return 4;
                case "Template": return 10;
                case "Category": return 14;
                default: return 0;
            }
        }

        private static string Normalize(string title)
        {
            // MediaWiki also capitalizes the first letter and collapses runs of spaces, which is
            // not done here, so "apple" and "Apple" are two different pages in this wiki.
            return title.Replace('_', ' ').Trim();
        }

        private static string Get(Dictionary<string, string> p, string name)
        {
            string value;
            return p.TryGetValue(name, out value) ? value : null;
        }

        private static string[] Split(string value)
        {
            return (value ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static XElement Error(string code, string info)
        {
            return new XElement("error", new XAttribute("code", code), new XAttribute("info", info));
        }

        private static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static string FormatTime(DateTime time)
        {
            return time.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        private static DateTime ParseTime(string time)
        {
            return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
