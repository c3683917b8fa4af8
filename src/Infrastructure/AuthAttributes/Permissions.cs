/*
 * Bit flags combined by OR; Admin sets all three bits, so it equals 7.
 */
using System;
using System.Web.Security;

namespace PABHtml.Infrastructure.AuthAttributes
{
    [Flags]
    public enum Permissions
    {
        p1 = 1,
        p2 = 2,
        p3 = 4,
        Admin = p1 | p2 | p3
    }
}
