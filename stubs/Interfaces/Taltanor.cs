// Stand-in for the host's TALTANOR.*.Interface assemblies (not part of this project):
// the file viewer, print service and data-manager interfaces. Written from the callers only.
using System.Collections.ObjectModel;
using System.Drawing;

namespace TALTANOR.Viewer.Interface
{
    /// <summary>Shows saved data files of the extensions it supports.</summary>
    public interface IFileViewerService
    {
        ReadOnlyCollection<string> SupportedFileExtensions { get; }
        void ShowFile(string filePath);
    }
}

namespace TALTANOR.PrintService.Interface
{
    public interface IPrintService
    {
        void PrintBmp(Bitmap bitmap);
    }
}

namespace TALTANOR.DataManagement.Interface
{
    /// <summary>The data-manager module as the host sees it.</summary>
    public interface IDataManagerModule
    {
        string Title { get; }
    }
}
