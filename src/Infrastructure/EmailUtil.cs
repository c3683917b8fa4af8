using System;
using PABHtml.Models;

namespace PABHtml.Infrastructure
{
    public static class EmailUtil
    {
        public static bool SendEmail(Email email)
        {
            throw new NotImplementedException();
        }
    }
}
