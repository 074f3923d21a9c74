/*
 * Serves the default view for the site's home page.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace AgvWebApi.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
