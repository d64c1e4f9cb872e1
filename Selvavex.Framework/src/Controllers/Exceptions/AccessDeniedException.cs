using System;
namespace Selvavex.Framework.Controllers.Exceptions
{
    /// <summary>
    /// AccessDeniedException
    /// </summary>
    public class AccessDeniedException : Exception
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessDeniedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public AccessDeniedException(string message)
            : base(message)
        { }
    }
}
