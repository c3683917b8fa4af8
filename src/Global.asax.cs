/*
 * Runs once at application start: registers the Web API configuration, calls Bootstrapper.Init,
 * then removes the XML formatter so content negotiation cannot answer in XML.
 */
using System.Json;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.Mvc;
using PAB.Model;
using PABHtml.App_Start;

namespace PABHtml
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
           

            //Startup
            Bootstrapper.Init();
            MediaTypeFormatterCollection formatters = GlobalConfiguration.Configuration.Formatters;
            formatters.Remove(formatters.XmlFormatter);

        }
    }
}
