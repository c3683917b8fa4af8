// Stand-in for the parts of Breeze's server library (Breeze.WebApi2, Breeze.ContextProvider) that
// this program uses; no registry here serves them.
using System;
using System.Collections.Generic;

namespace Breeze.WebApi2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BreezeControllerAttribute : Attribute
    {
    }
}

namespace Breeze.ContextProvider
{
    public class SaveResult
    {
        public List<object> Entities { get; set; }
        public List<KeyMapping> KeyMappings { get; set; }
    }

    public class KeyMapping
    {
        public string EntityTypeName { get; set; }
        public object TempValue { get; set; }
        public object RealValue { get; set; }
    }
}
