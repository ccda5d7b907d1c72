using System;

namespace obveza.Tools
{
    /// <summary>
    /// Error of the workstation whose message is shown to the user as it is.
    /// </summary>
    public class ObvezaException : Exception
    {
        public ObvezaException(string message) : base(message)
        {
        }

        public ObvezaException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Application error that carries a user-facing message for the error box.
    /// </summary>
    public class ObvezaApplicationException : ApplicationException
    {
        public ObvezaApplicationException(string message) : base(message)
        {
        }

        public ObvezaApplicationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
