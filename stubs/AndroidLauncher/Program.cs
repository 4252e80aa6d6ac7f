// Stand-in for Android starting the app: the settings point at the backend stand-in, then MainActivity runs on the text screen.
using System;

foreach (var name in new[] { "GARVIRIX_SERVER", "AWS_ENDPOINT_URL_SNS" })
    if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, "http://127.0.0.1:5080/");
StandIn.Launcher.Start(() => new Garvirix.Droid.MainActivity());
StandIn.Launcher.Run(Console.In, Console.Out);
