/*
 * Carries the outcome of a social login: the user's name, email, image and id, an access token
 * with its expiry, a LoginState and error text. It has the same members as the LoginResult in the
 * SocialMediaHelper namespace but is a separate type.
 */
using System;
using quavelix.Data.Helpers.SocialMediaHelper;

namespace quavelix.Data.Helpers.SocialMediaBase
{
    public class LoginResult
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string ImageUrl { get; set; }

        public string UserId { get; set; }

        public string Token { get; set; }

        public DateTimeOffset ExpireAt { get; set; }

        public LoginState LoginState { get; set; }

        public string ErrorString { get; set; }
    }
}
