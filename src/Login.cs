using System;
using System.Windows.Forms;

namespace Kissle {
    /// <summary>
    /// Logs the user in to the wiki and opens the main window.
    /// </summary>
    public partial class Login : Form {
        /// <summary>
        /// Initializes a new instance of Login.
        /// </summary>
        public Login() {
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, EventArgs e) {
            API api = new API(txtUsername.Text, txtPassword.Text, txtAPIPath.Text);
            try {
                if (!api.Login()) {
                    MessageBox.Show("The login failed. Check the username and the password.", "Login failed");
                    return;
                }
            } catch (APIWebException exc) {
                MessageBox.Show(exc.Message, "Error");
                return;
            }
            Kissle.api = api;
            Kissle.username = txtUsername.Text;
            try {
                Kissle.Application.VerifyAuthorization();
            } catch (KissleSecurityException exc) {
                MessageBox.Show(exc.Message, "Not authorized");
                return;
            }
            // MainForm makes a button for every UI in the list, so the UIs the user may not use
            // are dropped from it.
            foreach (KissleComponentInfo uiInfo in Kissle.UIs.ToArray()) {
                if (!uiInfo.IsUserAuthorized) {
                    Kissle.UIs.Remove(uiInfo);
                    MessageBox.Show("The user interface " + uiInfo.ComponentDescription.ShortDescription + " has been disabled because of the following problem:\n" + uiInfo.Message, "Not authorized");
                }
            }
            if (Kissle.UIs.Count == 0) {
                MessageBox.Show("No user interface can be used.", "Error");
                return;
            }
            new MainForm(Kissle.UIs[0].component as IKissleUI).Show();
            Hide();
        }
    }
}
