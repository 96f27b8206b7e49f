// Stand-in for Fidelity's sign-in: AuthenticationService is a sign-in stand-in that hands out the user id
// it was made with and a token made at sign-in (a fresh GUID); it checks nothing and grants nothing else.
// AuthenticatedHttpClient adds "Authorization: Bearer <token>" to each request and forwards it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fidelity.Authentication
{
    public class UserData
    {
        public string userId;
    }

    public class AuthenticationData
    {
        public UserData userData;
        public string accessToken;
    }

    public class AuthenticationService
    {
        private readonly AuthenticationData data;

        public AuthenticationService(string userId)
        {
            data = new AuthenticationData { userData = new UserData { userId = userId }, accessToken = Guid.NewGuid().ToString("N") };
        }

        public Task<AuthenticationData> GetAuthenticationData() => Task.FromResult(data);
    }

    public class AuthenticatedHttpClient : IHttpClient
    {
        private readonly IHttpClient inner;
        private readonly AuthenticationService auth;

        public AuthenticatedHttpClient(IHttpClient inner, AuthenticationService auth)
        {
            this.inner = inner;
            this.auth = auth;
        }

        public async Task<string> DoGet(string url, Dictionary<string, string> headers) => await inner.DoGet(url, await WithToken(headers));

        public async Task<string> DoPost(string url, string json, Dictionary<string, string> headers) => await inner.DoPost(url, json, await WithToken(headers));

        public async Task<string> DoDelete(string url, string json, Dictionary<string, string> headers) => await inner.DoDelete(url, json, await WithToken(headers));

        private async Task<Dictionary<string, string>> WithToken(Dictionary<string, string> headers)
        {
            Dictionary<string, string> all = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            all["Authorization"] = "Bearer " + (await auth.GetAuthenticationData()).accessToken;
            return all;
        }
    }
}
