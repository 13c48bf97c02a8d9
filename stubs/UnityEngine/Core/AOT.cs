// Stand-in for AOT.MonoPInvokeCallbackAttribute (marks native callbacks for ahead-of-time compilation): a marker only.
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute { }
}
