// Stand-in for Microsoft.Azure.Mobile (the MobileCenter analytics and crash-report service),
// which is not served here. Start only records which services the app asked for; nothing is sent.
using System;
using System.Collections.Generic;

namespace Microsoft.Azure.Mobile
{
    public static class MobileCenter
    {
        public static string AppSecret { get; private set; }

        public static List<Type> Services { get; } = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services.AddRange(services);
        }
    }
}

namespace Microsoft.Azure.Mobile.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.Azure.Mobile.Crashes
{
    public class Crashes
    {
    }
}
