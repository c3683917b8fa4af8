/*
 * Rejects a Web API call before its action runs, throwing AuthenticationException unless the
 * caller is authenticated, has a non-negative WebSecurity user id and the attribute was built with
 * Permissions.p1.
 */
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Security.Authentication;
using PABHtml.Infrastructure;
using WebMatrix.WebData;


namespace PABHtml.Infrastructure.AuthAttributes
{
    public class RestrictAccessAttribute : ActionFilterAttribute
    {
        readonly Permissions required;
        public RestrictAccessAttribute(Permissions required)
        {
            this.required = required;
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {

            var isauth = WebSecurity.IsAuthenticated;
            var userId = WebSecurity.CurrentUserId;

         
            // All three tests must pass; an authenticated user with id 7 still fails when required
            // is Permissions.p2.
            if (!isauth || userId < 0 || required != Permissions.p1)
            {
                throw new AuthenticationException("You do not have the necessary permission to perform this action");
            }

            base.OnActionExecuting(actionContext);
        }
    }
}
