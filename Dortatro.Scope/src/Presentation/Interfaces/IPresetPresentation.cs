using System.Windows.Forms;
using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Presentation.Interfaces
{
    /// <summary>
    /// The preset page: picks a preset or file and raises OnChangeToScopeEvent to go to the scope page.
    /// </summary>
    public interface IPresetPresentation
    {
        Control Control { get; }
        IScopeBusinessViewer ScopeBusinessViewer { set; }
        IScopeBusinessFileCommands ScopeBusinessFileCommands { set; }
        IScopePresentationCommands ScopePresentationCommands { set; }
        int CommandBarContextKey { set; }
        BreadcrumbTrailManager BreadcrumbTrailManager { get; }
        ScopeHardwareType ScopeHardwareType { set; }
        void ScopeHardwareSwitcher_OnHardwareLayerChanged(object sender, HardwareLayerChangedEventArgs eventArgs);
        event ChangeToScopeEvent OnChangeToScopeEvent;
    }
}
