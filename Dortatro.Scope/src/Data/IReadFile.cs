namespace Dortatro.Scope.Data
{
    /// <summary>
    /// A scope file reader. The Read methods fill the reader's Header and ConfigurationSettings.
    /// </summary>
    public interface IReadFile
    {
        void ReadConfigurationData(string filename);
        void ReadSingleFrameData(string filename);
        void ReadAllFramesData(string filename);
        string ReadHeader(string filename);
    }
}
