/*
 * Request id: a fresh random integer from 10000 to 99998 on each call.
 */
using System;

namespace CaldaFen
{
    static class JsonRpcRequestIdHelper
    {
        public static int Get() => new Random().Next(10000, 99999);
    }
}
