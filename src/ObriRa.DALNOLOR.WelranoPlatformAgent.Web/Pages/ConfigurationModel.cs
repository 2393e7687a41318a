/*
 * Razor page model that handles logging in and registering the gateway. A login post stores a
 * state in session and redirects to an external login URL. Later GET requests move that state
 * forward until an access_token query value arrives, and the token is then kept in session. A
 * register post uses that token to send a GraphQL registerGateway mutation to the web API. On
 * success, the returned connection details go to the gateway root service. The handlers share the
 * login state and token only through session, and the registration status only through the
 * configuration service.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Pages
{
	public class ConfigurationModel : PageModel
	{
		/// <summary>
		/// Steps of the login round trip: Initial before any login, RedirectedToProvider after the
		/// login post, ReturnedFromProvider after one GET with no token, and LoginTokenReceived
		/// once a token is stored.
		/// </summary>
		private enum LoginSessionState
		{
			Initial,
			RedirectedToProvider,
			ReturnedFromProvider,
			LoginTokenReceived
		}

		private const string SessionKeyLoginState = "loginState";
		private const string SessionKeyWebApiToken = "azureWebApiToken";

		private readonly IConfigurationService configurationService;
		private readonly IGatewayRootService gatewayRootService;

		private LoginSessionState SessionState
		{
			get
			{
				// A missing or unparseable session value reads as Initial, so a new or expired
				// session counts as logged out.
				var sessionStateString = HttpContext.Session.GetString(SessionKeyLoginState);
				if (Enum.TryParse(sessionStateString, out LoginSessionState sessionState))
				{
					return sessionState;
				}

				return LoginSessionState.Initial;
			}
			set => HttpContext.Session.SetString(SessionKeyLoginState, value.ToString());
		}

		public bool LoggedIn => SessionState == LoginSessionState.LoginTokenReceived;

		public bool GatewayReady
		{
			get
			{
				// Each read refreshes from the configuration service; the result is true whenever
				// a gateway is known, registered or not.
				RefreshGatewayRegistrationStatus();
				return GatewayRegistrationStatus.Count > 0;
			}
		}

		/// <summary>
		/// Maps each gateway device id to whether it is registered; it is empty when the device
		/// controller has no gateway.
		/// </summary>
		public Dictionary<string, bool> GatewayRegistrationStatus { get; set; } = new Dictionary<string, bool>();

		public string RegistrationError { get; private set; }

		private readonly AzureUriBuilder uriBuilder = new AzureUriBuilder();
		private readonly RegistrationErrorTranslator registrationErrorTranslator = new RegistrationErrorTranslator();

		public ConfigurationModel(IConfigurationService configurationService, IGatewayRootService gatewayRootService)
		{
			this.configurationService = configurationService;
			this.gatewayRootService = gatewayRootService;
		}

		public ActionResult OnGet()
		{
			try
			{
				// Trace: a login post sets RedirectedToProvider. A GET carrying access_token then
				// stores the token and sets LoginTokenReceived. A GET without a token moves
				// RedirectedToProvider to ReturnedFromProvider, and a second tokenless GET clears
				// the state back to Initial. A token that arrives while the state is Initial or
				// LoginTokenReceived is ignored.
				string token = Request.Query["access_token"];
				var currentState = SessionState;
				var loginInProgress = currentState == LoginSessionState.RedirectedToProvider ||
				                      currentState == LoginSessionState.ReturnedFromProvider;
				if (token != null && loginInProgress)
				{
					SessionState = LoginSessionState.LoginTokenReceived;
					HttpContext.Session.SetString(SessionKeyWebApiToken, token);
				}
				else if (SessionState == LoginSessionState.ReturnedFromProvider)
				{
					HttpContext.Session.Remove(SessionKeyLoginState);
				}
				else if (SessionState == LoginSessionState.RedirectedToProvider)
				{
					SessionState = LoginSessionState.ReturnedFromProvider;
				}

				RefreshGatewayRegistrationStatus();
				return new PageResult();
			}
			catch (Exception e)
			{
				// The exception is logged under Web and then rethrown, so the exception handler
				// still produces the error response.
				gatewayRootService.Logger.Log("Web", e);
				throw;
			}
		}

		public ActionResult OnPostLogin()
		{
			try
			{
				// Set before redirecting, so the provider's return GET is recognised as a login in
				// progress.
				SessionState = LoginSessionState.RedirectedToProvider;
				
				DeploymentStage stage = gatewayRootService.AppConfiguration.AppSettings.DeploymentStage;
				string clientId = gatewayRootService.AppConfiguration.AppSettings.ClientId;
				var loginUrl = uriBuilder.GetAzureAdUrl(stage, clientId, Startup.ServedPort);
				return new RedirectResult(loginUrl);
			}
			catch (Exception e)
			{
				gatewayRootService.Logger.Log("Web", e);
				throw;
			}
		}

		public ActionResult OnPostLogout()
		{
			try
			{
				SessionState = LoginSessionState.Initial;
				return new PageResult();
			}
			catch (Exception e)
			{
				gatewayRootService.Logger.Log("Web", e);
				throw;
			}
		}

		public ActionResult OnPostRegisterGateway()
		{
			RegistrationError = null;
			try
			{
				// Only form keys with the gateway prefix count, and the whole key, prefix
				// included, is used as the gateway id. Registered ids are skipped and the first
				// unregistered one is registered, so each post makes at most one registration.
				foreach (string key in Request.Form.Keys)
				{
					if (key.StartsWith("simpati-gateway-", StringComparison.Ordinal))
					{
						if (configurationService.IsGatewayRegistered(key))
						{
							continue;
						}

						RegisterGateway(key);
						break;
					}
				}

				RefreshGatewayRegistrationStatus();
				return new PageResult();
			}
			catch (Exception e)
			{
				gatewayRootService.Logger.Log("Web", e);
				throw;
			}
		}

		/// <summary>
		/// Sends the registerGateway mutation for one id and records the result: either an error
		/// text in RegistrationError or the new registration through OnGatewayRegistered.
		/// </summary>
		private void RegisterGateway(string gatewayId)
		{
			var handler = new HttpClientHandler();
			var settings = gatewayRootService.AppConfiguration.AppSettings.Proxy;

			// Set proxy if enabled
			if (settings is {UseProxy: true})
			{
				handler.Proxy = new WebProxy(settings.Host, settings.Port)
				{
					Credentials = new NetworkCredential(settings.UserName, settings.Password)
				};
				handler.UseProxy = true;
			}

			using (var client = new HttpClient(handler))
			{
				var token = HttpContext.Session.GetString(SessionKeyWebApiToken);

				var webApiUrl = gatewayRootService.AppConfiguration.AppSettings.WebApiUrl;
				// A null or empty WebApiUrl setting falls back to the URL derived from the
				// deployment stage.
				var baseAddress = string.IsNullOrEmpty(webApiUrl) ? uriBuilder.GetWebApiUrl(gatewayRootService.AppConfiguration.AppSettings.DeploymentStage) : webApiUrl;
				client.BaseAddress = new Uri(baseAddress);
				// The session token is sent as-is as the Authorization header value; without a token
				// the header is left out, and the web API answers that the user is not authorized.
				if (token != null)
				{
					client.DefaultRequestHeaders.Add("Authorization", token);
				}

				// JSON body whose query string holds the mutation; the id sits in a GraphQL string
				// inside that JSON string, hence the double escaping.
				var query = "{\"query\":\"mutation {  registerGateway (input: { registrationIdentifier: \\\"" +
				            EscapeQueryValue(gatewayId) + "\\\" }) {connection { id hostName token } tenantId } }\"}";

				// The request and the body read both block, so the handler returns only after the
				// server has answered.
				var response = DoPostQuery(client, query);
				var responseTask = response.Content.ReadAsStringAsync();
				responseTask.Wait();

				if (response.IsSuccessStatusCode)
				{
					var queryResult = responseTask.Result;
					var result = IotGatewayRoot.AzureJsonConverter.Deserialize<GraphQLResponse<RegisterGatewayResponseContent>>(queryResult);
					// Outcomes are checked in order: reported GraphQL errors, then a reply missing
					// its connection or tenant id, then success.
					if (result.Errors != null && result.Errors.Length > 0)
					{
						RegistrationError = registrationErrorTranslator.GetRegistrationErrorMessage(result.Errors);
						LogRegistrationError(gatewayId, responseTask.Result);
					}
					else if (result.Data?.RegisterGateway?.Connection == null || result.Data.RegisterGateway.TenantId == null)
					{
						RegistrationError = "The response from the server was empty. If this happens again please contact support!";
						LogRegistrationError(gatewayId, RegistrationError);
					}
					else
					{
						OnGatewayRegistered(gatewayId, result.Data.RegisterGateway);
					}
				}
				else
				{
					object context = null;
					// The sent query is attached as log context only for status 400; for example,
					// 401 gives "Server returned status code 401 (Unauthorized)".
					if (response.StatusCode == HttpStatusCode.BadRequest)
					{
						context = query;
					}
					
					RegistrationError = $"Server returned status code {(int)response.StatusCode} ({response.ReasonPhrase})";
					LogRegistrationError(gatewayId, RegistrationError, context);
				}
			}
		}

		// Escapes a value for a GraphQL string literal that is itself embedded in a JSON string
		private static string EscapeQueryValue(string value)
		{
			// Example: a"b becomes a\"b after the first pass and a\\\"b after the second; JSON
			// parsing turns that back into a\"b, and GraphQL parsing into a"b.
			var graphQlEscaped = value.Replace("\\", "\\\\").Replace("\"", "\\\"");
			return graphQlEscaped.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		private void LogRegistrationError(string gatewayId, string message, object context = null)
		{
			gatewayRootService.Logger.Log("Web", LogLevel.Warn,
				$"Error registering gateway {gatewayId}: {message}", context);
		}

		/// <summary>
		/// Stores the id with the returned connection id, host name, token and tenant id through
		/// the gateway root service, then refreshes the status shown on the page.
		/// </summary>
		private void OnGatewayRegistered(string gatewayDeviceId, RegisterGatewayResponse response)
		{
			IotHubConnectionInfo connectionInfo = response.Connection;
			var registeredGateway = new RegisteredGateway(gatewayDeviceId, connectionInfo.ID, connectionInfo.HostName,
				connectionInfo.Token, response.TenantId);
			gatewayRootService.SetRegisteredGateway(registeredGateway);

			RefreshGatewayRegistrationStatus();
		}

		private HttpResponseMessage DoPostQuery(HttpClient client, string query)
		{
			var content = new StringContent(query, Encoding.UTF8, "application/json");
			// An empty relative URI posts to the client's BaseAddress itself.
			var result = client.PostAsync("", content);
			result.Wait();
			return result.Result;
		}

		private void RefreshGatewayRegistrationStatus()
		{
			GatewayRegistrationStatus = configurationService.GetGatewayRegistrationStatus();
		}
	}
}
