/*
 * Declares what a scope page exposes: view flags with getters and setters, and a layout read
 * through AllInOne, Rows and Columns. It also has methods that open the setup forms, and calls for
 * zoom, cursors, printing and saving. The Show...Form methods return bool, and the implementation
 * decides what that result means.
 */
using System.Windows.Forms;
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Presentation.Interfaces
{
    /// <summary>
    /// What the scope page offers its child controls, tool strips and the preset page: its dialogs,
    /// view options and line dragging.
    /// </summary>
    public interface IScopePresentationCommands
    {
        bool IsScopeClosing { get; set; }
        bool DetailVisible { get; set; }
        bool Grid { get; set; }
        bool RpmVisible { get; set; }
        bool DigitalISVisible { get; set; }
        bool InvertColors { get; set; }
        /// <summary>
        /// These three are read-only here, and SetRowsColumns below is the only member of this
        /// interface that takes them as input.
        /// </summary>
        bool AllInOne { get; }
        int Rows { get; }
        int Columns { get; }
        ShowUnits ShowTraceScaleSetupAs { get; set; }
        ShowUnits ShowTraceScaleDisplayAs { get; set; }

        void SetRowsColumns(bool allInOne, int rows, int columns);
        void ClearScopeCommandbarButton();
        void RemoveModelessZoomForm();
        void ShowModelessZoomForm(Control parent);
        void ShowPreferenceForm();
        bool ShowTracesForm(int traceTabId, bool showExit);
        bool ShowTraceProbeForm(TraceId id, bool showExit);
        bool ShowTraceScaleForm(TraceId id, bool showExit);
        bool ShowTraceManualThresholdForm(TraceId id, bool showExit);
        bool ShowSweepForm(bool showExit);
        bool ShowTriggerForm(bool showExit);
        bool ShowViewForm(int viewTabId);
        bool ShowSetupForm(int setupTabId);
        bool ShowIgnitionCylinderForm(bool showExit);
        bool ShowTriggerCylinderForm(bool showExit);
        bool ShowFiringOrderForm(bool showExit);
        void DisplayManualThresholdData(ManualThresholdEventArgs eventArgs);
        /// <summary>
        /// Each call carries the drag flag together with the position, so one method covers both
        /// dragging and non-dragging updates.
        /// </summary>
        void ZoomLinePosition(bool drag, int position);
        void CursorLinePosition(bool drag, CursorId id, int position);
        void UpdateTouchButtonImage();
        void Print();
        void SaveFile();
        void SaveNotAvailable();
    }
}
