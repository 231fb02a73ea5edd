/*
 * Signs in locally by asking GetCurrentAdvertiserQuery for the current advertiser id. On success
 * it stores the name, that id and the logged-in flag in PazarSettings, then registers for push
 * notifications. Otherwise it reports an unknown error through OnError and returns false.
 */
using System;
using System.Threading.Tasks;
using quavelix.Data.Base;
using quavelix.Data.Commands;
using quavelix.Data.Queries;
using quavelix.Data.Shared;

namespace quavelix.Data.Commands
{
    public class AuthorizeLocallyCommand
    {
        public string Name { get; set; }

        public Action<HttpMessageBase.ResponseError> OnError { get; set; }

        public async Task<bool> Execute()
        {
            var advertiser =
                await new GetCurrentAdvertiserQuery().Execute(OnError).ConfigureAwait(false);

            // A zero id counts as failure even when the query reports success.
            if (advertiser.Success && advertiser.Data != 0)
            {
                PazarSettings.UserName = Name;
                PazarSettings.AdvertiserId = advertiser.Data;
                PazarSettings.IsLoggedIn = true;
                new RegisterPushNotificationsCommand().Execute();
                return true;
            }
            else
            {
                // OnError is called here without a null check, so it must be set before Execute
                // runs; the same handler is also passed to the query.
                OnError(new HttpMessageBase.ResponseError()
                {
                    IsValidation = false,
                    Message = Res.Strings.Error_Unknown
                });
                return false;
            }
        }
    }
}
