/*
 * Exception for an invalid sweep setting, carrying only a message.
 */
using System;

namespace Dortatro.Scope.Common.Library.Exceptions
{
    [Serializable]
    public class SweepInvalidException : Exception
    {
        public SweepInvalidException(string text) : base(text)
        {
            
        }
    }
}
