// Stand-in for the host's DortaTro.Interfaces.Host interface assembly (not part of this project).
// Written from the plug-in's callers only: module host, commands, breadcrumbs, power manager.
using System;
using System.Windows.Forms;

namespace DortaTro.Interfaces.Host
{
    /// <summary>A module of the host's shell.</summary>
    public interface IAtlasModule
    {
        Control Control { get; }
        int ContextKey { get; }
        string ModuleName { get; }
        void InitializeModule(int contextKey);
    }

    /// <summary>The host's module shell.</summary>
    public interface IModuleHost4
    {
        event EventHandler<ModuleChangingEventArgs> ActiveModuleChanged;
        event EventHandler Close;
        void SetActiveModule(IAtlasModule module);
        void NavigateToHome();
    }

    /// <summary>Raised when the host switches from one module to another.</summary>
    public class ModuleChangingEventArgs : EventArgs
    {
        public ModuleChangingEventArgs(IAtlasModule changingFrom, IAtlasModule changingTo)
        {
            ChangingFrom = changingFrom;
            ChangingTo = changingTo;
        }

        public IAtlasModule ChangingFrom { get; private set; }
        public IAtlasModule ChangingTo { get; private set; }
    }

    /// <summary>The host's command bar and menu.</summary>
    public interface ICommandManager2
    {
        ICommand2 AddCommand(int contextKey, string text, string imageKey, CommandType type, CommandPriority priority, bool flag, string commandId);
        void RemoveCommand(int contextKey, ICommand2 command);
        void ClearCommands(int contextKey);
        void CommitChange(int contextKey);
    }

    /// <summary>A command shown by the host.</summary>
    public interface ICommand2
    {
        bool Enabled { get; set; }
        event EventHandler Executed;
    }

    public enum CommandType { MainMenu, Action, CommandType_PushButton, CommandType_Menu }

    public enum CommandPriority { Normal, CommandPriority_Standard }

    /// <summary>The host's breadcrumb trail.</summary>
    public interface IBreadcrumbManager3
    {
        void StartBreadCrumbTrail(int contextKey, string text, string imageKey);
        void StepBack(int contextKey);
        void StepForward(int contextKey, string text);
    }

    /// <summary>The host's power manager.</summary>
    public interface IPowerManager
    {
        event EventHandler SuspendInitiated;
        event EventHandler ResumeInitiated;
        bool DisableSleepTimer();
        void EnableSleepTimer();
    }
}
