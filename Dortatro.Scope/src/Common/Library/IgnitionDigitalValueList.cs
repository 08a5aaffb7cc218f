/*
 * Plain list of ignition readings with no added members.
 */
using System.Collections.Generic;

namespace Dortatro.Scope.Common.Library
{
    public class IgnitionDigitalValueList : List<IgnitionDigitalValue>
    {
    }
}
