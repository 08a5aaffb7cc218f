namespace Dortatro.Scope.Presentation.Interfaces
{
    /// <summary>
    /// Raised by the controller when the host activates or deactivates the module.
    /// </summary>
    public delegate void ModuleActivationStatusChange(bool isActivated);
}
