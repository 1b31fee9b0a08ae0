/*
 * Plain exception type whose only data is the message passed to its constructor.
 */
using System;

namespace LormeDor.Plugins.CalleLio
{
    public class SaabPaymentFailedException : Exception
    {
        public SaabPaymentFailedException(string message)
            : base(message)
        {
        }
    }
}
