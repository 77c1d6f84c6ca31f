// Stand-in for Microsoft.Azure.Mobile (the MobileCenter analytics and crash-report service),
// which is not served here. Nothing is started and nothing is sent.
using System;

namespace Microsoft.Azure.Mobile
{
    public static class MobileCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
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
