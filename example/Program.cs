// The host's part, what Android does to start the app: creates MainActivity and runs its OnCreate, then
// hands stdin to the console screen. The server the app talks to is named on the command line
// (--directory URL) or in CHATPOINTX_DIRECTORY: the app's own directory address is never called.
using System;
using Android.App;
using ChatPointX.Droid;
using ChatPointX.Helpers;
using ConsoleScreen;

var directory = Environment.GetEnvironmentVariable("CHATPOINTX_DIRECTORY");
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--directory" && i + 1 < args.Length) directory = args[++i];
    else if (args[i].StartsWith("--directory=")) directory = args[i].Substring("--directory=".Length);
}
if (string.IsNullOrEmpty(directory))
{
    Console.Error.WriteLine("usage: ChatPointX.Example --directory URL (or CHATPOINTX_DIRECTORY=URL), URL being the server's directory address, e.g. http://[::1]:5080/dpAuth/svc/post/");
    return 2;
}
Settings.DirectoryUrl = directory;

var activity = new MainActivity();
new Instrumentation().CallActivityOnCreate(activity, null);
Screen.Current.Run(Console.In, Console.Out);
return 0;
