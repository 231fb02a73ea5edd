using System;
using System.Threading.Tasks;

namespace quavelix.Data.Helpers.SocialMediaHelper
{
    /// <summary>
    /// The platform's Facebook login.
    /// </summary>
    public interface IFacebookService
    {
        /// <summary>
        /// Completes when the login ends; LoginState tells how.
        /// </summary>
        Task<LoginResult> Login();

        void Logout();

        /// <summary>
        /// What to run with the result of a login.
        /// </summary>
        Func<LoginResult, Task> FacebookLogin { get; set; }
    }
}
