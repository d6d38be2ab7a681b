/*
 * Exercises the API and IReadAPI wiki client against a local wiki server that each test starts
 * fresh from the seed in WikiTest. It covers reads, paged lists, edits, moves, patrols, deletes,
 * group checks and the read-only view. Each test logs in on its own, so edits made in one test do
 * not reach another. The assertions rest on the seed's counts: 55 category members, 55 templates
 * on Hub and 55 History revisions. Each of these is more than one 50-item batch, so every list
 * must follow a continuation to pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace Kissle.Tests
{
    /// <summary>
    /// The wiki API (Wiki.cs) against the wiki stand-in.
    /// </summary>
    public class ApiTests : WikiTest
    {
        /// <summary>
        /// Runs the enumerator to its end and keeps only the titles, in the order the API yields
        /// them; duplicates are kept, so callers that count use Distinct().
        /// </summary>
        private static List<string> Titles(IReadAPI api, PageListSource source, object args)
        {
            return api.GetPageEnumerator(source, args).Select(p => p.Title).ToList();
        }

        [Fact]
        public void ReadsPagesRevisionsAndParsedHtml()
        {
            API api = Login("Plain");
            Page page = api.GetPage("Page 03");
            Assert.Equal("Plain", page.Creator);
            // Looking the page up again by the ID from the first lookup must give the same title,
            // which ToString yields.
            Assert.Equal("Page 03", api.GetPageByID(page.PageID).ToString());
            Assert.Equal("Text 3 [[Category:Many]]", page.CurrentRevision.Text);
            Assert.True(api.DoesPageExist(page));
            // A title that was never created still yields a Page object; DoesPageExist tells the
            // two apart.
            Assert.False(api.DoesPageExist(api.GetPage("No such page")));
            Assert.Contains("<a href=\"/wiki/Page_03\">Page 03</a>", api.GetParsedHtml("See [[Page 03]]."));
            Revision newest = null;
            // The callback runs off the test thread; the event holds the test until it fires, and
            // the 10-second wait fails the test instead of hanging it.
            ManualResetEvent done = new ManualResetEvent(false);
            api.GetNewestRevisionAsync("History", rev => { newest = rev; done.Set(); });
            Assert.True(done.WaitOne(10000));
            // History was seeded with 55 revisions, Revision 0 to Revision 54, so the newest is
            // Revision 54.
            Assert.Equal("Revision 54", newest.Text);
        }

        [Fact]
        public void ListsEachSourceAcrossContinuations()
        {
            API api = Login("Plain");
            // Category:Many has 55 members, Page 00 to Page 54; 55 is more than one 50-item batch,
            // so a count of 55 shows the second batch was fetched, and the last title shows it
            // came in order.
            List<string> members = Titles(api, PageListSource.Category, new CategoryPageListArgs { CategoryName = "Category:Many" });
            Assert.Equal(55, members.Distinct().Count());
            Assert.Equal("Page 54", members.Last());
            // Hub's text calls 55 templates, again more than one batch.
            Assert.Equal(55, Titles(api, PageListSource.TranscludedBy, new TranscludedByPageListArgs { PageName = "Hub" }).Distinct().Count());
            // Oldest first, the list starts in seed order. The 57 titles are Hub, History and the
            // 55 numbered pages: the redirect is left out by default, and Project:Admins, seeded
            // first, is not among them.
            List<string> newPages = Titles(api, PageListSource.NewPages, new NewPagesPageListArgs { StartFromOlder = true });
            Assert.Equal(new[] { "Hub", "History", "Page 00" }, newPages.Take(3));
            Assert.Equal(57, newPages.Distinct().Count());
            // The revision list is newest first, so index 0 is Revision 54 and index 54 is
            // Revision 0; 55 distinct IDs show that no batch was skipped or repeated.
            List<Revision> history = api.GetRevisionEnumerator(api.GetPage("History")).ToList();
            Assert.Equal(55, history.Select(r => r.ID).Distinct().Count());
            Assert.Equal("Revision 54", history[0].Text);
            Assert.Equal("Revision 0", history[54].Text);
            // A newer wiki continues with rccontinue and rvcontinue, which Kissle does not read:
            // the lists end after their first batch instead of asking for it again and again.
            HttpListener newer = new HttpListener();
            // The listener shares the test server's port under another path; the API below is
            // pointed at .../newer/api.php, which falls under this prefix.
            newer.Prefixes.Add(Url.Replace("/w/api.php", "/newer/"));
            newer.Start();
            // Every request gets this same reply: one item, plus a continuation given only in the
            // rccontinue and rvcontinue attributes.
            byte[] reply = Encoding.UTF8.GetBytes("<api><query><recentchanges><rc title=\"A\" rcid=\"1\" pageid=\"1\" user=\"Plain\"/></recentchanges>"
                + "<pages><page pageid=\"1\" title=\"A\"><revisions><rev revid=\"1\"/></revisions></page></pages></query>"
                + "<query-continue><recentchanges rccontinue=\"2\"/><revisions rvcontinue=\"2\"/></query-continue></api>");
            // Serves replies until Close on the listener makes GetContext throw; the catch ends
            // the loop and lets the pool thread finish.
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerResponse response = newer.GetContext().Response;
                        response.OutputStream.Write(reply, 0, reply.Length);
                        response.Close();
                    }
                }
                catch (Exception) { }
            });
            try
            {
                API newerApi = new API("Plain", "pw", Url.Replace("/w/", "/newer/"));
                // Take(2) asks for a second item. Single passes only if the enumerator stops after
                // the first batch, because a second request would yield the same revision again.
                Assert.Single(newerApi.GetRevisionEnumerator(new Page(newerApi, "A", null, "1", null)).Take(2));
                Assert.Single(newerApi.GetPageEnumerator(PageListSource.NewPages, new NewPagesPageListArgs { StartFromOlder = true }).Take(2));
            }
            finally
            {
                // Closing stops the serving loop and frees the prefix even when an assertion
                // fails.
                newer.Close();
            }
        }

        [Fact]
        public void NewPagesFollowTheFiltersAndTheDelay()
        {
            API api = Login("Admin");
            // Oldest first, the first new page is Hub. Patrolling it as Admin succeeds, and after
            // that the default list leaves it out, while IncludePatrolled brings it back.
            Assert.True(api.PatrolPage(api.GetPageEnumerator(PageListSource.NewPages, new NewPagesPageListArgs { StartFromOlder = true }).First()));
            Assert.DoesNotContain("Hub", Titles(api, PageListSource.NewPages, new NewPagesPageListArgs { StartFromOlder = true }));
            Assert.Contains("Hub", Titles(api, PageListSource.NewPages, new NewPagesPageListArgs { StartFromOlder = true, IncludePatrolled = true }));
            // The seeded Redirect appears only when IncludeRedirects is set.
            Assert.Contains("Redirect", Titles(api, PageListSource.NewPages, new NewPagesPageListArgs { StartFromOlder = true, IncludeRedirects = true }));
            // Newest first, holding back the pages younger than the delay.
            api.EditPage("Fresh", "new", "", EditType.Replace, null, false);
            // Fresh was just created, so the 10-minute delay holds it back, and the redirect is
            // left out, so the newest is Page 54. The 56 titles are History plus the 55 numbered
            // pages, since Hub is now patrolled.
            List<string> delayed = Titles(api, PageListSource.NewPages, new NewPagesPageListArgs { StartDelay = TimeSpan.FromMinutes(10) });
            Assert.Equal("Page 54", delayed[0]);
            Assert.Equal(56, delayed.Distinct().Count());
            Assert.DoesNotContain("Fresh", delayed);
            // Without a delay, Fresh leads the newest-first list.
            Assert.Equal("Fresh", Titles(api, PageListSource.NewPages, new NewPagesPageListArgs())[0]);
        }

        [Fact]
        public void EditsReplaceAppendAndPrependWithTheSummaryTag()
        {
            API api = Login("Plain");
            EditCompletedEventArgs completed = null;
            // Keeps the last EditCompleted args so the summary that was sent can be checked.
            api.EditCompleted += (s, e) => completed = e;
            // The extra true marks this edit minor, as the Minor check on this revision below
            // shows.
            Assert.NotNull(api.EditPage("Page 01", "middle", "fix", EditType.Replace, null, false, true));
            // The tag is appended to the summary: "fix" becomes "fix ([[WP:KSL|KSL]])".
            Assert.Equal("fix ([[WP:KSL|KSL]])", completed.Summary);
            // Append adds after the current text, so "middle" becomes "middleend".
            api.EditPage(api.GetPage("Page 01"), "end", "", EditType.Append, null, false);
            string revid = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // Prepend adds before it, giving "startmiddleend"; the callback gets the new
            // revision's ID, which is compared with the newest revision below.
            api.EditPageAsync("Page 01", "start", "", EditType.Prepend, null, false, false, id => { revid = id; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Revision newest = api.GetNewestRevision("Page 01");
            Assert.Equal(revid, newest.ID);
            Assert.Equal("startmiddleend", newest.Text);
            // Newest first, index 0 is the prepend, index 1 the append and index 2 the replace
            // with the "fix" summary.
            Revision fix = api.GetRevisionEnumerator(api.GetPage("Page 01")).ElementAt(2);
            Assert.Equal("fix ([[WP:KSL|KSL]])", fix.Comment);
            Assert.True(fix.Minor);
            Assert.False(newest.Minor);
        }

        [Fact]
        public void EditsAreRefusedOnConflictAndNoCreate()
        {
            API api = Login("Plain");
            // Both edits below send the timestamp of the revision that was current before either
            // of them ran.
            string baseTimestamp = api.GetNewestRevision("Page 02").Timestamp;
            Assert.NotNull(api.EditPage("Page 02", "mine", "", EditType.Replace, baseTimestamp, false));
            // The first edit made a newer revision, so this one, based on the same old timestamp,
            // is a conflict: it returns null and saves nothing.
            Assert.Null(api.EditPage("Page 02", "theirs", "", EditType.Replace, baseTimestamp, false));
            Assert.Equal("mine", api.GetNewestRevision("Page 02").Text);
            // The true flag forbids creating a page, so editing a missing title returns null and
            // the page stays missing, with an empty PageID.
            Assert.Null(api.EditPage("Missing", "text", "", EditType.Replace, null, true));
            Assert.Equal("", api.GetPage("Missing").PageID);
            Assert.NotNull(api.EditPage("Missing", "text", "", EditType.Replace, null, false));
        }

        [Fact]
        public void AMissingEditTokenBringsALoginAndARetry()
        {
            // This client never called Login, yet the edit succeeds: the missing token brings a
            // login with the stored name and password, then a retry.
            Assert.NotNull(new API("Plain", "pw", Url).EditPage("Page 03", "edited", "", EditType.Replace, null, false));
            // A second, logged-in client reads the text back to show the edit was saved.
            Assert.Equal("edited", Login("Plain").GetNewestRevision("Page 03").Text);
            // With a wrong password the retried login fails, and the edit throws
            // APILoggedOutException rather than returning null.
            Assert.Throws<APILoggedOutException>(() => new API("Plain", "wrong", Url).EditPage("Page 03", "x", "", EditType.Replace, null, false));
        }

        [Fact]
        public void MovesPatrolsAndDeletes()
        {
            API admin = Login("Admin");
            MoveCompletedEventArgs moved = null;
            admin.MoveCompleted += (s, e) => moved = e;
            // MovePage returns a Page for the new title, and the MoveCompleted args carry that
            // same instance.
            Page page = admin.MovePage("Page 04", "Page 04 moved", "why", false, false);
            Assert.Equal("Page 04 moved", page.Title);
            Assert.Same(page, moved.NewPage);
            Assert.Equal("#REDIRECT [[Page 04 moved]]", admin.GetNewestRevision("Page 04").Text);
            // Page 06 exists in the seed, so moving Page 05 onto it fails with null.
            Assert.Null(admin.MovePage("Page 05", "Page 06", "", false, true));
            Page hub = admin.GetPageEnumerator(PageListSource.NewPages, new NewPagesPageListArgs { StartFromOlder = true }).First();
            Assert.True(admin.PatrolPage(hub));
            // A page ID that no page has makes the patrol fail with false.
            Assert.False(admin.PatrolPage(new Page(admin, "Nothing", "999999", null, null)));
            bool deleted = false;
            ManualResetEvent done = new ManualResetEvent(false);
            admin.DeletePageAsync(admin.GetPage("Page 07"), "spam", success => { deleted = success; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Assert.True(deleted);
            // After the delete, Page 07 reads as missing, with an empty PageID.
            Assert.Equal("", admin.GetPage("Page 07").PageID);
        }

        [Fact]
        public void DeletingIsRefusedToNonAdminsWithoutARequest()
        {
            API plain = Login("Plain");
            bool raised = false;
            plain.DeleteCompleted += (s, e) => raised = true;
            // Plain has no sysop group: DeletePage returns false, DeleteCompleted is not raised,
            // and the page is left in place.
            Assert.False(plain.DeletePage(plain.GetPage("Page 08"), "spam"));
            Assert.False(raised);
            Assert.True(plain.DoesPageExist(plain.GetPage("Page 08")));
        }

        [Fact]
        public void UserGroupsComeFromTheGroupListNotTheName()
        {
            // In the seed, Admin has the sysop group and Roller the rollbacker group. The last
            // user's name mentions both groups but the user has neither, so the flags follow the
            // groups alone.
            Assert.True(Login("Admin").IsUserAdmin);
            Assert.False(Login("Admin").IsUserRollback);
            Assert.True(Login("Roller").IsUserRollback);
            Assert.False(Login("Roller").IsUserAdmin);
            API fan = Login("Not a sysop or rollbacker");
            Assert.False(fan.IsUserAdmin);
            Assert.False(fan.IsUserRollback);
        }

        [Fact]
        public void ReadOnlyAccessReadsButCannotWrite()
        {
            // ToReadOnly gives an IReadAPI that is not also an IAPI, so a cast cannot reach the
            // write methods, while reads still work.
            IReadAPI readOnly = Login("Plain").ToReadOnly();
            Assert.False(readOnly is IAPI);
            Assert.Equal("Text 3 [[Category:Many]]", readOnly.GetPage("Page 03").CurrentRevision.Text);
        }
    }
}
