using System.Collections.Generic;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// List of RPM values.
    /// </summary>
    public class RpmValueList : List<RpmValue>
    {
    }
}
