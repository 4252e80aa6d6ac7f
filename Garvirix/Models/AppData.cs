/*
 * Holds a shared, settable version string that reads "?" until assigned.
 */
using System;
namespace Garvirix.Models
{
    public class AppData
    {
        public static string Version = "?";
    }
}
