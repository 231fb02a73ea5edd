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

            // Blocks the caller until the connect task completes.
            TaskExt.RunSafe(() => new ChatHubClient().Connect()).Wait();
        }
    }
}
