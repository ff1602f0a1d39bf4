/*
 * Account preference whose Value is the signed-in user name, stored together with access and
 * refresh tokens. Load builds login and logout callback URLs under the service's callback base,
 * subscribes to URL callbacks and restores the stored state. A callback that matches one of those
 * URLs raises LoginRequested or LogoutRequested. The plugin's code answers with ReportLogin or
 * ReportLogout, which persist the state and update the plugin status.
 */
namespace Zalbevan
{
    using System;

    public class PluginPreferenceAccount : PluginPreference
    {
        public String AccessToken { get; set; }
        public String RefreshToken { get; set; }

        public String LoginUrl { get; private set; }
        public String LoginUrlTitle { get; set; }

        public String LogoutUrl { get; private set; }
        public String LogoutUrlTitle { get; set; }

        public String ErrorMessage { get; set; }

        public Boolean HasLogout { get; set; } = true;

        public event EventHandler<EventArgs> LoginRequested;
        public event EventHandler<EventArgs> LogoutRequested;

        public PluginPreferenceAccount(String name)
            : base(PluginPreferenceType.Account, name)
        {
            this.DisplayName = "Account";
            // Accounts are required by default, so the preference counts as missing until a user
            // name is set.
            this.IsRequired = true;
            this.LoginUrlTitle = "Sign in";
            this.LogoutUrlTitle = "Sign out";
        }

        public void ReportLogin(String userName, String accessToken, String refreshToken)
        {
            if (userName == null)
            {
                // A missing user name becomes "", so Value is non-null and IsValid is true after
                // any login.
                userName = "";
            }
            // The tokens are set before Value, whose changed event handlers may read them.
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            Value = userName;

            // Runs after Value is assigned, so the new user name is what gets stored.
            SaveSettings();

            this.Plugin.OnPluginStatusChanged(PluginStatus.Normal, null, null, null);
        }

        public void ReportLogout()
        {
            AccessToken = null;
            RefreshToken = null;
            Value = null;

            SaveSettings();

            // With no ErrorMessage and the default DisplayName, the status text is "You need to
            // sign in to Account".
            this.Plugin.OnPluginStatusChanged(PluginStatus.Error, String.IsNullOrEmpty(ErrorMessage) ? $"You need to sign in to {this.DisplayName}" : ErrorMessage, null, null);
        }

        private void SaveSettings()
        {
            // A Value that is not a string is saved as null.
            SaveSetting("Value", Value as String);
            SaveSetting("AccessToken", AccessToken);
            SaveSetting("RefreshToken", RefreshToken);
        }

        protected override void Load()
        {
            var serviceEvents = this.Plugin.ServiceEvents;
            // For example, callback base "B" and name "Acc" give "B/preference/Acc/login" and
            // "B/preference/Acc/logout".
            var urlBase = $"{serviceEvents.GetCallbackUrlBase()}/preference/{Name}";

            this.LoginUrl = $"{urlBase}/login";
            this.LogoutUrl = $"{urlBase}/logout";
            serviceEvents.UrlCallbackReceived += OnUrlCallbackReceived;

            // Restoring Value goes through the setter and raises the changed event when a stored
            // value exists, so the tokens are restored first.
            AccessToken = RestoreSetting("AccessToken", null);
            RefreshToken = RestoreSetting("RefreshToken", null);
            Value = RestoreSetting("Value", null);
        }

        protected override void Unload()
        {
            // Only the tokens are saved here, and Value keeps whatever was last stored by
            // ReportLogin or ReportLogout.
            SaveSetting("AccessToken", AccessToken);
            SaveSetting("RefreshToken", RefreshToken);

            // Removes the subscription added in Load.
            this.Plugin.ServiceEvents.UrlCallbackReceived -= OnUrlCallbackReceived;
        }

        private void OnUrlCallbackReceived(Object sender, UrlCallbackReceivedEventArgs e)
        {
            // Compares the full absolute URI, so a query string or trailing slash on the callback
            // does not match.
            if (e.Uri.AbsoluteUri.EqualsNoCase(LoginUrl))
            {
                var handler = LoginRequested;
                if (handler != null)
                {
                    Helpers.BeginInvoke(handler, sender, EventArgs.Empty);
                }
            }
            else if (e.Uri.AbsoluteUri.EqualsNoCase(LogoutUrl))
            {
                var handler = LogoutRequested;
                if (handler != null)
                {
                    Helpers.BeginInvoke(handler, sender, EventArgs.Empty);
                }
            }
        }
    }
}
