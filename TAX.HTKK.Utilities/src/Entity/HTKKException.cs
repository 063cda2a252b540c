/*
 * An exception whose two-argument constructor uses fnName as its message and, when
 * HTKKConfig.ENABLE_LOGGING equals "1", also writes a log line.
 */
using System;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Utilities.Entity
{
    public class HTKKException: Exception
    {
        public HTKKException() { }
        public HTKKException(string fnName, Exception inner) : base(fnName, inner)
        {
            // The line holds only the day/month/year, fnName and inner's stack trace; inner must
            // be non-null because inner.StackTrace is read.
            string message = string.Format("{0} - {1}: {2}." + Environment.NewLine, DateTime.Now.ToString("dd/MM/yyyy"), fnName, inner.StackTrace);
            if (HTKKConfig.ENABLE_LOGGING.Equals("1")) HTKKFile.SimpleLogException(message);
        }
    }
}
