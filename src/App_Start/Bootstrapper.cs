/*
 * Wires the web application at start-up. Init points Web API's service lookups at
 * RepositoryResolver, binds WebSecurity to the PayAnyBizDB connection's UserProfile table (UserId
 * and UserName columns, no table creation) and maps the MVC default route. The resolver builds a
 * type only when it has a constructor taking exactly one IPABRepository, and gives each such
 * instance its own new PABRepository.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Mvc;
using System.Web.Routing;
using PAB.DataAccess;
using WebMatrix.WebData;

namespace PABHtml.App_Start
{
    public static class Bootstrapper
    {
        public static void Init()
        {
            GlobalConfiguration.Configuration.DependencyResolver = new RepositoryResolver();
            WebSecurity.InitializeDatabaseConnection("PayAnyBizDB", "UserProfile", "UserId", "UserName", autoCreateTables: false);
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }

    // Hands each controller that takes an IPABRepository a new PABRepository.
    public class RepositoryResolver : System.Web.Http.Dependencies.IDependencyResolver
    {
        public object GetService(Type serviceType)
        {
            // A null answer lets Web API fall back to its default activation, so types without
            // such a constructor are still created the usual way.
            if (serviceType.GetConstructor(new[] { typeof(IPABRepository) }) == null)
                return null;
            return Activator.CreateInstance(serviceType, new PABRepository());
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return new object[0];
        }

        /// <summary>
        /// The resolver is its own scope and Dispose is empty, so ending a request scope releases
        /// nothing.
        /// </summary>
        public IDependencyScope BeginScope()
        {
            return this;
        }

        public void Dispose()
        {
        }
    }
}
