// Stand-in for the host's DortaTro.XtFramework interface assembly (not part of this project).
// Written from the plug-in's callers only: the service broker, service providers, modules, menus.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace DortaTro.XtFramework
{
    /// <summary>Hands out the service providers that serve a type.</summary>
    public interface IXtServiceBroker
    {
        ReadOnlyCollection<IXtServiceProvider> GetProvidersOf(Type serviceType);
    }

    /// <summary>A provider of host or module services.</summary>
    public interface IXtServiceProvider : IServiceProvider
    {
        string Name { get; }
        ReadOnlyCollection<Type> RequiredServices { get; }
        ReadOnlyCollection<Type> SupportedServices { get; }
        void Initialize(IXtServiceBroker broker);
    }

    /// <summary>A module shown by the host.</summary>
    public interface IXtModule
    {
        void Activate();
        void Deactivate();
        void InitializeModule();
        Control Control { get; }
    }

    /// <summary>A module that gives the host a menu strip.</summary>
    public interface IXtMenuProvider
    {
        MenuStrip MenuStrip { get; }
    }
}
