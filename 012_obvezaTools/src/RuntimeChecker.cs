/*
 * True under the Mono runtime, found by its Mono.Runtime type.
 */
using System;

namespace obveza.Tools
{
    public static class RuntimeChecker
    {
        public static bool IsRunningOnMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }
    }
}
