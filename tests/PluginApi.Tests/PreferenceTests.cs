namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// xUnit creates a new instance for each test, so _settings starts empty every time.
    /// </summary>
    public class PreferenceTests
    {
        /// <summary>
        /// The host keeps plugin settings and answers the plugin's setting requests.
        /// </summary>
        private readonly ConcurrentDictionary<String, String> _settings = new ConcurrentDictionary<String, String>();

        private void OnSettingRequest(Object sender, PluginSettingRequestEventArgs e)
        {
            switch (e.RequestType)
            {
                case PluginSettingRequestType.GetSetting:
                    // When a name is missing, this reports false with a null value.
                    e.SetValue(this._settings.TryGetValue(e.SettingName, out var value), value);
                    break;
                case PluginSettingRequestType.SetSetting:
                    this._settings[e.SettingName] = e.SettingValue;
                    break;
                case PluginSettingRequestType.DeleteSetting:
                    // Deleting a missing name does nothing.
                    this._settings.TryRemove(e.SettingName, out _);
                    break;
                case PluginSettingRequestType.ListSettings:
                    e.SetNames(this._settings.Keys.ToArray());
                    break;
            }
        }

        [Fact]
        public void HostSignsAccountInAndOutThroughCallbackUrls()
        {
            // Stored under "Preference_" + name + "_Value". It is set before load so that load has
            // something to restore.
            this._settings["Preference_account_Value"] = "old";
            var plugin = new TestPlugin();
            // Plugin author's code: the account signs in and out when asked.
            var account = (PluginPreferenceAccount)plugin.PluginPreferences.Single();
            account.LoginRequested += (s, e) => account.ReportLogin("ann", "token1", "refresh1");
            account.LogoutRequested += (s, e) => account.ReportLogout();
            var statuses = new BlockingCollection<PluginStatusMessage>();
            // The handler is attached before load, because load reads the stored value through it.
            plugin.PluginSettingRequest += this.OnSettingRequest;
            plugin.PluginStatusChanged += (s, e) => statuses.Add(e.PluginStatus);
            PluginHost.Load(plugin);

            // The stored user name is restored when the plugin loads.
            Assert.Equal("old", account.Value);

            // The status is reported asynchronously after the callback, hence the 5-second
            // TryTake.
            plugin.ServiceEvents.OnUrlCallbackReceived(new Uri(account.LoginUrl));
            Assert.True(statuses.TryTake(out var status, 5000));
            Assert.Equal(PluginStatus.Normal, status.Status);
            Assert.Equal("ann", account.Value);
            // The access token is stored by the host under its own setting name.
            Assert.Equal("token1", this._settings["Preference_account_AccessToken"]);

            plugin.ServiceEvents.OnUrlCallbackReceived(new Uri(account.LogoutUrl));
            Assert.True(statuses.TryTake(out status, 5000));
            Assert.Equal(PluginStatus.Error, status.Status);
            Assert.Equal("You need to sign in to Account", status.Message);
            // PluginStatus holds the very object that was reported.
            Assert.Same(status, plugin.PluginStatus);
            Assert.False(account.IsValid);
        }

        [Fact]
        public void PluginSettingsGoThroughHostRequests()
        {
            var plugin = new TestPlugin();
            plugin.PluginSettingRequest += this.OnSettingRequest;

            Assert.False(plugin.TryGetPluginSetting("Color", out _));
            plugin.SetPluginSetting("Color", "red");
            plugin.SetPluginSetting("Size", "2");
            Assert.True(plugin.TryGetPluginSetting("Color", out var color));
            Assert.Equal("red", color);
            plugin.DeletePluginSetting("Size");
            Assert.Equal(new[] { "Color" }, plugin.ListPluginSettings());
        }

        [Fact]
        public void PreferencesCannotBeAddedTwiceOrAfterLoad()
        {
            var plugin = new TestPlugin();
            // The constructor already added "account". This name differs only in case and is still
            // rejected.
            Assert.Throws<ArgumentException>(() => plugin.PluginPreferences.Add(new PluginPreferenceAccount("ACCOUNT")));
            // A name with a space is rejected at construction.
            Assert.Throws<ArgumentException>(() => new PluginPreferenceAccount("my account"));
            plugin.PluginSettingRequest += this.OnSettingRequest;
            PluginHost.Load(plugin);
            // After load the preference list is closed.
            Assert.Throws<InvalidOperationException>(() => plugin.PluginPreferences.Add(new PluginPreferenceAccount("Other")));
        }
    }
}
