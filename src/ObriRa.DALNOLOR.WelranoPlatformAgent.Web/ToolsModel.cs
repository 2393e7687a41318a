/*
 * Page model whose post handler writes a diagnostic report into a memory stream and returns it as
 * a zip download, under the file name the gateway root service returns.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.IO;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web
{
	public class ToolsModel : PageModel
	{
		private readonly IGatewayRootService gatewayRootService;

		public ToolsModel(IGatewayRootService gatewayRootService)
		{
			this.gatewayRootService = gatewayRootService;
		}

		public IActionResult OnPostCreateDocument()
		{
			var stream = new MemoryStream();

			var diagnosticReportFileName = gatewayRootService.CreateDiagnosticReport(stream);
			// Writing leaves the stream at its end; the download starts from the beginning.
			stream.Position = 0;
			
			// FileStreamResult disposes the stream once it has been sent.
			var result = new FileStreamResult(stream, "application/zip");
			result.FileDownloadName = diagnosticReportFileName;
			return result;
		}
	}
}
