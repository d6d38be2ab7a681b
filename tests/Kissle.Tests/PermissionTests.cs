/*
 * Checks Kissle.CheckUserPermissions and KissleComponentInfo for classes marked with
 * KisslePermission. It logs in as the seed's users through LoginAsKissle, which sets the static
 * Kissle.api and Kissle.username that the checks then run against. A permission passes through the
 * user's group or through a line in the given format on the listing page.
 */
using System;
using Xunit;

namespace Kissle.Tests
{
    /// <summary>
    /// Kissle.CheckUserPermissions and KissleComponentInfo against the wiki stand-in's users.
    /// </summary>
    public class PermissionTests : WikiTest
    {
        [KisslePermission(KisslePermissions.Rollback)]
        private class NeedsRollback
        {
        }

        [KisslePermission(KisslePermissions.Admin)]
        private class NeedsAdmin
        {
        }

        /// <summary>
        /// Only a listing between the two markers on Project:Admins counts, written as a line in
        /// the "* {0}" format with the user name.
        /// </summary>
        [KisslePermission(KisslePermissions.KissleAdmin, PermissionsPage = "Project:Admins", PermissionsStart = "<!--start-->", PermissionsEnd = "<!--end-->", PermissionsFormat = "* {0}")]
        private class NeedsListingBetweenMarkers
        {
        }

        /// <summary>
        /// The flags are alternatives: rollback, administrator or a listing on Project:Admins, and
        /// any one of them passes.
        /// </summary>
        [KisslePermission(KisslePermissions.Rollback | KisslePermissions.Admin | KisslePermissions.KissleAdmin, PermissionsPage = "Project:Admins", PermissionsFormat = "* {0}")]
        private class NeedsAny
        {
        }

        /// <summary>
        /// Returns null when the check passes and the refusal message when it throws
        /// KissleSecurityException; any other exception escapes and fails the test.
        /// </summary>
        private static string Refusal(Type type)
        {
            try
            {
                Kissle.CheckUserPermissions(type);
                return null;
            }
            catch (KissleSecurityException exc)
            {
                return exc.Message;
            }
        }

        [Fact]
        public void PermissionsAreMetByGroupOrListing()
        {
            LoginAsKissle("Admin");
            Assert.Null(Refusal(typeof(NeedsRollback)));
            Assert.Null(Refusal(typeof(NeedsAdmin)));
            LoginAsKissle("Roller");
            Assert.Null(Refusal(typeof(NeedsRollback)));
            // Roller has rollback but not the sysop group, so NeedsAdmin is refused.
            Assert.NotNull(Refusal(typeof(NeedsAdmin)));
            LoginAsKissle("Listed");
            Assert.Null(Refusal(typeof(NeedsListingBetweenMarkers)));
            // Plain is listed after the end marker, which counts only where no markers are given.
            LoginAsKissle("Plain");
            Assert.NotNull(Refusal(typeof(NeedsListingBetweenMarkers)));
            Assert.Null(Refusal(typeof(NeedsAny)));
        }

        [Fact]
        public void TheRefusalListsEveryCondition()
        {
            // This user has no group and no listing, so every condition of NeedsAny fails, and
            // each one is named in the message, with the listing last.
            LoginAsKissle("Not a sysop or rollbacker");
            string message = Refusal(typeof(NeedsAny));
            Assert.Contains("You have rollback permissions", message);
            Assert.Contains("You have administrator permissions", message);
            Assert.EndsWith("Your name is listed on [[Project:Admins]].", message);
        }

        [Fact]
        public void ComponentInfoKeepsItsAnswerUntilRefresh()
        {
            LoginAsKissle("Admin");
            // Authorization is worked out here, while Admin is the logged-in user.
            KissleComponentInfo info = new KissleComponentInfo(new NeedsAdmin());
            Assert.True(info.IsUserAuthorized);
            LoginAsKissle("Plain");
            // Switching the login to Plain leaves the kept answer unchanged; only Refresh works it
            // out again for the current user.
            Assert.True(info.IsUserAuthorized);
            info.Refresh();
            Assert.False(info.IsUserAuthorized);
            Assert.Contains("administrator permissions", Assert.Throws<KissleSecurityException>(() => info.VerifyAuthorization()).Message);
        }
    }
}
