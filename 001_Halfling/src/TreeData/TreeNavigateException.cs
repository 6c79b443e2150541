/*
 * Exception for failed tree navigation; internal constructors let only this assembly raise it,
 * though any caller can catch it.
 */
using System;

namespace Halfling.TreeData
{
    public class TreeNavigateException : ApplicationException
    {
        internal TreeNavigateException() { }
        internal TreeNavigateException(string message) : base(message) { }
        internal TreeNavigateException(string message, Exception innerException) : base(message, innerException) { }
    }
}
