/*
 * Exception type whose fixed message says writing to the temporary folder is not allowed, and
 * which carries the folder path; the second constructor also keeps the underlying exception as its
 * inner cause.
 */
using System;
using SellaNex.Exceptions;

namespace SellaNex.IO
{
    public class TemporaryDirectoryException : IFWUserException
    {
        private const string ExceptionMessage = "You are not allowed to write in the temporary folder. ";

        /// <summary>
        /// Stored exactly as passed, with no null check; the protected setter lets subclasses
        /// replace it after construction.
        /// </summary>
        public string TemporaryDirectory { get; protected set; }

        public TemporaryDirectoryException(string strTemporaryDirectory)
            : base(ExceptionMessage)
        {
            TemporaryDirectory = strTemporaryDirectory;
        }

        public TemporaryDirectoryException(System.Exception ex, string strTemporaryDirectory)
            : base(ExceptionMessage, ex)
        {
            TemporaryDirectory = strTemporaryDirectory;
        }
    }
}
