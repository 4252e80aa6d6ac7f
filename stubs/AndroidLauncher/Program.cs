// Stand-in for Android starting the app: the settings point at the backend stand-in, then MainActivity runs on the text screen.
using System;

foreach (var name in new[] { "GARVIRIX_SERVER", "AWS_ENDPOINT_URL_SNS" })
    if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, "http://127.0.0.1:5080/");
// The SNS client's key and secret (the AWS SDK's own settings), as the app was shipped with them.
foreach (var (name, value) in new[] { ("AWS_ACCESS_KEY_ID", "YOUR_AWS_ACCESS_KEY_ID"), ("AWS_SECRET_ACCESS_KEY", "YOUR_AWS_SECRET_ACCESS_KEY") })
    if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, value);
StandIn.Launcher.Start(() => new Garvirix.Droid.MainActivity());
StandIn.Launcher.Run(Console.In, Console.Out);
