/*
 * Index page model with no handlers or state of its own.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Pages
{
    public class IndexModel : PageModel
    {
    }
}
