/*
 * Declares the delegates for business data update events and the about-box completion callback. It
 * also declares IMessageBoxProvider, so message boxes can be shown through an interface rather
 * than a direct call.
 */
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;


namespace Dortatro.Scope.Business.Interfaces
{
    public delegate void BusinessDataUpdate(object scopeBusiness, WaveformUpdateEventArgs eventArgs);
    public delegate void BusinessDigitalDataUpdate(object scopeBusiness, DigitalUpdateEventArgs eventArgs);
    public delegate void BusinessIgnitionDigitalDataUpdate(object scopeBusiness, IgnitionDigitalUpdateEventArgs eventArgs);
    public delegate void BusinessRpmDataUpdate(object scopeBusiness, RpmUpdateEventArgs eventArgs);
    /// <summary>
    /// Unlike the other delegates here, this one has no sender parameter, only the event arguments.
    /// </summary>
    public delegate void AboutBoxDataComplete(AboutBoxEventArgs eventArgs);

    /// <summary>
    /// The three overloads match MessageBox.Show parameter sets, with or without an owner window
    /// and caption, and return the DialogResult the user picked.
    /// </summary>
    public interface IMessageBoxProvider
    {
        DialogResult ShowMessageBox(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        DialogResult ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon);
    }
}
