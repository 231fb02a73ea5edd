namespace quavelix.Data.Commands
{
    using Extensions;
    using Notifications;
    using Shared;
    using System;

    public class RegisterPushNotificationsCommand
    {
        /// <summary>
        /// One static hook shared by all instances. If it is unset, only the chat hub connects.
        /// </summary>
        public static Action RegisterPush { get; set; }

        public void Execute()
        {
            if (!CymerioSettings.IsLoggedIn) return;

            RegisterPush?.Invoke();

            // Not awaited: Connect keeps retrying while the hub is unreachable.
            TaskExt.RunSafe(() => new ChatHubClient().Connect());
        }
    }
}
