using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using RalraNex.Entities;
using RestSharp;

namespace RalraNex
{
    /// <summary>
    /// The client's settings (App.config appSettings) and the web addresses they name. Nothing here
    /// touches WPF.
    /// </summary>
    public static class Utils
    {
        private static readonly RestClient Client = new RestClient();

        public static class AppSettingsHelper
        {
            /// <summary>
            /// A missing key reads as the empty string.
            /// </summary>
            public static string GetValue(string key)
            {
                return ConfigurationManager.AppSettings[key] ?? string.Empty;
            }

            public static void SetValue(string key, string value)
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (configuration.AppSettings.Settings[key] == null)
                {
                    configuration.AppSettings.Settings.Add(key, value);
                }
                else
                {
                    configuration.AppSettings.Settings[key].Value = value;
                }
                configuration.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        public static class MixpanelNotification
        {
            public static void SendNotification(string eventName)
            {
                Send(eventName, new Dictionary<string, string>());
            }

            /// <summary>
            /// A connect event also carries the protocol it connects with.
            /// </summary>
            public static void SendConnectNotification(string eventName)
            {
                Send(eventName, new Dictionary<string, string>
                {
                    { "protocol", AppSettingsHelper.GetValue("protocol") },
                    { "protocolType", AppSettingsHelper.GetValue("protocolType") },
                    { "scramble", AppSettingsHelper.GetValue("scramble") }
                });
            }

            private static void Send(string eventName, Dictionary<string, string> properties)
            {
                // The event is posted without waiting; a failed post is dropped.
                RestRequest request = new RestRequest(AppSettingsHelper.GetValue("AnalyticsUrl"), Method.Post);
                request.AddJsonBody(new { @event = eventName, properties });
                _ = Client.ExecuteAsync(request);
            }
        }

        public static class Api
        {
            public static void SetIsBestAvailable(string isBestAvailable)
            {
                AppSettingsHelper.SetValue("IsBestAvailable", isBestAvailable);
            }

            /// <summary>
            /// Saves protocol, OpenVPN type and scramble, in that order; a null entry keeps what is
            /// stored.
            /// </summary>
            public static void SaveProtocol(string[] protocolInfo)
            {
                string[] keys = { "protocol", "protocolType", "scramble" };
                for (int i = 0; i < keys.Length; i++)
                {
                    if (protocolInfo[i] != null)
                    {
                        AppSettingsHelper.SetValue(keys[i], protocolInfo[i]);
                    }
                }
            }

            public static void SaveLastVersionCheck()
            {
                AppSettingsHelper.SetValue("LastVersionCheck", DateTime.Now.ToString(CultureInfo.CurrentCulture));
            }

            public static string GetLatestVersionNumber()
            {
                return GetLatestVersion()?.Version ?? string.Empty;
            }

            public static string GetLatestVersionLink()
            {
                return GetLatestVersion()?.Link ?? string.Empty;
            }

            private static LatestVersion GetLatestVersion()
            {
                return Client.Execute<LatestVersion>(new RestRequest(AppSettingsHelper.GetValue("UpdateUrl"))).Data;
            }

            /// <summary>
            /// Fetches the notifications and records how many are newer than the last one seen,
            /// as "N New notifications", the newest id and the time of the fetch. A failed fetch
            /// gives no notifications and records nothing.
            /// </summary>
            public static List<Notification> GetNotifications()
            {
                RestResponse<List<Notification>> response = Client.Execute<List<Notification>>(new RestRequest(AppSettingsHelper.GetValue("NotificationsUrl")));
                if (!response.IsSuccessful || response.Data == null)
                {
                    return new List<Notification>();
                }
                int.TryParse(AppSettingsHelper.GetValue("LastNotificationId"), out int lastId);
                AppSettingsHelper.SetValue("NewNotificationsCount", response.Data.Count(n => n.Id > lastId) + " New notifications");
                AppSettingsHelper.SetValue("LastNotificationId", response.Data.Select(n => n.Id).Append(lastId).Max().ToString());
                AppSettingsHelper.SetValue("NotificationsFetched", DateTime.Now.ToString(CultureInfo.CurrentCulture));
                return response.Data;
            }

            public static bool SendFeedback(string message)
            {
                RestRequest request = new RestRequest(AppSettingsHelper.GetValue("FeedbackUrl"), Method.Post);
                request.AddJsonBody(new { message });
                return Client.Execute(request).IsSuccessful;
            }

            private class LatestVersion
            {
                public string Version { get; set; }

                public string Link { get; set; }
            }
        }

        /// <summary>
        /// Adds the location id to the setting "favorites", or removes it when it is there.
        /// </summary>
        public static void SaveFavorites(string id)
        {
            List<string> favorites = AppSettingsHelper.GetValue("favorites").Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (!favorites.Remove(id))
            {
                favorites.Add(id);
            }
            AppSettingsHelper.SetValue("favorites", string.Join(";", favorites));
        }

        /// <summary>
        /// Records when the feedback ribbon was closed; sent feedback also records the send.
        /// </summary>
        public static void SaveLastFeedbackClosed(bool sent)
        {
            string now = DateTime.Now.ToString(CultureInfo.CurrentCulture);
            AppSettingsHelper.SetValue("LastFeedbackClosed", now);
            if (sent)
            {
                AppSettingsHelper.SetValue("LastFeedbackSent", now);
            }
        }

        public static void SaveKillSwitchConfiguration(bool killSwitch)
        {
            AppSettingsHelper.SetValue("KillSwitch", killSwitch ? "1" : "0");
        }

        public static void SaveBlockLANConfiguration(bool blockLan)
        {
            AppSettingsHelper.SetValue("BlockLAN", blockLan ? "1" : "0");
        }

        /// <summary>
        /// Also adds the app to the user's Run key, or removes it, so Windows starts it at sign-in.
        /// </summary>
        public static void SaveStartupConfiguration(bool startup)
        {
            AppSettingsHelper.SetValue("Startup", startup ? "1" : "0");
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
            {
                if (startup)
                {
                    run.SetValue("FastVPN", "\"" + Environment.ProcessPath + "\"");
                }
                else
                {
                    run.DeleteValue("FastVPN", false);
                }
            }
        }

        public static void SaveAutoConnectConfiguration(bool autoConnect)
        {
            AppSettingsHelper.SetValue("AutoConnect", autoConnect ? "1" : "0");
        }

        public static void SaveProtocol(string protocol)
        {
            AppSettingsHelper.SetValue("protocol", protocol);
        }

        public static void SaveOpenVpnType(string openVpnType)
        {
            AppSettingsHelper.SetValue("protocolType", openVpnType);
        }

        public static void SaveScrambleConfiguration(bool scramble)
        {
            AppSettingsHelper.SetValue("scramble", scramble ? "1" : "0");
        }
    }
}
