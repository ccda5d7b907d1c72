/*
 * Lazily creates a process-wide SwiftBic that is separate from SwiftBic.Instance; each init call
 * replaces it with a freshly loaded object.
 */
using beltatra.Cfg.Helpers;
using beltatra.Stg.ProcessingHost;

namespace beltatra.Common.Tools
{
    public static class PersonalSwiftBic
    {
        private static SwiftBic SwiftBic;

        public static bool init()
        {
            SwiftBic = new SwiftBic();
            return SwiftBic.Init();
        }

        public static SwiftBic getInstance()
        {
            if (SwiftBic == null)
            {
                // The result of init is ignored, so check IsInit on the returned object.
                init();
            }

            return SwiftBic;
        }
    }
}
