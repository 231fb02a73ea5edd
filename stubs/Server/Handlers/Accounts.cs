// Stand-in of the marketplace web server: accounts (sign-in with a password or an external
// provider, sign-up with the SMS confirmation, forgotten password, profile, sign-out).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using quavelix.Data.Commands;
using quavelix.Data.Enums;
using quavelix.Data.Queries;
using quavelix.Server.Api;
using quavelix.Server.State;

namespace quavelix.Server.Handlers
{
    /// <summary>
    /// The account calls (jobs.md J18–J21). The session is the PazarAdvAuth cookie of
    /// ApiContext.SignIn; no SMS gateway or mail server exists, so the SMS code and the reset
    /// e-mail are printed on the server's console (the code is also kept in Advertiser.SmsCode).
    /// </summary>
    public static class Accounts
    {
        public static void Register(HandlerRegistry registry)
        {
            registry.Command<SignInAccountCommand, SignInAccountCommand.Response>(SignIn);
            registry.Query<GetCurrentAdvertiserQuery, long>((context, query) => context.CurrentAdvertiser?.Id ?? 0);
            registry.Command<SignUpAdvertiserCommand, string>((context, command) =>
                SignUp(context, command, command.ReEmail, command.RePassword)?.Id.ToString());
            registry.Command<SignUpStoreCommand, string>(SignUpStore);
            registry.Command<ConfirmSmsAccountCommand, string>(ConfirmSms);
            registry.Command<ForgetPasswordAccountCommand, string>(ForgetPassword);
            registry.Query<GetAdvertiserAsProfilePageQuery, GetAdvertiserAsProfilePageQuery.Response>(ProfilePage);
            registry.Command<EditAdvertiserCommand, string>(Edit);
            registry.Command<SignOutAccountCommand, string>((context, command) =>
            {
                context.SignOut();
                return null;
            });
            registry.Command<ExternalSignUpAccountCommand, string>(ExternalSignUp);
            registry.Query<GetActiveExternalLoginsSettingQuery, List<ExternalLoginsSettingsVm>>((context, query) =>
                context.State.ExternalLogins.Where(l => l.Active).OrderBy(l => l.Ordinal).Select(l => new ExternalLoginsSettingsVm
                {
                    Id = l.Id,
                    ProviderName = l.Provider,
                    ProviderNameString = l.Provider.ToString(),
                    Active = l.Active,
                    Ordinal = l.Ordinal
                }).ToList());
            registry.Command<UpdateUserDeviceInfoCommand, string>((context, command) =>
            {
                var advertiser = context.RequireAdvertiser();
                advertiser.DeviceToken = command.DeviceToken;
                advertiser.DeviceType = command.DeviceType;
                return null;
            });
        }

        /// <summary>
        /// Email is the e-mail address, or the phone number when the mobile registration is on. A
        /// wrong pair is one error on Password; an account whose SMS code is pending is refused.
        /// </summary>
        public static SignInAccountCommand.Response SignIn(ApiContext context, SignInAccountCommand command)
        {
            Required(context, nameof(command.Email), command.Email);
            Required(context, nameof(command.Password), command.Password);
            context.ThrowIfInvalid();

            var advertiser = FindByLogin(context.State, command.Email);
            if (advertiser == null || advertiser.Password == null || advertiser.Password != command.Password)
                throw new ApiValidationException(nameof(command.Password), "The e-mail or password is wrong.");
            if (advertiser.SmsCode != null)
                throw new ApiValidationException(nameof(command.Email), "Confirm the account with the code sent by SMS first.");

            context.SignIn(advertiser);
            return new SignInAccountCommand.Response
            {
                Type = context.State.StoreOfAdvertiser(advertiser.Id) != null
                    ? SignInAccountCommand.Response.OfType.Store
                    : SignInAccountCommand.Response.OfType.Advertiser,
                Name = advertiser.Name,
                IsVip = advertiser.IsVip
            };
        }

        /// <summary>
        /// A new private account, not signed in. With the mobile registration on, Email may be a
        /// phone number; an SMS code is then sent to that number (else to Telephone) and must be
        /// confirmed before the account signs in. Null when invalid (the errors are recorded).
        /// </summary>
        public static Advertiser SignUp(ApiContext context, SignUpAccountCommand command, string reEmail, string rePassword)
        {
            var state = context.State;
            var mobile = state.SettingIsTrue("IsMobileRegisterAvailable");
            var email = command.Email?.Trim();
            var byPhone = mobile && IsPhone(email);

            Required(context, nameof(command.Name), command.Name);
            if (Required(context, nameof(command.Email), email))
            {
                if (!byPhone && !IsEmail(email))
                    context.AddError(nameof(command.Email), "The Email field is not a valid e-mail address.");
                else if (FindByLogin(state, email) != null)
                    context.AddError(nameof(command.Email), "'" + email + "' is already taken.");
                else if (reEmail != null && reEmail.Trim() != email)
                    context.AddError("ReEmail", "The e-mail addresses do not match.");
            }
            if (Required(context, nameof(command.Telephone), command.Telephone) && !IsPhone(command.Telephone.Trim()))
                context.AddError(nameof(command.Telephone), "The Telephone field is not a valid phone number.");
            if (Required(context, nameof(command.Password), command.Password) && rePassword != null && rePassword != command.Password)
                context.AddError("RePassword", "The passwords do not match.");
            if (!context.IsValid)
                return null;

            var advertiser = new Advertiser
            {
                Id = state.NextId(state.Advertisers, a => a.Id),
                Email = byPhone ? null : email,
                Password = command.Password,
                Name = command.Name.Trim(),
                Phone = byPhone ? email : command.Telephone.Trim()
            };
            if (mobile)
            {
                advertiser.SmsCode = Random.Shared.Next(100000, 1000000).ToString();
                Console.WriteLine("SMS to " + advertiser.Phone + ": your confirmation code is " + advertiser.SmsCode);
            }
            state.Advertisers.Add(advertiser);
            return advertiser;
        }

        /// <summary>
        /// A company account with its store; Link is the store's address on the site (unique).
        /// </summary>
        public static string SignUpStore(ApiContext context, SignUpStoreCommand command)
        {
            var login = command.Link?.Trim();
            if (Required(context, nameof(command.Link), login) && context.State.Stores.Any(s => string.Equals(s.Login, login, StringComparison.OrdinalIgnoreCase)))
                context.AddError(nameof(command.Link), "'" + login + "' is already taken.");
            var advertiser = SignUp(context, command, command.ReEmail, command.RePassword);
            if (advertiser == null)
                return null;

            advertiser.IsCompany = true;
            advertiser.CompanyName = advertiser.Name;
            var state = context.State;
            state.Stores.Add(new Store
            {
                Id = state.NextId(state.Stores, s => s.Id),
                Login = login,
                Name = advertiser.Name,
                AdvertiserId = advertiser.Id,
                Slogan = command.Slogan,
                Description = command.Description,
                LocationId = advertiser.LocationId,
                Phone = advertiser.Phone,
                Email = advertiser.Email,
                Logo = command.ImageLogo
            });
            return advertiser.Id.ToString();
        }

        /// <summary>
        /// MobileNumber is what the user signed up with (the phone, or the e-mail whose account
        /// the SMS went to); the code must be the one sent.
        /// </summary>
        public static string ConfirmSms(ApiContext context, ConfirmSmsAccountCommand command)
        {
            var number = command.MobileNumber?.Trim();
            var advertiser = string.IsNullOrEmpty(number)
                ? null
                : context.State.Advertisers.FirstOrDefault(a => a.SmsCode != null
                    && (a.Phone == number || string.Equals(a.Email, number, StringComparison.OrdinalIgnoreCase)));
            if (advertiser == null)
                throw new ApiValidationException(nameof(command.MobileNumber), "No confirmation is pending for this number.");
            if (command.Code?.Trim() != advertiser.SmsCode)
                throw new ApiValidationException(nameof(command.Code), "The code is wrong.");

            advertiser.SmsCode = null;
            return null;
        }

        /// <summary>
        /// "Sends" the password reset e-mail: no mail server exists, so it is printed.
        /// </summary>
        public static string ForgetPassword(ApiContext context, ForgetPasswordAccountCommand command)
        {
            if (!Required(context, nameof(command.Email), command.Email?.Trim()))
                context.ThrowIfInvalid();
            var advertiser = FindByLogin(context.State, command.Email.Trim());
            if (advertiser?.Email == null)
                throw new ApiValidationException(nameof(command.Email), "No account has this e-mail address.");

            Console.WriteLine("E-mail to " + advertiser.Email + ": reset your password at " + context.SiteUrl + context.UrlLocale
                              + "Registration/ResetPassword?id=" + advertiser.Id);
            return null;
        }

        /// <summary>
        /// The signed-in advertiser's profile as the edit command the settings screen sends back.
        /// </summary>
        public static GetAdvertiserAsProfilePageQuery.Response ProfilePage(ApiContext context, GetAdvertiserAsProfilePageQuery query)
        {
            var advertiser = context.RequireAdvertiser();
            return new GetAdvertiserAsProfilePageQuery.Response
            {
                Edit = new EditAdvertiserCommand
                {
                    Name = advertiser.Name,
                    Telephone = advertiser.Phone,
                    Address = advertiser.Address,
                    Zip = advertiser.Zip,
                    Email = advertiser.Email,
                    ReEmail = advertiser.Email,
                    Viber = advertiser.Viber,
                    Skype = advertiser.Skype,
                    WhatsApp = advertiser.WhatsApp,
                    YesIWantInformationAndOffer = advertiser.YesIWantInformationAndOffer,
                    ChangeAdLocationCmd = new ChangeAdLocationCommand { LocationId = advertiser.LocationId }
                }
            };
        }

        /// <summary>
        /// Saves the profile: Name and Telephone required, the e-mail (required unless the account
        /// has none) not another account's, the location a known one.
        /// </summary>
        public static string Edit(ApiContext context, EditAdvertiserCommand command)
        {
            var advertiser = context.RequireAdvertiser();
            var email = command.Email?.Trim();
            Required(context, nameof(command.Name), command.Name);
            Required(context, nameof(command.Telephone), command.Telephone);
            if (string.IsNullOrEmpty(email))
            {
                if (advertiser.Email != null)
                    Required(context, nameof(command.Email), email);
            }
            else if (!IsEmail(email))
                context.AddError(nameof(command.Email), "The Email field is not a valid e-mail address.");
            else if (FindByLogin(context.State, email) is Advertiser other && other != advertiser)
                context.AddError(nameof(command.Email), "'" + email + "' is already taken.");
            var locationId = command.ChangeAdLocationCmd?.LocationId;
            if (locationId != null && context.State.FindLocation(locationId.Value) == null)
                context.AddError("ChangeAdLocationCmd.LocationId", "Choose a location.");
            context.ThrowIfInvalid();

            advertiser.Name = command.Name.Trim();
            advertiser.Phone = command.Telephone.Trim();
            advertiser.Email = string.IsNullOrEmpty(email) ? null : email;
            advertiser.Address = command.Address;
            advertiser.Zip = command.Zip;
            advertiser.Viber = command.Viber;
            advertiser.Skype = command.Skype;
            advertiser.WhatsApp = command.WhatsApp;
            advertiser.YesIWantInformationAndOffer = command.YesIWantInformationAndOffer;
            advertiser.LocationId = locationId ?? advertiser.LocationId;
            return null;
        }

        /// <summary>
        /// Signs in the account linked to the provider's user id; else links the account of the
        /// same e-mail, else creates one (confirmed: the provider vouches for it).
        /// </summary>
        public static string ExternalSignUp(ApiContext context, ExternalSignUpAccountCommand command)
        {
            if (!Enum.TryParse<ExternalLoginProviders>(command.Provider, true, out var provider))
                context.AddError(nameof(command.Provider), "Unknown provider.");
            Required(context, nameof(command.ProviderUserId), command.ProviderUserId);
            context.ThrowIfInvalid();

            var state = context.State;
            var key = provider.ToString();
            var email = command.Email?.Trim();
            var advertiser = state.Advertisers.FirstOrDefault(a => a.ExternalIds.TryGetValue(key, out var id) && id == command.ProviderUserId)
                             ?? (string.IsNullOrEmpty(email) ? null : FindByLogin(state, email));
            if (advertiser == null)
            {
                if (!Required(context, nameof(command.Name), command.Name?.Trim()))
                    context.ThrowIfInvalid();
                advertiser = new Advertiser
                {
                    Id = state.NextId(state.Advertisers, a => a.Id),
                    Email = string.IsNullOrEmpty(email) ? null : email,
                    Name = command.Name.Trim()
                };
                state.Advertisers.Add(advertiser);
            }
            advertiser.ExternalIds[key] = command.ProviderUserId;
            advertiser.SmsCode = null;
            context.SignIn(advertiser);
            return null;
        }

        /// <summary>
        /// The account whose e-mail (any case) or phone is the login.
        /// </summary>
        public static Advertiser FindByLogin(MarketState state, string login) =>
            string.IsNullOrWhiteSpace(login)
                ? null
                : state.Advertisers.FirstOrDefault(a => string.Equals(a.Email, login.Trim(), StringComparison.OrdinalIgnoreCase)
                                                        || a.Phone == login.Trim());

        private static bool Required(ApiContext context, string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                return true;
            context.AddError(name, "The " + name + " field is required.");
            return false;
        }

        private static bool IsEmail(string value) =>
            MailAddress.TryCreate(value, out var address) && address.Address == value;

        private static bool IsPhone(string value) => value != null && Regex.IsMatch(value, @"^\+?[0-9 ]{6,20}$");
    }
}
