namespace quavelix.Data.Queries
{
    /// <summary>
    /// External login services the server can switch on (ExternalLoginsSettingsVm.ProviderName).
    /// The numbers follow Enums.ExternalLoginProviders; the server's own numbering is not known.
    /// </summary>
    public enum ProviderLoginServiceEnum
    {
        FacebookLogin = 0,
        TwitterLogin = 1,
        LinkedInLogin = 2,
        GoogleLogin = 3,
        YahooLogin = 4,
        MicrosoftLogin = 5
    }
}
