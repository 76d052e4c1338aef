/*
 * Library exception, built from a message alone or from a message plus the inner exception that
 * caused it.
 */
using System;

namespace WeldeRia.MK.ECommerce.Generic
{
    public class ECommerceException : Exception
    {
        public ECommerceException(string message) : base(message)
        {
        }

        public ECommerceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
