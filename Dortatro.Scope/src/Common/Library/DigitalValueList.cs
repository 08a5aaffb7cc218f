/*
 * List of digital values that can also be looked up by trace id.
 */
using System;
using System.Collections.Generic;

namespace Dortatro.Scope.Common.Library
{
    public class DigitalValueList : List<DigitalValue>
    {
        /// <summary>
        /// Scans linearly and returns the first entry whose trace id value matches, or throws if
        /// none does.
        /// </summary>
        public DigitalValue this[TraceId id]
        {
            get
            {
                for (int index = 0; index < this.Count; index++)
                {
                    if (this[index].TraceId.Value == id.Value)
                    {
                        return this[index];
                    }
                }

                throw new Exception("TraceId " + id.ToString() + " not in DigitalValue list");
            }
        }
    }
}
