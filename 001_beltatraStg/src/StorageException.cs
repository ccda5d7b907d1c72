using System;

namespace beltatra.Stg
{
    /// <summary>
    /// A storage failure; the code is one of the TStorage error codes and gives the message text.
    /// </summary>
    public class StorageException : Exception
    {
        public enum ErrorCode
        {
            Unsupported = 1,
            NoRec = 4,
            SequenceError = 12
        }

        public int Code { get; }

        public StorageException(int code)
            : base(TStorage.getErrorText(code))
        {
            Code = code;
        }

        public StorageException(ErrorCode code)
            : this((int)code)
        {
        }
    }
}
