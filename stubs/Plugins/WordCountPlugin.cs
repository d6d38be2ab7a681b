// A stand-in for the separately shipped Kissle plugins: it counts the words of the shown page.
// The assembly's attributes, which mark it for Kissle to load, stand here too.
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using Kissle;

[assembly: Kissle]
[assembly: KissleAssemblyDescription("Kissle stand-in components", "Kissle developers", "Stand-ins for the UIs and plugins shipped apart from Kissle")]

namespace Kissle.Stubs
{
    /// <summary>
    /// Gives the word count of the page that the new-pages UI shows.
    /// </summary>
    [KissleComponentDescription("Words", "word count", "Shows how many words the page has")]
    [KisslePermission(KisslePermissions.Admin | KisslePermissions.KissleAdmin, PermissionsPage = "Wikipedia:Kissle/Admins", PermissionsFormat = "* {0}")]
    public class WordCountPlugin : IKisslePlugin
    {
        public bool IsCompatibleWithUI(Guid uiGuid)
        {
            return uiGuid == NewPagesUI.CompatibilityGUID;
        }

        public Image ToolStripItemImage
        {
            get { return null; }
        }

        public Color ToolStripItemColor
        {
            get { return Color.Khaki; }
        }

        /// <summary>
        /// Gives the line that the UI shows under the page's text.
        /// </summary>
        public string GetLine(string text)
        {
            return "Words: " + Regex.Matches(text, @"\S+").Count;
        }
    }
}
