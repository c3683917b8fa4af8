/*
 * Renders the MVC start page and hands the current request URL to the view through ViewBag.MyURL.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace PABHtml.Controllers
{
    public class HomeController : Controller
    {

        public ActionResult Index()
        {
            ViewBag.MyURL = this.Request.Url;
            return View();
        }
    }
}
