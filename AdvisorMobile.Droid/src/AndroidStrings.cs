/*
 * Holds the fixed English texts of the sign-in alerts: a title, messages that send the user back
 * to password sign-in, and prompts to set up a screen lock or a fingerprint in the device
 * settings.
 */
namespace AdvisorMobile.Droid
{
    /// <summary>
    /// Texts of the sign-in alerts that the JavaScript bridge shows.
    /// </summary>
    public static class AndroidStrings
    {
        public const string signIn = "Sign in";
        public const string unauthorizedNewUser = "Fingerprint sign-in is set up for another user. Please sign in with your user name and password.";
        /// <summary>
        /// This text and the next are two halves: the first ends with a space and the second begins
        /// with one, so whatever is joined between them stays apart.
        /// </summary>
        public const string fingerprintAuthenticationError1 = "Fingerprint sign-in for ";
        public const string fingerprintAuthenticationError2 = " is not available now. Please sign in with your password.";
        public const string addLoginPin = "Set up a screen lock (PIN, pattern or password) in the device settings to use fingerprint sign-in.";
        public const string addFingerprint = "Add a fingerprint in the device settings to use fingerprint sign-in.";
    }
}
