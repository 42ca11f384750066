using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Prinerio.Storefront.Example.Controllers
{
    // Stands in for EPiServer's sign-in (ASP.NET membership and roles): the users are the appSetting SignIn:Users
    // ("name:password;name:password"), the members of CmsAdmins the appSetting SignIn:CmsAdmins (comma-separated);
    // forms authentication keeps who signed in.
    public class SignInController : Controller
    {
        public const string AdminRole = "CmsAdmins";

        [HttpGet]
        public ActionResult Index(string returnUrl)
        {
            return View("Index", (object)returnUrl);
        }

        [HttpPost]
        public ActionResult Index(string userName, string password, string returnUrl)
        {
            var known = Setting("SignIn:Users").Split(';').Select(x => x.Split(new[] { ':' }, 2))
                .Any(x => x.Length == 2 && x[0].Trim() == userName && x[1] == password);
            if (!known)
            {
                ViewData["Error"] = "Unknown user name or wrong password.";
                return View("Index", (object)returnUrl);
            }

            FormsAuthentication.SetAuthCookie(userName, false);
            return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/StorefrontTool/Index");
        }

        // Called on PostAuthenticateRequest: the signed-in user gets the CmsAdmins role when the config names them.
        public static void SetPrincipal(HttpContext context)
        {
            var identity = context.User?.Identity;
            if (identity == null || !identity.IsAuthenticated)
            {
                return;
            }

            var admin = Setting("SignIn:CmsAdmins").Split(',').Any(x => x.Trim() == identity.Name);
            context.User = new GenericPrincipal(identity, admin ? new[] { AdminRole } : new string[0]);
        }

        private static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
