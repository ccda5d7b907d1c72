/*
 * Shared base for folder-watching registrators. Subclasses implement Start for a directory and
 * report the outcome through ErrorCode. That code also indexes the message table used for
 * ErrorText.
 */
namespace beltatra.Common.Tools
{
    public abstract class AFileRegistrator
    {
        public const int E_SUCCESS = 0;
        public const int E_EXTERNAL = 1;
        public const int E_WRONG_DIR = 2;
        public const int E_QUEUE_EMPTY = 3;
        public const int E_FILE_NOT_EXISTS = 4;
        public const int E_EMPTY_DELEGAT = 5;
        /// <summary>
        /// Indexed by the E_ codes above, so the entries must keep their order. Callers fill the
        /// invalid-folder text with the path and the external-error text with an exception message.
        /// </summary>
        protected readonly static string[] aErrorText = { beltatra.Common.Tools.Properties.Resource.beltatraCommErrOK,
                                                          beltatra.Common.Tools.Properties.Resource.beltatraCommErrExternalError,
                                                          beltatra.Common.Tools.Properties.Resource.beltatraCommErrInvalidFolder,
                                                          beltatra.Common.Tools.Properties.Resource.beltatraCommErrEmptyQueue,
                                                          beltatra.Common.Tools.Properties.Resource.beltatraCommErrFileDeleted,
                                                          beltatra.Common.Tools.Properties.Resource.beltatraCommErrDelegateNotSpecified
        };

        public int ErrorCode { get; protected set; }
        public string ErrorText { get; protected set; }


        protected AFileRegistrator()
        {
        }

        public abstract int Start(string dir);
    }
}
