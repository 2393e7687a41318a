/*
 * MVC controller whose Index action renders the Tools view through default view lookup.
 */
using Microsoft.AspNetCore.Mvc;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Controllers
{
	public class ToolsController : Controller
	{
        public IActionResult Index()
        {
            return View();
        }
	}
}
