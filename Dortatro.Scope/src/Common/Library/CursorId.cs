using System;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// This class ecapsulates a CursorId for cursor related efforts.
    /// </summary>
    [Serializable]
    public class CursorId : IComparable< CursorId >
    {
        /// PRIVATE
        private int cursorId;
    
        /// PUBLIC
        public CursorId() : this( 0 ) {}
        /// <summary>
        /// Copy constructor reads the other id's field directly, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        public CursorId( CursorId id ) : this( id.cursorId ) {}
        public CursorId( int id )
        {
            // Default
            cursorId = id;
        }

        /// Property Value
        /// Description: This property accesses the the private member CursorId
        /// value.
        [System.Xml.Serialization.XmlAttribute( "V" )]
        public int Value
        {
            get{ return cursorId; }
            set{ cursorId = value; }
        }

        /// <summary>
        /// This virtual method returns cursors id name as a string.
        /// </summary>
        /// <returns>Cursor name.</returns>
        public override string ToString()
        {
           return cursorId.ToString();
        }

        /// <summary>
        /// This virtual method returns true if given object is same as current object.
        /// </summary>
        /// <param name="obj"> object which need to be compared</param>
        /// <returns>true if two objects are same</returns>
        public override bool Equals(object obj)
        {       
            bool isEquals = false;

            // Only another CursorId can be equal; null or any other type gives false instead of
            // throwing.
            CursorId cursorIdObj = obj as CursorId;

            if(cursorIdObj != null)
            {           
                isEquals = cursorId.Equals(cursorIdObj.Value);
            }
            return isEquals;
        }
     
        /// <summary>
        /// This virtual method returns the hashcode of the current Object
        /// </summary>
        /// <returns>hashcode of the current object</returns>
        public override int GetHashCode()
        {
            // Hashes the same int that Equals compares, so equal ids always share a hash code.
            return cursorId.GetHashCode();
        }

        /// <summary>
        /// This virtual method compares the current object with the given object
        /// </summary>
        /// <param name="obj">object to be compared with</param>
        /// <returns>-1, 0, 1 indicates less than , equals, greater than respectively 
        /// </returns>
        public int CompareTo(CursorId obj)
        {
            // Orders by the integer value. A null argument throws here, while Equals returns false
            // for null.
            return cursorId.CompareTo(obj.cursorId);
        }

    }
}
