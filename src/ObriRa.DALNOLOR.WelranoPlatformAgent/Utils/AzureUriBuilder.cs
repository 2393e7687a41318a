/*
 * Builds stage-specific URLs for the sign-in page and the GraphQL web API from a DeploymentStage.
 * Non-production stages get a short prefix from GetStagePrefix in their host names, and production
 * uses hosts without a prefix. The sign-in URL carries a fixed query that includes the client id
 * and a local redirect port.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
    /// <summary>
    /// Various Azure URI stuff.
    /// </summary>
    public class AzureUriBuilder
    {
        /// <summary>
        /// Url for Azure AD authentication.
        /// </summary>
        public string GetAzureAdUrl(DeploymentStage deploymentStage, string clientId, int servedPort)
        {
            // Example: Development gives the prefix "dev", so the hostname is
            // "dev-identity.example" and the login host is "dev-login.example".
            var stagePrefix = GetStagePrefix(deploymentStage);
            var hostname = $"{stagePrefix}-identity.example";
            var authUrl = $"https://{stagePrefix}-login.example/{hostname}/oauth2/v2.0/authorize";

            // Production overwrites both values built above, so its "prod" prefix is never used in
            // this method.
            if (deploymentStage == DeploymentStage.Production)
            {
                hostname = "identity.example";
                authUrl = $"https://login.example/{hostname}/oauth2/v2.0/authorize";
            }

            // The scope and redirect values are already percent-encoded here, while clientId is
            // inserted without encoding. The redirect goes to localhost on servedPort with the
            // path /Configuration.
            var parametersList = new string[]
            {
                $"p=B2C_1A_signin_otp_aware",
                $"client_id={clientId}",
                $"nonce=defaultNonce",
                $"scope=https%3A%2F%2F{hostname}%2Fwpb-api%2Fapi_access",
                $"response_type=token",
                $"prompt=login",
                $"redirect_uri=http%3A%2F%2Flocalhost%3A{servedPort}%2FConfiguration"
            };

            return $"{authUrl}?{string.Join("&", parametersList)}";
        }

        /// <summary>
        /// Production gets a fixed host, and every other stage puts its prefix in front as a
        /// subdomain; Integration, for example, gives "int.api.example".
        /// </summary>
        public string GetWebApiUrl(DeploymentStage deploymentStage)
        {
            if (deploymentStage == DeploymentStage.Production)
            {
                return "https://api.example/graphql";
            }

            return $"https://{GetStagePrefix(deploymentStage)}.api.example/graphql";
        }

        private string GetStagePrefix(DeploymentStage deploymentStage)
        {
            switch (deploymentStage)
            {
                case DeploymentStage.Development:
                    return "dev";

                case DeploymentStage.Preview:
                    return "prev";

                case DeploymentStage.Integration:
                    return "int";

                case DeploymentStage.Production:
                    return "prod";

                // Any value not listed falls back to "prod", so in GetWebApiUrl an unlisted stage
                // gets "prod.api.example" and not the production host.
                default:
                    return "prod";
            }
        }
    }
}
