/*
 * Drives ConfigurationModel directly, giving each call a new HttpContext. All calls share one
 * in-memory session, so successive Request() calls act like one browser's visits. Login tests walk
 * OnPostLogin, a return OnGet without a token, and then an OnGet with access_token. Registration
 * tests point WebApiUrl at a one-shot HttpListener, whose handler inspects the request and answers
 * with a set status and body. RegistrationErrorTranslator is tested on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Session;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using ObriRa.DALNOLOR.WelranoPlatformAgent;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Pages;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services;
using Xunit;

namespace ObriRa.DALNOLOR.Tests
{
    /// <summary>
    /// The web console's Configuration page: the login round, the gateway registration through the
    /// web API (a listener in the test stands for it) and the translation of its errors.
    /// </summary>
    public class WebTests
    {
        /// <summary>
        /// Gateway id posted as the form field name by Register.
        /// </summary>
        private const string GatewayId = "simpati-gateway-HW1";

        /// <summary>
        /// Captures the gateway passed to SetRegisteredGateway; its Settings.WebApiUrl is repointed
        /// by every registration test.
        /// </summary>
        private readonly GatewayRoot root = new GatewayRoot();
        /// <summary>
        /// One distributed session over a memory cache, shared by every page built by Request, so
        /// login state carries from one simulated request to the next.
        /// </summary>
        private readonly ISession session = new DistributedSession(new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions())),
            "session", TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1), () => true, NullLoggerFactory.Instance, true);

        [Fact]
        public void RegistrationErrorUnauthorizedAnywhereOrForbiddenWins()
        {
            var translator = new RegistrationErrorTranslator();
            var first = new GraphQLError { Message = "Gateway is already registered" };

            // An authorization failure anywhere in the list, by message text or by the FORBIDDEN
            // code, wins over an earlier unrelated message.
            Assert.Contains("not authorized", translator.GetRegistrationErrorMessage(new[] { first, new GraphQLError { Message = "401: unauthorized" } }));
            Assert.Contains("not authorized", translator.GetRegistrationErrorMessage(new[] { first, new GraphQLError { Extensions = new GraphQLErrorExtensions { Code = "FORBIDDEN" } } }));
        }

        [Fact]
        public void RegistrationErrorOtherwiseFirstMessageElseGeneric()
        {
            var translator = new RegistrationErrorTranslator();

            // Otherwise the first message is shown as is; a blank message falls back to the
            // generic text.
            Assert.Equal("first", translator.GetRegistrationErrorMessage(new[] { new GraphQLError { Message = "first" }, new GraphQLError { Message = "second" } }));
            Assert.Contains("unknown error", translator.GetRegistrationErrorMessage(new[] { new GraphQLError { Message = " " } }));
        }

        [Fact]
        public void LoginRedirectsToProviderAndReturnWithTokenLogsInUntilLogout()
        {
            // The login redirects to the provider with this page as the URL-encoded redirect_uri.
            var redirect = Assert.IsType<RedirectResult>(Request().OnPostLogin());
            Assert.Contains("redirect_uri=http%3A%2F%2Flocalhost%3A5000%2FConfiguration", redirect.Url);
            Request().OnGet();    // the return, with the token still in the fragment

            // The next visit carries the token in the query string, which completes the pending
            // login.
            var page = Request("?access_token=token-1");
            page.OnGet();
            Assert.True(page.LoggedIn);

            page = Request();
            page.OnPostLogout();
            Assert.False(page.LoggedIn);
        }

        [Fact]
        public void LoginTokenOutsideALoginIsIgnored()
        {
            // A token with no login started before it is not accepted.
            var page = Request("?access_token=token-1");
            page.OnGet();
            Assert.False(page.LoggedIn);
        }

        [Fact]
        public void LoginReturnWithoutTokenEndsTheLogin()
        {
            // The second OnGet without a token ends the pending login, so the token that follows
            // is refused.
            Request().OnPostLogin();
            Request().OnGet();
            Request().OnGet();

            var page = Request("?access_token=token-1");
            page.OnGet();
            Assert.False(page.LoggedIn);
        }

        [Fact]
        public void RegisterWithTokenHandsTheWebApiAnswerToTheGatewayRoot()
        {
            LogIn("token-1");
            string authorization = null;
            // The handler captures the Authorization header, expected to hold the bare token. It
            // answers with a registerGateway payload whose connection and tenant fields must end
            // up in root.Registered.
            var error = Register(GatewayId, request =>
            {
                authorization = request.Headers["Authorization"];
                return (200, "{\"data\":{\"registerGateway\":{\"connection\":{\"id\":\"" + GatewayId + "\",\"hostName\":\"hub.local\",\"token\":\"key-1\"},\"tenantId\":\"tenant-1\"}}}");
            });

            Assert.Null(error);
            Assert.Equal("token-1", authorization);
            Assert.Equal(GatewayId, root.Registered.GatewayDeviceId);
            Assert.Equal("hub.local", root.Registered.HostName);
            Assert.Equal("key-1", root.Registered.Token);
            Assert.Equal("tenant-1", root.Registered.TenantId);
        }

        [Fact]
        public void RegisterSendsIdWithQuotesAndBackslashesIntactAndShowsUnauthorized()
        {
            // Quotes and backslashes check that the id is escaped inside the GraphQL string
            // literal and arrives unchanged.
            const string id = "simpati-gateway-a\"b\\c\\\"d";
            string received = null;
            var error = Register(id, request =>
            {
                // The id as a GraphQL server reads it: the JSON body's query, then the string literal in it.
                var query = JsonDocument.Parse(new StreamReader(request.InputStream).ReadToEnd()).RootElement.GetProperty("query").GetString();
                // Captures the literal's content, letting escaped characters pass, and then
                // unescapes it by JSON rules.
                var literal = Regex.Match(query, "registrationIdentifier: \"((?:[^\"\\\\]|\\\\.)*)\"").Groups[1].Value;
                received = JsonSerializer.Deserialize<string>("\"" + literal + "\"");
                // An Unauthorized message under errors must show as not authorized and register
                // nothing.
                return (200, "{\"errors\":[{\"message\":\"Unauthorized\"}]}");
            });

            Assert.Equal(id, received);
            Assert.Contains("not authorized", error);
            Assert.Null(root.Registered);
        }

        [Fact]
        public void RegisterFailingOnTheServerShowsItsStatus()
        {
            var error = Register(GatewayId, request => (500, ""));

            // With no GraphQL body, the page reports the HTTP status and its reason phrase.
            Assert.Equal("Server returned status code 500 (Internal Server Error)", error);
        }

        private ConfigurationModel Request(string query = "")
        {
            // A new context per call that carries the shared session and the given query; the page
            // model gets the fake services.
            var httpContext = new DefaultHttpContext();
            httpContext.Features.Set<ISessionFeature>(new SessionFeature { Session = session });
            httpContext.Request.QueryString = new QueryString(query);
            return new ConfigurationModel(new ConfigurationService(), root) { PageContext = new PageContext { HttpContext = httpContext } };
        }

        /// <summary>
        /// The three-step login, after which the session holds the token for the next page.
        /// </summary>
        private void LogIn(string token)
        {
            Request().OnPostLogin();
            Request().OnGet();
            Request("?access_token=" + token).OnGet();
        }

        /// <summary>
        /// Posts the Register button of the gateway to a web API on this machine that answers with
        /// the given status and body; returns the page's registration error.
        /// </summary>
        private string Register(string gatewayId, Func<HttpListenerRequest, (int, string)> webApi)
        {
            var port = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Serves exactly one request. The finally always writes a response, 500 with an empty
            // body if webApi throws, so the page's request gets an answer.
            var serving = Task.Run(() =>
            {
                var context = listener.GetContext();
                var (status, body) = (500, "");
                try
                {
                    (status, body) = webApi(context.Request);
                }
                finally
                {
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                    context.Response.Close();
                }
            });
            // Points the page's web API calls at the listener.
            root.Settings.WebApiUrl = $"http://127.0.0.1:{port}/graphql";

            var page = Request();
            // The gateway id goes in as a form field name with an empty value.
            page.Request.Form = new FormCollection(new Dictionary<string, StringValues> { { gatewayId, "" } });
            page.OnPostRegisterGateway();
            // Waits so the handler's captures are set, and any exception it threw comes out here,
            // before the assertions.
            serving.Wait();
            return page.RegistrationError;
        }

        private static int FreePort()
        {
            // Binding port 0 lets the OS pick a free port, which is read back and then released.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        /// <summary>
        /// No gateway is reported as registered.
        /// </summary>
        private class ConfigurationService : IConfigurationService
        {
            public Dictionary<string, bool> GetGatewayRegistrationStatus() => new Dictionary<string, bool>();

            public bool IsGatewayRegistered(string key) => false;
        }

        /// <summary>
        /// Root double: Settings has ClientId client-1, the Logger writes through log4net, and
        /// Registered captures SetRegisteredGateway; other members are null or do nothing.
        /// </summary>
        private class GatewayRoot : IGatewayRootService
        {
            public readonly AppSettings Settings = new AppSettings { ClientId = "client-1" };
            public RegisteredGateway Registered;

            public Logger Logger { get; } = new Logger(new LoggingProviderLog4NetImpl());
            public HealthStatusBuilder HealthStatusBuilder => null;
            public GatewayConfiguration GatewayConfiguration => null;
            /// <summary>
            /// A new AppConfiguration over the current Settings on each access, so WebApiUrl set by
            /// Register is seen by the page.
            /// </summary>
            public AppConfiguration AppConfiguration => new AppConfiguration(Settings);
            public IDeviceController DeviceController => null;

            public void Startup() { }
            public void Shutdown() { }
            public void SetRegisteredGateway(RegisteredGateway registeredGateway) => Registered = registeredGateway;
            public string CreateDiagnosticReport(Stream outputStream) => null;
        }
    }
}
