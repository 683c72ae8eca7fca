using System;
using System.Collections.Generic;
using UI.Core.Communication.ResponseHandlers;

namespace UI.Core.Helpers
{
    /// <summary>
    /// Holds the program's instances, by the type that they are asked for.
    /// </summary>
    public static class ResourceLocator
    {
        private static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>
        {
            [typeof(ILogInListResponseHandler)] = new LogInListResponseHandler()
        };

        public static T GetInstance<T>() => (T)Instances[typeof(T)];
    }
}
