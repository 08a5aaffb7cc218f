namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// Units of the temperature probe. The last two members are legacy names found in older
    /// files; they are mapped onto degF and degC after such a file is read.
    /// </summary>
    public enum TemperatureUnits
    {
        degF,
        degC,
        x047fe104cf2ca58c,
        xe34979bce7c9f2f5
    }
}
