using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Hardware.Interface
{
    public delegate void HardwareLayerChanged(object scopeHardwareSwitcher, HardwareLayerChangedEventArgs eventArgs);

    /// <summary>
    /// Replaces the hardware layer behind the hardware facade.
    /// </summary>
    public interface IScopeHardwareSwitcher
    {
        /// <summary>
        /// Creates the layer for the hardware type and raises OnHardwareLayerChanged.
        /// </summary>
        void SwitchHardwareLayer(ScopeHardwareType newScopeHardwareType, string newScopeDeviceName);
        event HardwareLayerChanged OnHardwareLayerChanged;
    }
}
