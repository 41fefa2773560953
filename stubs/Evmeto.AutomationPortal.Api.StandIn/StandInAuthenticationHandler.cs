// Stand-in for Windows (Negotiate) sign-in: signs in the user named by the X-StandIn-User request header, with that
// name as the name claim, as Windows sign-in gives it. Without the header the request is anonymous (401 where a user
// is needed). Roles come afterwards from OnPremAdClaimsTransformation, as in Windows mode.
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Evmeto.AutomationPortal.Api.StandIn
{
    public class StandInAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string SchemeName = "StandIn";
        public const string UserHeader = "X-StandIn-User";

        public StandInAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var userName = Request.Headers[UserHeader].ToString();
            if (string.IsNullOrEmpty(userName))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }

            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(CreatePrincipal(userName), SchemeName)));
        }

        /// <summary>
        /// The signed-in user as this scheme gives it, before the roles are added.
        /// </summary>
        public static ClaimsPrincipal CreatePrincipal(string userName) =>
            new(new ClaimsIdentity([new Claim(ClaimTypes.Name, userName)], SchemeName));
    }
}
