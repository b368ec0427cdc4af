using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Text renderings of stack traces and exceptions for logs.
    /// </summary>
    public static class ErrorUtility
    {
        /// <summary>
        /// The caller's stack, at most <paramref name="frames"/> frames, one "Type.Method()" line
        /// per frame, starting with the method that called this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallerStackTrace(int frames)
        {
            StackFrame[] stackFrames = new StackTrace(1, false).GetFrames();
            var text = new StringBuilder();
            for (int i = 0; i < stackFrames.Length && i < frames; i++)
            {
                MethodBase method = stackFrames[i].GetMethod();
                if (method == null)
                {
                    continue;
                }
                string typeName = method.DeclaringType != null ? method.DeclaringType.Name + "." : "";
                text.Append(typeName).Append(method.Name).Append("()").AppendLine();
            }
            return text.ToString();
        }

        /// <summary>
        /// A full report of <paramref name="e"/>: type, message and stack of the exception and of
        /// each inner exception.
        /// </summary>
        public static string GetExceptionReport(Exception e)
        {
            var text = new StringBuilder();
            int depth = 0;
            for (Exception current = e; current != null; current = current.InnerException)
            {
                if (depth > 0)
                {
                    text.AppendLine("--- Inner exception " + depth + " ---");
                }
                text.AppendLine("Type: " + current.GetType().FullName);
                text.AppendLine("Message: " + current.Message);
                text.AppendLine("Stack trace:");
                text.AppendLine(current.StackTrace);
                depth++;
            }
            return text.ToString();
        }
    }
}
