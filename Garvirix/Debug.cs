using System;

namespace Garvirix
{
    /// <summary>
    /// The app's error log: one line on the console (standard error, so the screen output stays
    /// clean). Logging must never break the caller, so nothing escapes from here.
    /// </summary>
    public static class Debug
    {
        public static void error(string message)
        {
            try
            {
                Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss} Garvirix error: {message}");
            }
            catch (Exception)
            {
            }
        }
    }
}
