/*
 * Holds a scope's cursors, builds the default set for a scope type, and turns the gap between two
 * cursors into display strings for time and frequency. CursorCompare finds both cursors through
 * the CursorId indexer, then passes their position difference to FormatSeconds and
 * FormatSecondsAsFrequency, which each pick a unit and a number of decimals. The other members
 * apply one setting or action to every cursor in turn.
 */
using System;
using System.Collections.Generic;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// This Serializable generic list contains Cursor objects.
    /// </summary>
    [Serializable]
    public class CursorList : List<Cursor>
    {
        public CursorList(){}
        /// <summary>
        /// Lab scope, graphing meter and ignition scope get two cursors with ids 1 and 2, a digital
        /// meter gets an empty list, and any other scope type throws.
        /// </summary>
        public CursorList(ScopeType scopeType)
        {
            // Assume 2 cursors
            int count = 2;
            
            switch(scopeType)
            {
                case ScopeType.ScopeType_LabScope:
                case ScopeType.ScopeType_GraphingMeter:
                case ScopeType.ScopeType_IgnitionScope:
                    count = 2;
                    break;
                case ScopeType.ScopeType_DigitalMeter:
                    count = 0;
                    break;
                default:
                    throw new Exception( "Invalid scope type in TraceList construstor" );
            }
            
            // Create enough cursors for specified scope type
            for ( int i = 0; i < count; ++i )
            {
                // Create the cursor
                Cursor cursor = new Cursor();
                
                // Set the cursor id
                cursor.Id.Value = i+1;
                
                // Add the cursor to our list
                this.Add( cursor );
            }
        }

        /// <summary>
        /// Builds new Cursor objects from each cursor of the source, keeping the same order.
        /// </summary>
        public CursorList(CursorList cursors)
        {
            foreach(Cursor cursor in cursors)
            {
                this.Add(new Cursor(cursor));
            }
        }

        /// <summary>
        /// All four outputs start empty and stay empty when either id is null. Otherwise the delta
        /// is the first cursor's position minus the second's, so swapping the ids flips the sign of
        /// both time and frequency. An id that is not in the list throws.
        /// </summary>
        public void CursorCompare(CursorId id1, CursorId id2, out string frequency, out string frequencyUnitsString, out string deltaTime, out string deltaTimeUnitsString)
        {
            frequency = string.Empty;
            deltaTime = string.Empty;
            deltaTimeUnitsString = string.Empty;
            frequencyUnitsString = string.Empty;

            if (id1 != null && id2 != null)
            {
                double seconds = this[id1].Position.Value - this[id2].Position.Value;
                FormatSeconds(seconds, out deltaTime, out deltaTimeUnitsString);
                FormatSecondsAsFrequency(seconds, out frequency, out frequencyUnitsString);
            }
        }

        /// <summary>
        /// Picks the unit by magnitude, so a negative delta gets the same unit as a positive one.
        /// For example, 0.0025 becomes 2.5 "ms" shown as "2.50", and 0.0000025 becomes 2.5 "us"
        /// shown as "2.5", because microseconds use one decimal. Returns the scaled number.
        /// </summary>
        public double FormatSeconds(double seconds, out string deltaTimeValue, out string deltaTimeUnitsString)
        {
            double formattedNumber = seconds;


            int precisionLevel = 2;

            if (seconds >= 1.0 || seconds <= -1.0)
            {
                formattedNumber = seconds;
                deltaTimeUnitsString = "s";
            }
            else if (seconds >= 1e-3 || seconds <= -1e-3)
            {
                formattedNumber = seconds * 1e3;
                deltaTimeUnitsString = "ms";
            }
            else if (seconds >= 1e-6 || seconds <= -1e-6)
            {
                formattedNumber = seconds * 1e6;
                deltaTimeUnitsString = "us";
                precisionLevel = 1;
            }
            else
            {
                deltaTimeUnitsString = string.Empty;
            }

            deltaTimeValue = formattedNumber.ToString("f" + precisionLevel);

            return formattedNumber;
        }

        public double FormatSecondsAsFrequency(double seconds, out string frequencyString, out string frequencyUnitsString)
        {
            // A zero delta gives infinity rather than an exception, and infinity then takes the
            // kHz branch.
            double hertz = 1.0 / seconds;
            double formattedNumber = hertz;

            int precisionLevel = 2;

            // A delta of 0.0005 s gives 2000 Hz, shown as "2.00" "kHz". A delta of 0.0025 s gives
            // "400.00" "Hz".
            if (hertz >= 1e3 || hertz <= -1e3)
            {
                formattedNumber = hertz / 1e3;
                frequencyUnitsString = "kHz";
            }
            else
            {
                frequencyUnitsString = "Hz";
            }

            frequencyString = formattedNumber.ToString("f" + precisionLevel);

            return formattedNumber;
        }

        new public Cursor this[int index]
        {
            get{ return (Cursor)base[index]; }
            set{ base[index]=value; }
        }

        /// <summary>
        /// Searches linearly and returns the first cursor whose id value matches, or throws if none
        /// does.
        /// </summary>
        public Cursor this[CursorId id]
        {
            get
            {
                foreach( Cursor cursor in this )
                {
                    if ( cursor.Id.Value == id.Value )
                    {
                        return cursor;
                    }
                }
                
                throw new Exception( "CursorId " + id.ToString() + " not in Cursor list" );
            }
        }

        public CursorEnabled AllEnabled
        {
            // Reports only the first cursor's state and throws on an empty list, such as a digital
            // meter's. The setter copies the value into each cursor's own Enabled object.
            get{ return ( (Cursor)this[0] ).Enabled; }
            set
            {
                foreach( Cursor cursor in this )
                {
                    cursor.Enabled.Value = value.Value;
                }
            }
        }

        public void Switch()
        {
            foreach ( Cursor cursor in this )
            {
                cursor.Enabled.Switch();
            }
        }

        public void SetAttibuteVisibility( bool inPlaybackMode )
        {
            foreach( Cursor cursor in this )
            {
                cursor.SetAttibuteVisibility( inPlaybackMode );
            }
        }
    }
}
