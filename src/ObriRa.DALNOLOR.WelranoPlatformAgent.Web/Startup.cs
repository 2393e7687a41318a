/*
 * Configures the web host. One gateway root instance serves every service and page, and session
 * state carries the configuration page's login. After the pipeline is built, the root starts on a
 * background task and shuts down when the host stops. ServedPort records the port that was
 * actually bound.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Threading.Tasks;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web
{
	public class Startup
	{
		private IGatewayRootService iotGatewayRoot;

		public Startup(IConfiguration configuration)
		{
			Configuration = configuration;
		}

		public IConfiguration Configuration { get; }

		public static int ServedPort { get; private set; } = 5000; // Initial value in case setting from the server fails (e.g. directly debugging)


		// This method gets called by the runtime. Use this method to add services to the container.
		public void ConfigureServices(IServiceCollection services)
		{
			// This one instance is kept in the field for startup, shutdown and logging, and is
			// also registered as the IGatewayRootService singleton.
			iotGatewayRoot = new IotGatewayRoot();
			services.AddSingleton(iotGatewayRoot);
			services.AddControllersWithViews();
			services.AddRazorPages();
			services.AddSession(options =>
			{
				// Sessions end after 20 idle minutes; the cookie is HttpOnly and marked essential.
				options.IdleTimeout = TimeSpan.FromMinutes(20);
				options.Cookie.HttpOnly = true;
				options.Cookie.IsEssential = true;
			});

			AddApplicationServices(services);
		}

		private void AddApplicationServices(IServiceCollection services)
		{
			services.AddTransient<IDeviceService, DeviceService>();
			services.AddTransient<IHealthStatusService, HealthStatusService>();
			services.AddTransient<IConfigurationService, ConfigurationService>();
		}

		// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
		public void Configure(IApplicationBuilder app, IHostApplicationLifetime lifetime, IWebHostEnvironment env)
		{
			if (env.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();
			}
			else
			{
				app.UseExceptionHandler("/Error");
				app.UseHsts();
			}

			app.UseHttpsRedirection();
			app.UseStaticFiles();
			// Session is added before routing and endpoints so that page handlers can read and
			// write session values.
			app.UseSession();
			app.UseRouting();
			app.UseEndpoints(endpoints =>
			{
				endpoints.MapRazorPages();
				endpoints.MapControllers();
			});

			lifetime.ApplicationStopping.Register(OnApplicationStopping);
			GetServedPort(app);
			// Startup runs on the thread pool, so Configure returns without waiting for it.
			Task.Run(() => { StartIotGatewayRoot(); });
		}

		/// <summary>
		/// Takes the port of the first server address that parses as a URI; failed parses are
		/// logged and skipped, and if none parses the default 5000 stays.
		/// </summary>
		private void GetServedPort(IApplicationBuilder app)
		{
			var addressesFeature = app.ServerFeatures.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>();
			foreach (var address in addressesFeature.Addresses)
			{
				try
				{
					ServedPort = new Uri(address).Port;
					return;
				}
				catch (Exception e)
				{
					iotGatewayRoot.Logger.Log("Main", e);
				}
			}
		}

		private void StartIotGatewayRoot()
		{
			iotGatewayRoot.Startup();
		}

		private void OnApplicationStopping()
		{
			iotGatewayRoot.Shutdown();
		}
	}
}
