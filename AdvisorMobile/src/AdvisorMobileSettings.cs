using System.Collections.Generic;

namespace AdvisorMobile
{
    /// <summary>
    /// Settings read from the embedded config.json. The credentials and enrolment flags are
    /// changed at run time by the sign-in page's scripts.
    /// </summary>
    public class AdvisorMobileSettings
    {
        public string BaseAddress { get; set; }
        public string Application { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string PortalCode { get; set; }
        public bool RememberMeEnroll { get; set; }
        public bool TouchIdEnroll { get; set; }
        public List<string> PageRedirectionMessage { get; set; }

        /// <summary>
        /// The absolute url of a portal path, with or without its leading slash.
        /// </summary>
        public string MobileUri(string path)
        {
            return BaseAddress.TrimEnd('/') + "/" + (path ?? "").TrimStart('/');
        }
    }
}
