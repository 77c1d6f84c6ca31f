// The AndroidHost: the console program that plays the phone. It starts the app's launcher activity
// through the Android stand-in, prints the screen after each command and takes these commands:
// tap N, type N text, menu, back, pause, resume, network off|on, finger ok|no|error, quit.
// Options: --tablet, --no-sensor, --no-finger, --no-lock.
using System;
using System.Linq;
using System.Reflection;
using StandIn;

Phone.IsTablet = args.Contains("--tablet");
Phone.HasSensor = !args.Contains("--no-sensor");
Phone.FingerEnrolled = !args.Contains("--no-finger");
Phone.ScreenLock = !args.Contains("--no-lock");
Phone.Start(Assembly.Load("AdvisorMobile.Droid"));

var screen = Show();
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    try
    {
        switch (words[0])
        {
            case "tap":
                screen.Tap(int.Parse(words[1]));
                break;
            case "type":
                screen.Type(int.Parse(words[1]), words.Length > 2 ? words[2] : "");
                break;
            case "menu":
                MainThread.Run(FormsPlatform.TapMenuButton);
                break;
            case "back":
                MainThread.Run(Phone.Back);
                break;
            case "pause":
            case "resume":
                MainThread.Run(() => Phone.SetBackground(words[0] == "pause"));
                break;
            case "network":
                MainThread.Run(() => Phone.SetNetwork(words[1] == "on"));
                break;
            case "finger":
                MainThread.Run(() => Phone.Finger(words[1]));
                break;
            case "quit":
                return;
            default:
                Console.WriteLine("commands: tap N, type N text, menu, back, pause, resume, network off|on, finger ok|no|error, quit");
                continue;
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException || e is IndexOutOfRangeException)
    {
        Console.WriteLine("no such item: " + line);
        continue;
    }
    screen = Show();
}

static Screen Show()
{
    // Long enough for the sign-in page's delayed post to start.
    Phone.Settle(1200);
    var screen = Screen.Read();
    Console.WriteLine(screen.Text);
    return screen;
}
