/*
 * Adds ToUri to strings, parsing them with the Uri constructor.
 */
using System;

namespace UriTester
{
    public static class UriExtensions
    {
        public static Uri ToUri(this string uri)
        {
            return new Uri(uri);
        }
    }
}
