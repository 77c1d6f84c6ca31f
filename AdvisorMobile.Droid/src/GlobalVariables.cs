/*
 * Holds app-wide static state: a fingerprint-disabled flag and a shared progress dialog.
 */
using Android.App;
using System;

namespace AdvisorMobile.Droid
{
    public class GlobalVariables
    {
        public static Boolean FingerPrintDisabled { get; set; }
    
        public static ProgressDialog progress { get; set; }
    }
}
