/*
 * Maps breeze/{controller}/{action}, where the action comes from the URL, and
 * api/{controller}/{id} with an optional id.
 */
using System.Web.Http;

namespace PABHtml.App_Start
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute("BreezeApi", "breeze/{controller}/{action}");
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
        }
    }
}
