using System;
using Bugsnag;

namespace RalraNex
{
    /// <summary>
    /// Reports an error message to Bugsnag, with the key from the setting "BugsnagApiKey".
    /// </summary>
    public static class BugsnagNotification
    {
        private static readonly Client Client = new Client(Utils.AppSettingsHelper.GetValue("BugsnagApiKey"));

        public static void SendNotification(string message)
        {
            Client.Notify(new Exception(message));
        }
    }
}
