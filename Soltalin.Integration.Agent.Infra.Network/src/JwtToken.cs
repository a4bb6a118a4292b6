/*
 * Holds an access token and treats it as expired slightly before its stated lifetime ends.
 */
using System;
using IdentityModel.Client;

namespace Soltalin.Integration.Agent.Infra.Network
{
    class JwtToken
    {
        public string AccessToken { get; }
        public DateTime IssueDateTime { get; }
        public long ExpiresIn { get; }
        /// <summary>
        /// With ExpiresIn of 3600, this turns false 3570 seconds after construction.
        /// </summary>
        public bool IsValid => DateTime.UtcNow.Subtract(IssueDateTime).TotalSeconds < ExpiresIn - 30;

        public JwtToken(TokenResponse tokenResponse)
        {
            IssueDateTime = DateTime.UtcNow;
            ExpiresIn = tokenResponse.ExpiresIn;
            AccessToken = tokenResponse.AccessToken;
        }
    }
}
