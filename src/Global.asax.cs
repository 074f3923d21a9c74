/*
 * Runs once when the application starts: after log4net is configured, it registers two routes, a
 * Web API route under api/ and a conventional MVC route that defaults to Home/Index.
 */
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace AgvWebApi
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            //从 Web.config 读取 log4net 配置
            log4net.Config.XmlConfigurator.Configure();

            // This route goes first because routes are tried in order, and an api/... URL would
            // also fit {controller}/{action}/{id}.
            RouteTable.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
