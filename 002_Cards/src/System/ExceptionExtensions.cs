/*
 * Formats an exception and its full chain of inner exceptions as plain text, writing three lines
 * per level: type name, message and stack trace.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace System
{
    public static class ExceptionExtensions
    {
        public static string ToDebugString(this Exception exception)
        {
            StringBuilder sb = new StringBuilder();

            string type = "Exception";

            for (Exception ex = exception; ex != null; ex = ex.InnerException)
            {
                sb.AppendLine(string.Format("{0} Type: {1}", type, ex.GetType().FullName));
                sb.AppendLine(string.Format("{0} Message: {1}", type, ex.Message));
                sb.AppendLine(string.Format("{0} Stack Trace: {1}", type, ex.StackTrace));

                // After the first pass every deeper level is labelled Inner Exception, so a chain
                // of two gives one Exception block and then one Inner Exception block.
                type = "Inner Exception";
            }
            return sb.ToString();
        }
    }
}
