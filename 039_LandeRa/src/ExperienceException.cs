/*
 * Exception for errors reported by the server. Next to the usual message it carries a code, title,
 * message text and any data object. The constructors only forward to Exception, so callers must
 * set those properties.
 */
using System;

namespace LandeRa
{
    /// <summary>
    /// Вид исключений, которые приходят от сервера
    /// </summary>
    [Serializable]
    public class ExperienceException : Exception
    {
        public ExperienceException() 
            : base()
        { }

        public ExperienceException(string message)
            : base(message)
        { }

        public ExperienceException(string message, Exception inner)
            : base(message, inner)
        { }

        public string ErrorCode { get; set; }
        public string ErrorTitle { get; set; }
        public string ErrorMessage { get; set; }
        public object ErrorData { get; set; }
    }
}
