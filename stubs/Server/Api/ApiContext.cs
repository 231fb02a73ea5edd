// Stand-in of the marketplace web server: what a handler knows of the request it answers.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using quavelix.Data.Base;
using quavelix.Server.State;

namespace quavelix.Server.Api
{
    /// <summary>
    /// The request being answered: its language, the site's address as the client sees it, the
    /// state, and the validation errors gathered so far (binding adds its own). A handler that
    /// adds an error is answered 400 with the ModelStates, whatever it returns.
    /// </summary>
    public sealed class ApiContext
    {
        public ApiContext(HttpContext http, MarketState state, string messageName, string localeSegment)
        {
            Http = http;
            State = state;
            MessageName = messageName;
            LocaleSegment = localeSegment;
            Locale = state.FindCulture(localeSegment)?.Value ?? state.DefaultLocale;
            SiteUrl = http.Request.Scheme + "://" + http.Request.Host + "/";
        }

        public HttpContext Http { get; }

        public MarketState State { get; }

        /// <summary>
        /// The name in the URL, as "GetAppListingSearchQuery" or "GetChatHistoryQuery.ForAppSinceDate".
        /// </summary>
        public string MessageName { get; }

        /// <summary>
        /// The locale segment as sent ("sq" in /sq/Api/...), or null when the URL had none.
        /// </summary>
        public string LocaleSegment { get; }

        /// <summary>
        /// The language of the answer's texts: the segment's culture, else the default culture.
        /// </summary>
        public string Locale { get; }

        /// <summary>
        /// "{scheme}://{host:port}/", the base the client called.
        /// </summary>
        public string SiteUrl { get; }

        /// <summary>
        /// "sq/" when the request had a locale segment, else "" (for links in the answers).
        /// </summary>
        public string UrlLocale => string.IsNullOrEmpty(LocaleSegment) ? "" : Locale + "/";

        public List<HttpMessageBase.ModelState> Errors { get; } = new List<HttpMessageBase.ModelState>();

        public bool IsValid => Errors.Count == 0;

        /// <summary>
        /// Records a validation error of the property at the dotted path name.
        /// </summary>
        public void AddError(string name, string message) =>
            Errors.Add(new HttpMessageBase.ModelState { Name = name, IsValid = false, ErrorMessage = message });

        /// <summary>
        /// Ends the handler with a 400 answer when an error has been recorded.
        /// </summary>
        public void ThrowIfInvalid(string message = null)
        {
            if (!IsValid)
                throw new ApiValidationException(message, Errors);
        }

        public const string AuthCookie = "PazarAdvAuth";

        public const string VisitorCookie = "PazarVisitor";

        private string _visitorId;

        /// <summary>
        /// The signed-in advertiser of the auth cookie; null for a visitor.
        /// </summary>
        public Advertiser CurrentAdvertiser =>
            Http.Request.Cookies.TryGetValue(AuthCookie, out var token) && State.Sessions.TryGetValue(token, out var id)
                ? State.Advertisers.FirstOrDefault(a => a.Id == id)
                : null;

        /// <summary>
        /// The signed-in advertiser; a visitor is answered 401 {Message}.
        /// </summary>
        public Advertiser RequireAdvertiser() =>
            CurrentAdvertiser ?? throw new ApiException(T("SignInFirst"), StatusCodes.Status401Unauthorized);

        /// <summary>
        /// The visitor's id from its cookie; a visitor without one is given one.
        /// </summary>
        public string VisitorId
        {
            get
            {
                if (_visitorId != null) return _visitorId;
                if (!Http.Request.Cookies.TryGetValue(VisitorCookie, out _visitorId))
                {
                    _visitorId = Guid.NewGuid().ToString("N");
                    Http.Response.Cookies.Append(VisitorCookie, _visitorId, new CookieOptions { Path = "/" });
                }
                return _visitorId;
            }
        }

        /// <summary>
        /// Starts a session for the advertiser: the auth cookie names it from now on.
        /// </summary>
        public void SignIn(Advertiser advertiser)
        {
            var token = Guid.NewGuid().ToString("N");
            State.Sessions[token] = advertiser.Id;
            Http.Response.Cookies.Append(AuthCookie, token, new CookieOptions { Path = "/", HttpOnly = true });
        }

        /// <summary>
        /// Ends the request's session and expires its cookie.
        /// </summary>
        public void SignOut()
        {
            if (Http.Request.Cookies.TryGetValue(AuthCookie, out var token))
                State.Sessions.Remove(token);
            Http.Response.Cookies.Delete(AuthCookie, new CookieOptions { Path = "/" });
        }

        /// <summary>
        /// The text in the request's language.
        /// </summary>
        public string T(LocalText text) => State.Text(text, Locale);

        /// <summary>
        /// The text of State.Texts in the request's language.
        /// </summary>
        public string T(string key) => State.Text(key, Locale);
    }

    /// <summary>
    /// Ends a handler with an error answer {Message} of the given status (500 unless told).
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode = StatusCodes.Status500InternalServerError) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    /// <summary>
    /// Ends a handler with a 400 answer {Message, ModelStates}.
    /// </summary>
    public class ApiValidationException : ApiException
    {
        public const string DefaultMessage = "The request is invalid.";

        public ApiValidationException(string message, IEnumerable<HttpMessageBase.ModelState> modelStates)
            : base(message ?? DefaultMessage, StatusCodes.Status400BadRequest)
        {
            ModelStates = modelStates.ToList();
        }

        public ApiValidationException(string name, string errorMessage)
            : this(null, new[] { new HttpMessageBase.ModelState { Name = name, IsValid = false, ErrorMessage = errorMessage } })
        {
        }

        public List<HttpMessageBase.ModelState> ModelStates { get; }
    }
}
