/*
 * Entry point that switches the working directory to the binary's folder, then builds and runs a
 * host that serves the web app and can run as a Windows service.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web
{
	public class Program
	{
		public static void Main(string[] args)
		{
			SetCurrentDirectoryForService();

			CreateWebHostBuilder(args).Build().Run();
		}

		// Without this call, the service stops working if its binary location is different from Directory.GetCurrentDirectory()
		private static void SetCurrentDirectoryForService()
		{
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		}

		public static IHostBuilder CreateWebHostBuilder(string[] args)
		{
			var configuration = new ConfigurationBuilder()
				.AddCommandLine(args)
				.Build();
			
			var urls = GetUrlsParameter(args);
				
			return Host.CreateDefaultBuilder(args)
				.ConfigureWebHostDefaults(webBuilder =>
				{
					webBuilder
						.UseConfiguration(configuration)
						.UseUrls(urls)
						.UseStartup<Startup>();
				})
				.UseWindowsService();
		}

		private static string GetUrlsParameter(string[] args)
		{
			var urls = "http://localhost:5000";
			if (args.Length > 0 && args[0].Contains("http"))
			{
				urls = args[0];
			}

			return urls;
		}
	}
}
