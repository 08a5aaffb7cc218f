/*
 * Wraps a cursor's double position, defaulting to zero, with storage and copying left to
 * GenericPosition.
 */
using System;

namespace Dortatro.Scope.Common.Library
{
    [Serializable]
    public class CursorPosition : GenericPosition<double>
    {
        public CursorPosition() : base(0){}
        public CursorPosition( double position ) : base( position ){}
        public CursorPosition(CursorPosition position) : base(position) { }
    }
}
