/*
 * Collects the problems an operation meets: each CitrixError pairs a kind with a message, and
 * CitrixErrors is a list of them whose Add overload builds the entry from those two values.
 */
using System.Collections.Generic;

namespace PRIVIVAN.Automotive.Citrix.Common
{
    public enum CitrixErrorKind
    {
        Error,
        Warning,
        AttentionError
    }

    public class CitrixError
    {
        public CitrixError(CitrixErrorKind kind, string message)
        {
            Kind = kind;
            Message = message;
        }

        public CitrixErrorKind Kind { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// The errors an operation reports, in the order they were met.
    /// </summary>
    public class CitrixErrors : List<CitrixError>
    {
        public void Add(CitrixErrorKind kind, string message)
        {
            Add(new CitrixError(kind, message));
        }
    }
}
