using System;
using System.Windows;

namespace HomeBox2Client
{
    /// <summary>
    /// Tells the user that the files are shared: the guest link where there is one, the password
    /// and the expiry.
    /// </summary>
    public partial class SaveSucceededDialog : Window
    {
        public string Link { get; }
        public string Password { get; }
        public string Expiration { get; }
        public bool IsPasswordInEmailBody { get; }

        /// <summary>
        /// For a share by link: the guest link is the share id under the Web UI's address.
        /// </summary>
        public SaveSucceededDialog(string shareId, Uri webUIUrlBase, string password, string expiration, bool isPasswordInEmailBody)
            : this(string.IsNullOrEmpty(shareId) ? "" : new Uri(webUIUrlBase, shareId).ToString(), password, expiration, isPasswordInEmailBody)
        {
        }

        /// <summary>
        /// For a share by e-mail, which has no link to show.
        /// </summary>
        public SaveSucceededDialog(string password, string expiration, bool isPasswordInEmailBody)
            : this("", password, expiration, isPasswordInEmailBody)
        {
        }

        private SaveSucceededDialog(string link, string password, string expiration, bool isPasswordInEmailBody)
        {
            this.Link = link;
            this.Password = password;
            this.Expiration = expiration;
            this.IsPasswordInEmailBody = isPasswordInEmailBody;
            InitializeComponent();
            this.DataContext = this;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
