/*
 * Offers one internal static method that takes an exception and returns nothing.
 */
using System;

namespace Symeza.ProSystem.Trace
{
    class ExceptionHandling
    {
        internal static void HandleException(Exception ex)
        {
        }

    }
}
