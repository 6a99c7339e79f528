/*
 * Maps true to the string "on" and false to "off".
 */
using NetCoreServer;
using Serilog;
using System.Diagnostics.Tracing;

namespace RbService
{
    public class OS2LHelper
    {
        public static string BooleanToOnOff(bool value)
        {
            return value ? "on" : "off";
        }
    }
}
