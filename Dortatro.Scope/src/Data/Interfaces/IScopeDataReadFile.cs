using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Data.Interfaces
{
    /// <summary>
    /// Loads a file by its extension. A null result means the file could not be used.
    /// </summary>
    public interface IScopeDataReadFile
    {
        ScopeSettings ReadConfigurationData(string filename);
        ScopeSettings ReadSingleFrameData(string filename);
        ScopeSettings ReadAllFramesData(string filename);
        string ReadHeader(string filename);
        void GetVehicleInfo(out string year, out string make, out string model);
    }
}
