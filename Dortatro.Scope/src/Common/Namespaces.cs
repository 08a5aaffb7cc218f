// Namespaces that files of this project import but that hold no types yet.
namespace Dortatro.Scope.Inspection { }
namespace Dortatro.Scope.Common.Core { }
namespace Dortatro.Scope.Settings.Interfaces { }
namespace Dortatro.Service.Interface { }
