/*
 * Defines an internal exception type whose two constructors pass a message, and optionally the
 * exception that caused it, to Exception.
 */
using System;

namespace YAWD.Exceptions
{
    class NoPictureFolderException: Exception
    {
        public NoPictureFolderException(string message)
            : base(message)
        {
        }

        public NoPictureFolderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
