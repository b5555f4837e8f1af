/*
 * Exception whose message the preview window shows when export or printing throws it.
 */
using System;

namespace CableSystem.Reporting
{
    public class LimitPdfPageException : Exception
    {
        public LimitPdfPageException(string message) : base(message) { }
    }
}
