using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Win32;

using DortaTro.Interfaces.SystemSettings;
using DortaTro.Interfaces.VehicleIdentification;
using DortaTro.Interfaces.PeripheralManager;


using Dortatro.Scope.Business.Interfaces;
using Dortatro.Scope.Business.Properties;
using Dortatro.Scope.Common.Library;
using Dortatro.Scope.Common.Library.Exceptions;
using Dortatro.Scope.Common.Library.Interfaces;
using Dortatro.Scope.Data.Interfaces;
using Dortatro.Scope.Hardware.Interface;

using Trace = Dortatro.Scope.Common.Library.Trace;
using TraceFilter = Dortatro.Scope.Common.Library.TraceFilter;

namespace Dortatro.Scope.Business
{	
	/// <summary>
	/// Implements all six business interfaces on one object, so the settings, playback,
	/// data-update, viewer and file commands share the same openStatus, playbackState and
	/// ScopeSettings fields. Callers must set ScopeHardware and/or ScopeData and ScopeInstanceType,
	/// then call Initialize before commands that touch the menus.
	/// </summary>
	public class ScopeBusiness :
		IScopeBusiness,
		IScopeBusinessSettingsCommands,
		IScopeBusinessPlaybackCommands,
		IScopeBusinessDataUpdate,
		IScopeBusinessViewer,
		IScopeBusinessFileCommands
	{
		/// <summary>
		/// Capacity of rpmHistoryQueue. Each RPM update enqueues its value twice (once for the
		/// minimum pass, once for the maximum pass), so 10 entries cover the last five readings.
		/// </summary>
		private const int QueueSize = 10;
		/// <summary>
		/// Static, so the last communication state reported by any instance is shared by every
		/// ScopeBusiness instance and is what SendPlaybackStatus reports.
		/// </summary>
		private static PeripheralCommunicationState peripheralCommState = PeripheralCommunicationState.READY;
		/// <summary>
		/// Restore service looked up in the constructor; may be null, in which case
		/// ScopeSettingsRestoreComplete is never hooked up.
		/// </summary>
		private IBackupRestore backupRestore;
		/// <summary>
		/// Set by ScopeSettingsRestoreComplete and never cleared in this class; once true, Stop no
		/// longer writes the menu preset file, so a restored configuration is not overwritten.
		/// </summary>
		private bool scopeSettingsRestoreComplete;
		#region Protected Enums

		/// <summary>
		/// Playback state machine: StartRecording and StartPlaying only leave Stopped, and
		/// StopRecording and StopPlaying only act from their own state, so no direct Recording to
		/// Playing transition exists.
		/// </summary>
		protected enum PlaybackState
		{
			Stopped,
			Recording,
			Playing,
		};
		#endregion

		#region Private Data m_

		private IScopeHardware scopeHardware;
		/// <summary>
		/// Starts as NoHardware; it becomes Open only when this instance opened the hardware, InUse
		/// when hardware exists but is held elsewhere or not yet opened, and OpenNoComm when
		/// communication drops while Open.
		/// </summary>
		private OpenStatus openStatus = OpenStatus.NoHardware;
		private IScopeData scopeData;
		private ScopeSettings scopeSettings;
		
		/// <summary>
		/// Current playback state; RequestWaveform, PerformAutoScale, EndChange and the
		/// Request*Update methods all branch on it.
		/// </summary>
		private ScopeBusiness.PlaybackState playbackState;
		/// <summary>
		/// True only after a recording stopped with a non-empty hardware buffer; RequestWaveform
		/// refuses to read hardware frames while it is false, and every open, close or start resets
		/// it.
		/// </summary>
		private bool hardwareHasData;
		
		/// <summary>
		/// Waveform, digital, RPM and buffer threads run only while recording; they get the
		/// hardware through the ScopeHardware setter and are paced by the Request*Update calls.
		/// </summary>
		private WaveformUpdateThread waveformUpdateThread;
		private DigitalUpdateThread digitalUpdateThread;
		private RpmUpdateThread rpmUpdateThread;
		private BufferUpdateThread bufferUpdateThread;
		/// <summary>
		/// Playback thread used by StartPlaying for both hardware and file data; it gets this
		/// object as its playback command target in the constructor instead of a hardware
		/// reference.
		/// </summary>
		private PlayUpdateThread playUpdateThread;

		/// <summary>
		/// Sliding window of recent RPM values used by GetRpmMinMax; cleared at the start of every
		/// recording and every playback.
		/// </summary>
		private Queue<int> rpmHistoryQueue = new Queue<int>(QueueSize);

		/// <summary>
		/// One Change* object per editable setting; each applies its value to the copied settings
		/// inside eventArgs and, through the events wired in the constructor, lets dependent
		/// settings adjust in the same change.
		/// </summary>
		private ChangeTraceEnabled changeTraceEnabled;
		private ChangeTraceInverted changeTraceInverted;
		private ChangeTraceCoupling changeTraceCoupling;
		private ChangeTraceFilter changeTraceFilter;
		private ChangeTracePeakDetect changeTracePeakDetect;
		private ChangeTraceProbe changeTraceProbe;
		private ChangeTraceScale changeTraceScale;
		private ChangeTracePosition changeTracePosition;
		private ChangeTraceRasterSpacing changeTraceRasterSpacing;
		private ChangeTraceThreshold changeTraceThreshold;
        
		private ChangeSweep changeSweep;

		private ChangeTriggerSource changeTriggerSource;
		private ChangeTriggerMode changeTriggerMode;
		private ChangeTriggerLevel changeTriggerLevel;
		private ChangeTriggerDelay changeTriggerDelay;
		private ChangeTriggerSlope changeTriggerSlope;
		private ChangeTriggerCylinderNumber changeTriggerCylinderNumber;

		private ChangeCursorEnabled changeCursorEnabled;
		private ChangeCursorPosition changeCursorPosition;

		private ChangeIgnitionType changeIgnitionType;
		private ChangeIgnitionNumberOfCylinders changeIgnitionNumberOfCylinders;
		private ChangeIgnitionFiringOrder changeIgnitionFiringOrder;
		private ChangeIgnitionPolarity changeIgnitionPolarity;
		private ChangeIgnitionNumberOneTrigger changeIgnitionNumberOneTrigger;
		private ChangeIgnitionRPMFactor changeIgnitionRPMFactor;
		private ChangeIgnitionEngineStroke changeIgnitionEngineStroke;

		private ChangePressureUnits changePressureUnits;
		private ChangeVacuumUnits changeVacuumUnits;
		private ChangeTemperatureUnits changeTemperatureUnits;

		/// <summary>
		/// Position of the trigger within a manual snapshot; defaults to Percent_50 in the
		/// constructor and is replaced by the saved setting in Initialize.
		/// </summary>
		private SnapshotPercentAfter snapshotPercentAfter;
		/// <summary>
		/// Holds the snapshot dialog only while StartManualSnapshot is running, so
		/// ScopeHardware_OnEndManualSnapshot can tell a visible dialog that data collection
		/// finished; reset to null afterwards.
		/// </summary>
		private SnapshotMessageBox snapshotMsgBox;

		/// <summary>
		/// Probe name last reported by the UI through CurrentSelectedProbe; Stop compares it with
		/// "Ohms" to decide which channel names the preset file.
		/// </summary>
		private string currentSelectedProbe = string.Empty;
	
		/// <summary>
		/// Selects the per-instance behaviour: SendPlaybackStatus, GetVehicleInfo, Start and Stop
		/// branch on it, and hardware open and close events are matched against it to tell this
		/// instance from another one.
		/// </summary>
		private ScopeInstanceType instanceType;
		/// <summary>
		/// Menu controls built by CreateMenus; they are null until Initialize runs, and several
		/// methods (LoadSettings, DestroyMenus) use them without a null check.
		/// </summary>
		private MenuStrip scopeMenuStrip;
		private ToolStripMenuItem fileMenuItem;
		private ToolStripMenuItem saveMultimeterMenuItem;
		private ToolStripMenuItem saveConfigMenuItem;
		private ToolStripMenuItem saveSingleFrameMenuItem;
		private ToolStripMenuItem saveAllFramesMenuItem;
		private ToolStripMenuItem printMenuItem;
		private ToolStripMenuItem setupMenuItem;
		private ToolStripMenuItem unitSetupMenuItem;
		private ToolStripMenuItem snapShotMenuItem;
		private ToolStripMenuItem ignitionSystemMenuItem;
		private ToolStripMenuItem helpMenuItem;
		private ToolStripMenuItem scopeAboutMenuItem;
		#endregion

		#region Constructors

		/// <summary>
		/// Builds every Change* object and thread, then links the Change* objects into a chain so
		/// that executing one change notifies the ones that depend on it. The links must be in
		/// place before any Set* method runs, because the dependent adjustments happen only through
		/// these events.
		/// </summary>
		public ScopeBusiness()
		{
			changeTraceEnabled = new ChangeTraceEnabled();
			changeTraceInverted = new ChangeTraceInverted();
			changeTraceCoupling = new ChangeTraceCoupling();
			changeTraceFilter = new ChangeTraceFilter();
			changeTracePeakDetect = new ChangeTracePeakDetect();
			changeTraceProbe = new ChangeTraceProbe();
			changeTraceScale = new ChangeTraceScale();
			changeTracePosition = new ChangeTracePosition();
			changeTraceRasterSpacing = new ChangeTraceRasterSpacing();
			changeTraceThreshold = new ChangeTraceThreshold();

			changeSweep = new ChangeSweep();

			changeTriggerSource = new ChangeTriggerSource();
			changeTriggerMode = new ChangeTriggerMode();
			changeTriggerLevel = new ChangeTriggerLevel();
			changeTriggerDelay = new ChangeTriggerDelay();
			changeTriggerSlope = new ChangeTriggerSlope();
			changeTriggerCylinderNumber = new ChangeTriggerCylinderNumber();

			changeCursorEnabled = new ChangeCursorEnabled();
			changeCursorPosition = new ChangeCursorPosition();

			changeIgnitionType = new ChangeIgnitionType();
			changeIgnitionNumberOfCylinders = new ChangeIgnitionNumberOfCylinders();
			changeIgnitionFiringOrder = new ChangeIgnitionFiringOrder();
			changeIgnitionPolarity = new ChangeIgnitionPolarity();
			changeIgnitionNumberOneTrigger = new ChangeIgnitionNumberOneTrigger();
			changeIgnitionRPMFactor = new ChangeIgnitionRPMFactor();
			changeIgnitionEngineStroke = new ChangeIgnitionEngineStroke();

			changePressureUnits = new ChangePressureUnits();
			changeVacuumUnits = new ChangeVacuumUnits();
			changeTemperatureUnits = new ChangeTemperatureUnits();

			waveformUpdateThread = new WaveformUpdateThread();
			digitalUpdateThread = new DigitalUpdateThread();
			rpmUpdateThread = new RpmUpdateThread();
			bufferUpdateThread = new BufferUpdateThread();
			playUpdateThread = new PlayUpdateThread();
			// The play thread calls back into this object, so it is the only thread that needs a
			// reference to the business layer rather than to the hardware.
			playUpdateThread.PlaybackCommands= this;

			snapshotPercentAfter = SnapshotPercentAfter.Percent_50;

			// Define a chain of responsibility
			// The following changes don't have chain of responsibility:
			// TraceId, TraceName, CursorId, CursorName
			// Changes that impact by other changes
			changeTraceEnabled.OnTraceEnabledChangeEvent += changeTriggerSource.TraceEnabledChangeEvent;
			changeTraceInverted.OnTraceInvertChangeEvent += changeTriggerLevel.TraceInvertChangeEvent;
			// Peak detect and filter are linked in both directions, so changing either one
			// notifies the other.
			changeTracePeakDetect.OnTracePeakDetectChangeEvent += changeTraceFilter.TracePeakDetectChangeEvent;
			changeTraceFilter.OnTraceFilterChangeEvent += changeTracePeakDetect.TraceFilterChangeEvent;
			// A probe change fans out to scale, inverted, peak detect, threshold, coupling and
			// enabled, since each of those depends on what the probe supports; the scale change it
			// causes in turn reaches position and raster spacing through the next two links.
			changeTraceProbe.OnTraceProbeChangeEvent += changeTraceScale.TraceProbeChangeEvent;
			changeTraceProbe.OnTraceProbeChangeEvent += changeTraceInverted.TraceProbeChangeEvent;
			changeTraceProbe.OnTraceProbeChangeEvent += changeTracePeakDetect.TraceProbeChangeEvent;
			changeTraceProbe.OnTraceProbeChangeEvent += changeTraceThreshold.TraceProbeChangeEvent;
			changeTraceProbe.OnTraceProbeChangeEvent += changeTraceCoupling.TraceProbeChangeEvent;
			changeTraceProbe.OnTraceProbeChangeEvent += changeTraceEnabled.TraceProbeChangeEvent;
			// Scale changes propagate one level further, so a probe change can reach position and
			// raster spacing through scale in a single Execute call.
			changeTraceScale.OnTraceScaleChangeEvent += changeTracePosition.TraceScaleChangeEvent;
			changeTraceScale.OnTraceScaleChangeEvent += changeTraceRasterSpacing.TraceScaleChangeEvent;
			
			// A sweep change reaches most trace, trigger and cursor settings, so switching between
			// time-based and ignition sweeps is handled inside one change.
			changeSweep.OnSweepChangeEvent += changeTraceProbe.SweepChangeEvent;
			changeSweep.OnSweepChangeEvent += changeTraceScale.SweepChangeEvent;
			changeSweep.OnSweepChangeEvent += changeTraceEnabled.SweepChangeEvent;
			changeSweep.OnSweepChangeEvent += changeTraceInverted.SweepChangeEvent;
			changeSweep.OnSweepChangeEvent += changeTraceFilter.SweepChangeEvent;
			changeSweep.OnSweepChangeEvent += changeTracePeakDetect.SweepChangeEvent;
			changeSweep.OnSweepChangeEvent += changeTriggerSource.SweepChangeEvent;
			changeSweep.OnSweepChangeEvent += changeTriggerDelay.SweepChangeEvent;
			changeSweep.OnSweepChangeEvent += changeCursorPosition.SweepChangeEvent;

			// Ignition type drives cylinder count and number-one trigger, and also trace enabled,
			// inverted and position, because waste spark uses a second trace.
			changeIgnitionType.OnIgnitionTypeChangeEvent += changeIgnitionNumberOfCylinders.IgnitionTypeChangeEvent;
			changeIgnitionType.OnIgnitionTypeChangeEvent += changeIgnitionNumberOneTrigger.IgnitionTypeChangeEvent;
			// Newly added for waste spark to link trace
			changeIgnitionType.OnIgnitionTypeChangeEvent += changeTraceEnabled.IgnitionTypeChangeEvent;
			changeIgnitionType.OnIgnitionTypeChangeEvent += changeTraceInverted.IgnitionTypeChangeEvent;
			changeIgnitionType.OnIgnitionTypeChangeEvent += changeTracePosition.IgnitionTypeChangeEvent;
			
			// Cylinder count feeds firing order, polarity, trigger cylinder, sweep and cursor
			// position, so all of them stay consistent with the new count.
			changeIgnitionNumberOfCylinders.OnIgnitionNumberOfCylindersChangeEvent += changeIgnitionFiringOrder.IgnitionNumberOfCylindersChangeEvent;
			changeIgnitionNumberOfCylinders.OnIgnitionNumberOfCylindersChangeEvent += changeIgnitionPolarity.IgnitionNumberOfCylindersChangeEvent;
			changeIgnitionNumberOfCylinders.OnIgnitionNumberOfCylindersChangeEvent += changeTriggerCylinderNumber.IgnitionNumberOfCylindersChangeEvent;
			changeIgnitionNumberOfCylinders.OnIgnitionNumberOfCylindersChangeEvent += changeSweep.IgnitionNumberOfCylindersChangeEvent;
			changeIgnitionNumberOfCylinders.OnIgnitionNumberOfCylindersChangeEvent += changeCursorPosition.IgnitionNumberOfCylindersChangeEvent;

			// Unit changes go to the probe object so pressure, vacuum and temperature probes can
			// switch their unit-dependent data.
			changePressureUnits.OnPressureUnitsChangeEvent += changeTraceProbe.PressureUnitsChangeEvent;
			changeVacuumUnits.OnVacuumUnitsChangeEvent += changeTraceProbe.VacuumUnitsChangeEvent;
			changeTemperatureUnits.OnTemperatureUnitsChangeEvent += changeTraceProbe.TemperatureUnitsChangeEvent;

			// Optional service; when present, its RestoreComplete event marks that a settings
			// restore happened so Stop skips writing the preset.
			backupRestore = (IBackupRestore) ServiceBroker.GetService(typeof(IBackupRestore));

			if(backupRestore != null)
			{
				backupRestore.RestoreComplete += new EventHandler(ScopeSettingsRestoreComplete);
			}                        
		}
		#endregion

		#region Public Events

		public event ScopeSettingsChangeEvent OnScopeSettingsChangeEvent;
		public event LoadSettingsEvent OnLoadSettingsEvent;

		public event SaveConfiguration OnSaveConfiguration;
		public event SaveSingleFrame OnSaveSingleFrame;
		public event SaveAllFrames OnSaveAllFrames;
		public event SaveSnapshot OnSaveSnapshot;

		public event Print OnPrint;

		public event ShowSetupUnits OnShowSetupUnits;
		public event ShowSetupSnapshot OnShowSetupSnapshot;
		public event ShowSetupIgnition OnShowSetupIgnition;

		public event ShowAbout OnShowAbout;

		public event CleanupWaveForm OnCleanupWaveForm;
		public event ManualThresholdData OnManualThresholdData;

		public event PlaybackStatusUpdate OnPlaybackStatusUpdate;

		public event AboutBoxDataComplete OnAboutBoxDataComplete;

		public event BusinessDataUpdate OnBusinessWaveformDataUpdate;
		public event BusinessDigitalDataUpdate OnBusinessDigitalDataUpdate;
		public event BusinessRpmDataUpdate OnBusinessRpmDataUpdate;
		public event BusinessIgnitionDigitalDataUpdate OnBusinessIgnitionDigitalDataUpdate;
		public event Dortatro.Scope.Data.Interfaces.UpdateBufferValues OnUpdateBufferValues;

		public event OpenConfigurationComplete OnOpenConfigurationComplete;
		public event SaveConfigurationComplete OnSaveConfigurationComplete;
		public event SaveSingleFrameComplete OnSaveSingleFrameComplete;
		public event SaveAllFramesComplete OnSaveAllFramesComplete;
		public event SaveSnapshotComplete OnSaveSnapshotComplete;

		#endregion

		#region Public Properties IScopeBusiness

		/// <summary>
		/// Write-only; must be set before hardware events arrive, since
		/// ScopeHardware_OnOpenHardware and ScopeHardware_OnCloseHardware compare the event's
		/// instance type with it.
		/// </summary>
		public ScopeInstanceType ScopeInstanceType
		{
			set { instanceType = value; }
		}

		/// <summary>
		/// Plain field access with no change event; Set* methods and UpdateSettings raise
		/// OnScopeSettingsChangeEvent themselves before assigning through this property.
		/// </summary>
		public ScopeSettings ScopeSettings
		{
			get { return scopeSettings; }
			set { scopeSettings = value; }
		}

		/// <summary>
		/// Null until Initialize has called CreateMenus.
		/// </summary>
		public MenuStrip Menu
		{
			get { return scopeMenuStrip; }
		}
		#endregion
		
		/// <summary>
		/// Reacts to the hardware layer being swapped. No hardware or unknown hardware sets
		/// NoHardware; any real hardware sets InUse, because it is not opened by this instance
		/// until StartRecording. Either way the UI gets a fresh playback status.
		/// </summary>
		public void ScopeHardwareSwitcher_OnHardwareLayerChanged(object scopeController, HardwareLayerChangedEventArgs eventArgs)
		{
			// Need to update scope state
			if (eventArgs != null)
			{
				if((eventArgs.HardwareType == ScopeHardwareType.ScopeHardwareType_NoHardware) ||
					(eventArgs.HardwareType == ScopeHardwareType.ScopeHardwareType_Unknown))
				{
					openStatus = OpenStatus.NoHardware;
					SendPlaybackStatus();
				}
				else
				{
					openStatus = OpenStatus.InUse;
					
					// Settings built for a different hardware type are rebuilt for the same scope
					// type from the new hardware; this dereferences scopeHardware, so the new
					// hardware must already be assigned when the event arrives.
					if ((ScopeSettings != null) &&
						(ScopeSettings.ScopeHardwareType != scopeHardware.ScopeHardwareType))
					{
						ScopeSettings = CreateScopeSettings(ScopeSettings.ScopeType);
					}
					SendPlaybackStatus();
				}
			}
		}

		/// <summary>
		/// On system suspend, stops any recording or playback this instance owns; StopRecording and
		/// StopPlaying each return at once when not in their state, so calling both is harmless.
		/// </summary>
		public void HandlePowerMode(PowerModes mode)
		{
			if(mode == PowerModes.Suspend)
			{
				if (openStatus == OpenStatus.Open)
				{
					if(scopeHardware != null)
					{
						StopRecording();
						StopPlaying();
					}
				}
			}
		}
		
		/// <summary>
		/// Builds the scope's own menu strip: File (save submenu with configuration, single frame,
		/// all frames, then print), Setup (units, snapshot, ignition) and Help (about). All
		/// clickable items share ToolStripMenuItem_Click, which dispatches on the Name values set
		/// here, so a renamed item must also be renamed in the switch.
		/// </summary>
		protected void CreateMenus()
		{
			scopeMenuStrip = new MenuStrip();
			fileMenuItem = new ToolStripMenuItem();
			saveMultimeterMenuItem = new ToolStripMenuItem();
			saveConfigMenuItem = new ToolStripMenuItem();
			saveSingleFrameMenuItem = new ToolStripMenuItem();
			saveAllFramesMenuItem = new ToolStripMenuItem();
			printMenuItem = new ToolStripMenuItem();
			setupMenuItem = new ToolStripMenuItem();
			unitSetupMenuItem = new ToolStripMenuItem();
			snapShotMenuItem = new ToolStripMenuItem();
			ignitionSystemMenuItem = new ToolStripMenuItem();
			helpMenuItem = new ToolStripMenuItem();
			scopeAboutMenuItem = new ToolStripMenuItem();
			// Layout is suspended while items are added and resumed at the end, so the strip lays
			// out once.
			scopeMenuStrip.SuspendLayout();

			// scopeMenuStrip
			scopeMenuStrip.Items.Add(fileMenuItem);
			scopeMenuStrip.Items.Add(setupMenuItem);
			scopeMenuStrip.Items.Add(helpMenuItem);
			scopeMenuStrip.Location = new System.Drawing.Point(0, 0);
			scopeMenuStrip.Name = "m_scopeMenuStrip";
			scopeMenuStrip.Size = new System.Drawing.Size(800, 24);
			scopeMenuStrip.TabIndex = 1;
			// AllowMerge lets a host form merge these items into its own menu.
			scopeMenuStrip.AllowMerge = true;
			scopeMenuStrip.Dock = DockStyle.Top;

			// fileMenuItem
			fileMenuItem.DropDownItems.Add(saveMultimeterMenuItem);
			fileMenuItem.DropDownItems.Add(new ToolStripSeparator());
			fileMenuItem.DropDownItems.Add(printMenuItem);
			fileMenuItem.Name = "m_fileMenuItem";
			fileMenuItem.Size = new System.Drawing.Size(40, 20);
			fileMenuItem.Text = Resources.ScopeModule_FileMenuItem;
			// File and Setup start disabled; Start enables them for Labscope instances and Stop
			// disables them again.
			fileMenuItem.Enabled = false;

			// saveMultimeterMenuItem
			saveMultimeterMenuItem.DropDownItems.Add(saveConfigMenuItem);
			saveMultimeterMenuItem.DropDownItems.Add(saveSingleFrameMenuItem);
			saveMultimeterMenuItem.DropDownItems.Add(saveAllFramesMenuItem);
			saveMultimeterMenuItem.Name = "m_saveMultimeterMenuItem";
			saveMultimeterMenuItem.Size = new System.Drawing.Size(40, 20);
			saveMultimeterMenuItem.Text = Resources.ScopeModule_SaveMultimeterMenuItem;

			// saveConfigMenuItem
			saveConfigMenuItem.Name = "m_saveConfigMenuItem";
			saveConfigMenuItem.Size = new System.Drawing.Size(156, 22);
			saveConfigMenuItem.Text = Resources.ScopeModule_SaveConfigurationMenuItem;
			saveConfigMenuItem.Click += new EventHandler(ToolStripMenuItem_Click);

			// saveSingleFrameMenuItem
			saveSingleFrameMenuItem.Name = "m_saveSingleFrameMenuItem";
			saveSingleFrameMenuItem.Size = new System.Drawing.Size(156, 22);
			saveSingleFrameMenuItem.Text = Resources.ScopeModule_SaveSingleFrameMenuItem;
			saveSingleFrameMenuItem.Click += new EventHandler(ToolStripMenuItem_Click);

			// saveAllFramesMenuItem
			saveAllFramesMenuItem.Name = "m_saveAllFramesMenuItem";
			saveAllFramesMenuItem.Size = new System.Drawing.Size(156, 22);
			saveAllFramesMenuItem.Text = Resources.ScopeModule_SaveAllFramesMenuItem;
			saveAllFramesMenuItem.Click += new EventHandler(ToolStripMenuItem_Click);

			// printMenuItem
			printMenuItem.Name = "m_printMenuItem";
			printMenuItem.Size = new System.Drawing.Size(156, 22);
			printMenuItem.Text = Resources.ScopeModule_PrintMenuItem;
			printMenuItem.Click += new EventHandler(ToolStripMenuItem_Click);

			// setupMenuItem
			setupMenuItem.DropDownItems.Add(unitSetupMenuItem);
			setupMenuItem.DropDownItems.Add(new ToolStripSeparator());
			setupMenuItem.DropDownItems.Add(snapShotMenuItem);
			setupMenuItem.DropDownItems.Add(ignitionSystemMenuItem);
			setupMenuItem.Name = "m_setupMenuItem";
			setupMenuItem.Size = new System.Drawing.Size(40, 20);
			setupMenuItem.Text = Resources.ScopeModule_SetupMenuItem;
			setupMenuItem.Enabled = false;

			// unitSetupMenuItem
			unitSetupMenuItem.Name = "m_unitSetupMenuItem";
			unitSetupMenuItem.Size = new System.Drawing.Size(156, 22);
			unitSetupMenuItem.Text = Resources.ScopeModule_UnitSetupMenuItem;
			unitSetupMenuItem.Click += new EventHandler(ToolStripMenuItem_Click);

			// snapShotMenuItem
			snapShotMenuItem.Name = "m_snapShotMenuItem";
			snapShotMenuItem.Size = new System.Drawing.Size(156, 22);
			snapShotMenuItem.Text = Resources.ScopeModule_SnapshotMenuItem;
			snapShotMenuItem.Click += new EventHandler(ToolStripMenuItem_Click);

			// ignitionSystemMenuItem
			ignitionSystemMenuItem.Name = "m_ignitionSystemMenuItem";
			ignitionSystemMenuItem.Size = new System.Drawing.Size(156, 22);
			ignitionSystemMenuItem.Text = Resources.ScopeModule_IgnitionSystemMenuItem;
			ignitionSystemMenuItem.Click += new EventHandler(ToolStripMenuItem_Click);

			// helpMenuItem
			helpMenuItem.DropDownItems.Add(scopeAboutMenuItem);
			helpMenuItem.DropDownItems.Add(new ToolStripSeparator());
			helpMenuItem.Name = "m_helpMenuItem";
			helpMenuItem.Size = new System.Drawing.Size(40, 20);
			helpMenuItem.Text = Resources.ScopeModule_HelpMenuItem;

			// scopeAboutMenuItem
			scopeAboutMenuItem.Name = "m_scopeAboutMenuItem";
			scopeAboutMenuItem.Size = new System.Drawing.Size(156, 22);
			scopeAboutMenuItem.Text = Resources.ScopeModule_ScopeAboutMenuItem;
			scopeAboutMenuItem.Click += new EventHandler(ToolStripMenuItem_Click);
			// ResumeLayout(false) skips the immediate layout, and PerformLayout then lays out once
			// with all items present.
			scopeMenuStrip.ResumeLayout(false);
			scopeMenuStrip.PerformLayout();                       
		}

		/// <summary>
		/// Undoes CreateMenus. Removing with a new delegate works because delegates to the same
		/// instance method compare equal; the strip is disposed afterwards, so the menu must not be
		/// used again.
		/// </summary>
		protected void DestroyMenus()
		{
			// Remove menu item event handlers
			saveConfigMenuItem.Click -= new EventHandler(ToolStripMenuItem_Click);
			saveSingleFrameMenuItem.Click -= new EventHandler(ToolStripMenuItem_Click);
			saveAllFramesMenuItem.Click -= new EventHandler(ToolStripMenuItem_Click);
			printMenuItem.Click -= new EventHandler(ToolStripMenuItem_Click);
			unitSetupMenuItem.Click -= new EventHandler(ToolStripMenuItem_Click);
			snapShotMenuItem.Click -= new EventHandler(ToolStripMenuItem_Click);
			ignitionSystemMenuItem.Click -= new EventHandler(ToolStripMenuItem_Click);
			scopeAboutMenuItem.Click -= new EventHandler(ToolStripMenuItem_Click);

			scopeMenuStrip.Dispose();
		}

		/// <summary>
		/// Single click handler for every menu item, identified by the Name set in CreateMenus;
		/// each case only raises the matching event if someone subscribed, and an unknown name
		/// throws.
		/// </summary>
		private void ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			switch (((ToolStripMenuItem)sender).Name)
			{
				case "m_saveConfigMenuItem":
					if (OnSaveConfiguration != null)
						OnSaveConfiguration();
					break;
				case "m_saveSingleFrameMenuItem":
					if (OnSaveSingleFrame != null)
						OnSaveSingleFrame();
					break;
				case "m_saveAllFramesMenuItem":
					if (OnSaveAllFrames != null)
						OnSaveAllFrames();
					break;
				case "m_printMenuItem":
					if (OnPrint != null)
						OnPrint();
					break;
				case "m_unitSetupMenuItem":
					if (OnShowSetupUnits != null)
						OnShowSetupUnits();
					break;
				case "m_snapShotMenuItem":
					if (OnShowSetupSnapshot != null)
						OnShowSetupSnapshot();
					break;
				case "m_ignitionSystemMenuItem":
					if (OnShowSetupIgnition != null)
						OnShowSetupIgnition();
					break;
				case "m_scopeAboutMenuItem":
				{
					string fileDiagName = string.Empty;
					string versionText = string.Empty;
					AboutBoxEventArgs eventArgs = new AboutBoxEventArgs();
					
					// Diagnostic DLLs
					fileDiagName = Assembly.GetExecutingAssembly().Location;
					// Collects the file name and product version of every DLL in the folder
					// holding this assembly.
					DirectoryInfo fileDiags = new DirectoryInfo(Path.GetDirectoryName(fileDiagName));
					FileInfo[] diagFiles = fileDiags.GetFiles("*.dll");

					foreach (FileInfo fileItem in diagFiles)
					{
						FileVersionInfo info = FileVersionInfo.GetVersionInfo(fileItem.FullName);
						fileDiagName = info.OriginalFilename;
						versionText = info.ProductVersion;
						eventArgs.AddVersion(new AboutBoxEventArgs.Versions(fileDiagName, versionText));
					}

					// Hardware and firmware versions are added only when hardware is attached;
					// without it the about data lists only DLL versions.
					if (scopeHardware != null)
					{
						fileDiagName = Resources.ScopeHardwareVerionText;
						versionText = scopeHardware.HardwareVersion;
						eventArgs.AddVersion(new AboutBoxEventArgs.Versions(fileDiagName, versionText));
					}

					if (scopeHardware != null)
					{
						fileDiagName = Resources.DSPFirmwareVersionText;
						versionText = scopeHardware.FirmwareVersion;
						eventArgs.AddVersion(new AboutBoxEventArgs.Versions(fileDiagName, versionText));
					}

					// The data event is raised before OnShowAbout, so the about box already has
					// its version list when it is shown.
					if (OnAboutBoxDataComplete != null)
					{
						OnAboutBoxDataComplete(eventArgs);
					}
					if (OnShowAbout != null)
						OnShowAbout();
					break;
				}
				default:
					throw new Exception("Invalid ToolStripMenuItem Name");
			}
		}

		#region Public Methods IScopeBusiness

		/// <summary>
		/// Must run before Start, LoadSettings or DestroyMenus, since those use the menu items
		/// created here. The saved snapshot setting replaces the Percent_50 default set in the
		/// constructor.
		/// </summary>
		public void Initialize()
		{
			CreateMenus();
			snapshotPercentAfter = ScopeConfiguration.Instance.GetSnapshotSetting();
		}

		/// <summary>
		/// Closes hardware (without power-off), unhooks the chain links listed below and destroys
		/// the menus; any exception is logged and swallowed, so a failure part way leaves the
		/// remaining steps undone.
		/// </summary>
		public void Close()
		{
			try
			{
				// Close the hardware
				CloseHardware(false);

				// Decouple the chain of responsibility
				// The following changes don't have chain of responsibility:
				// TraceId, TraceName, CursorId, CursorName
				// StartRecording, StopRecording
				// Changes that impact by other changes
				changeTraceEnabled.OnTraceEnabledChangeEvent -= changeTriggerSource.TraceEnabledChangeEvent;
				// Unhooks the links listed here from the chain built in the constructor.
				changeTraceInverted.OnTraceInvertChangeEvent -= changeTriggerLevel.TraceInvertChangeEvent;
				changeTracePeakDetect.OnTracePeakDetectChangeEvent -= changeTraceFilter.TracePeakDetectChangeEvent;
				changeTraceFilter.OnTraceFilterChangeEvent -= changeTracePeakDetect.TraceFilterChangeEvent;
				changeTraceProbe.OnTraceProbeChangeEvent -= changeTraceScale.TraceProbeChangeEvent;
				changeTraceScale.OnTraceScaleChangeEvent -= changeTracePosition.TraceScaleChangeEvent;
                
				changeSweep.OnSweepChangeEvent -= changeTriggerDelay.SweepChangeEvent;
				changeSweep.OnSweepChangeEvent -= changeCursorPosition.SweepChangeEvent;
                
				changeSweep.OnSweepChangeEvent -= changeTraceFilter.SweepChangeEvent;
				changeSweep.OnSweepChangeEvent -= changeTracePeakDetect.SweepChangeEvent;

				changeIgnitionType.OnIgnitionTypeChangeEvent -= changeIgnitionNumberOfCylinders.IgnitionTypeChangeEvent;
				changeIgnitionType.OnIgnitionTypeChangeEvent -= changeIgnitionNumberOneTrigger.IgnitionTypeChangeEvent;
				changeIgnitionNumberOfCylinders.OnIgnitionNumberOfCylindersChangeEvent -= changeIgnitionFiringOrder.IgnitionNumberOfCylindersChangeEvent;
				changeIgnitionNumberOfCylinders.OnIgnitionNumberOfCylindersChangeEvent -= changeIgnitionPolarity.IgnitionNumberOfCylindersChangeEvent;

				changePressureUnits.OnPressureUnitsChangeEvent -= changeTraceProbe.PressureUnitsChangeEvent;
				changeVacuumUnits.OnVacuumUnitsChangeEvent -= changeTraceProbe.VacuumUnitsChangeEvent;
				changeTemperatureUnits.OnTemperatureUnitsChangeEvent -= changeTraceProbe.TemperatureUnitsChangeEvent;


				// Destroy the menus
				DestroyMenus();
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Same hardware shutdown as Close but passes powerOff = true to the hardware and keeps the
		/// chain and menus intact.
		/// </summary>
		public void PowerOff()
		{
			CloseHardware(true);
		}

		public void Activate()
		{
		}

		public void Deactivate()
		{
		}

		#region Private IScopeBusiness Event Handlers

		/// <summary>
		/// Hardware opened by some instance. If it is this instance the status becomes Open;
		/// otherwise, when hardware exists, it becomes InUse because another instance holds it.
		/// Previous buffer data is no longer valid in either case.
		/// </summary>
		public void ScopeHardware_OnOpenHardware(object scopeHardware, ScopeInstanceEventArgs eventArgs)
		{
            if (eventArgs != null)
            {
                if (eventArgs.ScopeInstanceType == instanceType)
                {
                    openStatus = OpenStatus.Open;
                }
                else if (openStatus != OpenStatus.NoHardware)
                {
                    openStatus = OpenStatus.InUse;
                }
                hardwareHasData = false;
                SendPlaybackStatus();
            }
		}

		/// <summary>
		/// Mirror of the open handler: when this instance closes it becomes InUse, and when another
		/// instance closes it this one is marked Open unless there is no hardware at all.
		/// </summary>
		public void ScopeHardware_OnCloseHardware(object scopeHardware, ScopeInstanceEventArgs eventArgs)
		{
			if (eventArgs != null)
            {
                if (eventArgs.ScopeInstanceType == instanceType)
                {
                    openStatus = OpenStatus.InUse;
                }
                else if (openStatus != OpenStatus.NoHardware)
                {
                    openStatus = OpenStatus.Open;
                }
                hardwareHasData = false;
                SendPlaybackStatus();
            }
		}

		/// <summary>
		/// Hardware recording started. If this instance does not hold the hardware, the start
		/// belongs to another instance, so this one resets to Stopped. The waveform view is cleared
		/// in every case.
		/// </summary>
		public void ScopeHardware_OnStartRecording(object scopeHardware, EventArgs eventArgs)
		{
			if(openStatus != OpenStatus.Open)
			{
			    playbackState = PlaybackState.Stopped;
                hardwareHasData = false;
                SendPlaybackStatus();
			}

			if (OnCleanupWaveForm != null)
			{
				OnCleanupWaveForm(this, new EventArgs());
			}
		}

		/// <summary>
		/// Recording stopped on the hardware; only an instance that does not hold the hardware
		/// resets its own state here, since the owning instance already did so in StopRecording.
		/// </summary>
		public void ScopeHardware_OnStopRecording(object scopeHardware, EventArgs eventArgs)
		{
			if(openStatus != OpenStatus.Open)
			{
			    playbackState = PlaybackState.Stopped;
                hardwareHasData = false;
                SendPlaybackStatus();
			}
		}

		/// <summary>
		/// Same rule as the recording handlers: only instances without Open status reset to
		/// Stopped.
		/// </summary>
		public void ScopeHardware_OnStartPlaying(object scopeHardware, EventArgs eventArgs)
		{
			if(openStatus != OpenStatus.Open)
			{
				playbackState = PlaybackState.Stopped;
               	SendPlaybackStatus();
			}
		}

		public void ScopeHardware_OnStopPlaying(object scopeHardware, EventArgs eventArgs)
		{
			if(openStatus != OpenStatus.Open)
			{             
				playbackState = PlaybackState.Stopped;
               	SendPlaybackStatus();
			}
		}

		public void ScopeData_OnStartPlaying(object scopeData, EventArgs eventArgs)
		{
		}

		public void ScopeData_OnStopPlaying(object scopeData, EventArgs eventArgs)
		{
		}

		public void ScopeHardware_OnStartManualSnapshot(object scopeHardware, EventArgs eventArgs)
		{
		}

		/// <summary>
		/// Manual snapshot finished on the hardware. Recording stops first, then a visible snapshot
		/// dialog is told the collection is complete so StartManualSnapshot can move on to its
		/// confirmation prompt.
		/// </summary>
		public void ScopeHardware_OnEndManualSnapshot(object scopeHardware, EventArgs eventArgs)
		{
			StopRecording();
			if (snapshotMsgBox != null)
			{
				if (snapshotMsgBox.Visible)
				{
					snapshotMsgBox.SnapshotComplete();
				}
			}

		}

		public void ScopeHardware_OnAbortManualSnapshot(object scopeHardware, EventArgs eventArgs)
		{
			StopRecording();
		}

		/// <summary>
		/// Manual threshold values are passed to the UI only when this instance holds the hardware.
		/// </summary>
		public void ScopeHardware_OnManualThresholdData(object sender, ManualThresholdEventArgs eventArgs)
		{
			if (openStatus == OpenStatus.Open)
			{
				if (OnManualThresholdData != null)
				{
					OnManualThresholdData(this, eventArgs);
				}
			}
		}

		#region ScopeHardware events
		/// <summary>
		/// Stores the calibration result directly in the trace of the settings carried by the event
		/// and announces them with the same object as new and previous settings. Assumes eventArgs
		/// and its ScopeSettings are not null and TraceId indexes an existing trace.
		/// </summary>
		public void ScopeHardware_OnProbeCalibrationUpdate(object scopeHardware, ProbeCalibrationUpdateEventArgs eventArgs)
		{
			// Update traces
			eventArgs.ScopeSettings.Traces[eventArgs.TraceId].Calibrated = eventArgs.Calibrated;
            
			// Send updated scope settings
			if (OnScopeSettingsChangeEvent != null)
			{
				// True for any status other than Open; the same expression appears wherever change
				// event arguments are built outside EndChange.
				bool scopeHardwareAttached = openStatus == OpenStatus.Open ? false : true;
				ScopeSettingsChangeEventArgs changeEventArgs = new ScopeSettingsChangeEventArgs(scopeHardwareAttached,
				                                                                                eventArgs.ScopeSettings,
				                                                                                eventArgs.ScopeSettings);
				OnScopeSettingsChangeEvent(this, changeEventArgs);
			}
		}

		/// <summary>
		/// Listens to this class's own settings event so the play thread follows zoom changes; a
		/// null previous settings (first announcement) always pushes the zoom.
		/// </summary>
		public void ScopeBusiness_OnScopeSettingsChangeEvent(object scopeBusiness, ScopeSettingsChangeEventArgs eventArgs)
		{
			// Update zoom size if needed
			if (eventArgs.PreviousScopeSettings == null ||
				eventArgs.NewScopeSettings.ZoomFactor.Value != eventArgs.PreviousScopeSettings.ZoomFactor.Value)
			{
				if (playUpdateThread != null)
				{
					playUpdateThread.ZoomFactor = eventArgs.NewScopeSettings.ZoomFactor;
				}
			}
		}

		public void ScopeHardware_PeripheralCommState(object sender, PeripheralCommunicationEventArgs2 eventArgs)
		{
			// Stored before any branch so the next SendPlaybackStatus reports the new state even
			// when no status transition happens.
			peripheralCommState = eventArgs.PeripheralCommState;
			
			// READY moves OpenNoComm back to Open and NoHardware to InUse; every other status is
			// left unchanged.
			if (eventArgs.PeripheralCommState == PeripheralCommunicationState.READY)
			{
				// Scope hardware is returning commnication, update states and send status
				if (openStatus == OpenStatus.OpenNoComm)
				{
					openStatus = OpenStatus.Open;
					SendPlaybackStatus();
				}
				else if (openStatus == OpenStatus.NoHardware)
				{
					openStatus = OpenStatus.InUse;
					SendPlaybackStatus();
				}
				else
				{
					if(scopeSettings != null)
					{
						// OBDELIA_M2 hardware held by another instance still gets a status refresh on
						// each communication change. Other hardware held elsewhere does not.
						if((scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_OBDELIA_M2) &&
							(openStatus == OpenStatus.InUse))
						{
							SendPlaybackStatus();
						}
					}
				}
			}
			else
			{
				// Scope hardware is no longer communicating, update states and stop if playing
				if (openStatus == OpenStatus.Open)
				{
					// StopPlaying is called while openStatus is still Open so it takes the
					// hardware path; setting OpenNoComm first would send it to the branch that
					// leaves the Playing state in place.
					if (playbackState == PlaybackState.Playing)
					{
						hardwareHasData = false;
						StopPlaying();
					}
					openStatus = OpenStatus.OpenNoComm;
					SendPlaybackStatus();
				}
				else
				{
					if (scopeSettings != null)
					{
						if ((scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_OBDELIA_M2) &&
						    (openStatus == OpenStatus.InUse))
						{
							SendPlaybackStatus();
						}
					}
				}
				
			}
		}
		#endregion
		#endregion

		#region Private Voids/Functions

		/// <summary>
		/// Converts openStatus, playbackState and instanceType into six enable flags for the UI,
		/// then refreshes attribute visibility on ScopeSettings and re-announces them. Does nothing
		/// when nobody listens to OnPlaybackStatusUpdate, including the settings refresh.
		/// </summary>
		protected void SendPlaybackStatus()
		{
			if (OnPlaybackStatusUpdate != null)
			{
				bool openEnabled;
				bool saveEnabled;
				bool stateEnabled;
				bool printEnabled;
				bool aboutEnabled;
				bool setupNewEnabled;

				// Only Labscope, component test scope and data viewer get real flags; any other
				// instance type gets everything disabled.
				switch(instanceType)
				{
					case ScopeInstanceType.ScopeInstanceType_Labscope:
					case ScopeInstanceType.ScopeInstanceType_ComponentTestScope:
	                    switch (openStatus)
	                    {
	                        // Owner of the hardware: saving is allowed only while recording, the
	                        // state control only when a finished recording left data, printing
	                        // only while playing.
	                        case OpenStatus.Open:
	                            openEnabled = true;
	                            saveEnabled = playbackState == PlaybackState.Recording;
	                            stateEnabled = hardwareHasData;
	                            printEnabled = playbackState == PlaybackState.Playing;
	                            aboutEnabled = false;
	                            setupNewEnabled = true;
	                            break;
	                        // Another instance holds the hardware. Open is offered only while that
	                        // hardware is idle, and About is offered exactly when Open is not.
	                        // This dereferences scopeHardware, so InUse must never be set without
	                        // hardware.
	                        case OpenStatus.InUse:
	                            openEnabled = !scopeHardware.IsRecording() && !scopeHardware.IsPlaying();
	                            saveEnabled = false;
	                            stateEnabled = false;
	                            printEnabled = false;
	                            aboutEnabled = !openEnabled;
	                            setupNewEnabled = (openStatus != OpenStatus.NoHardware);
	                            break;
	                        default:
	                            openEnabled = false;
	                            saveEnabled = false;
	                            stateEnabled = false;
	                            printEnabled = false;
	                            aboutEnabled = (openStatus == OpenStatus.InUse);
	                            setupNewEnabled = ( openStatus!= OpenStatus.NoHardware);
	                            break;
	                    }
						break;
					// Data viewer enables the state control when the file has more than one frame
					// of data: more than one buffer entry for ignition sweeps, otherwise more
					// entries than one frame. Example: buffer 500, frame 250 gives true; buffer
					// 250, frame 250 gives false.
					case ScopeInstanceType.ScopeInstanceType_ScopeDataViewer:
						openEnabled = false;
						saveEnabled = false;
						if(ScopeSettings != null)
						{
							if(ScopeSettings.Sweep.IsIgnitionSweep())
							{
								stateEnabled = scopeData.BufferSize.Value > 1;
							}
							else
							{
								stateEnabled = scopeData.BufferSize.Value > scopeData.FrameSize.Value;
							}
						}
						else
						{
							stateEnabled = false;	
						}
						printEnabled = playbackState == PlaybackState.Playing;
						aboutEnabled = false;
						setupNewEnabled = true;
						break;
					default:
						openEnabled = false;
						saveEnabled = false;
						stateEnabled = false;
						printEnabled = false;
						aboutEnabled = false;
						setupNewEnabled = false;
						break;
				}
				OnPlaybackStatusUpdate(this, new PlaybackStatusUpdateEventArgs(openEnabled, saveEnabled, stateEnabled, printEnabled, aboutEnabled, setupNewEnabled, peripheralCommState));
		
				// Update scope settings if needed
				if (ScopeSettings != null)
				{
					// Visibility starts from the state flag and is forced to true whenever this
					// instance does not hold working hardware (InUse, NoHardware, OpenNoComm).
					bool scopeHardwareAttached = stateEnabled;
					
					if(openStatus == OpenStatus.InUse ||
						openStatus == OpenStatus.NoHardware ||
						openStatus == OpenStatus.OpenNoComm)
					{
						scopeHardwareAttached = true;
					}
					
					ScopeSettings.SetAttibuteVisibility(scopeHardwareAttached);

					if (OnScopeSettingsChangeEvent != null)
					{
						// Named validateOnly here but passed in the same first position as the
						// flag used elsewhere; it is true for any status but Open.
						bool validateOnly = openStatus == OpenStatus.Open ? false : true;
                        ScopeSettingsChangeEventArgs eventArgs = new ScopeSettingsChangeEventArgs(validateOnly, ScopeSettings, ScopeSettings);
                        OnScopeSettingsChangeEvent(this, eventArgs);
                    }
				}
			}
		}

		/// <summary>
		/// Stops whichever playback mode is active, then closes the hardware only when it is Open
		/// or InUse for this instance's type. The order matters: StopRecording and StopPlaying need
		/// the hardware still open to stop it.
		/// </summary>
		protected void CloseHardware(bool powerOff)
		{
			// Stop the playback
			if (playbackState == PlaybackState.Recording)
			{
				StopRecording();
			}
			else if (playbackState == PlaybackState.Playing)
			{
				StopPlaying();
			}
			// Close the hardware
			if ((openStatus == OpenStatus.Open) ||
			    (openStatus == OpenStatus.InUse))

			{
				if(scopeHardware != null)
				{
					scopeHardware.Close(instanceType, powerOff);
				}
			}
		}
		#endregion
		#region Private Update Data IScopeBusiness Event Handlers

		/// <summary>
		/// Waveform data is forwarded when this instance owns the hardware, and always for the data
		/// viewer, which has no hardware of its own.
		/// </summary>
		public void ScopeHardware_OnWaveformDataUpdate(object scopeHardware, WaveformUpdateEventArgs dataUpdateEventArgs)
		{
			if(instanceType == ScopeInstanceType.ScopeInstanceType_ScopeDataViewer ||
			   	openStatus == OpenStatus.Open)
		    {
		        if(OnBusinessWaveformDataUpdate != null)
		        {
		            OnBusinessWaveformDataUpdate(this, dataUpdateEventArgs);
		        }
		    }
		}

		public void ScopeHardware_OnDigitalDataUpdate(object scopeHardware, DigitalUpdateEventArgs digitalUpdateEventArgs)
		{   
			if(openStatus == OpenStatus.Open)
			{
		        if(OnBusinessDigitalDataUpdate != null)
		        {
		            OnBusinessDigitalDataUpdate(this, digitalUpdateEventArgs);
		        }
			}
		}

        /// <summary>
        /// Adds value to the sliding window, evicting the oldest entry once queueSize is reached,
        /// then scans the window for its minimum or maximum. The scan starts at 10000 for minimum
        /// and 0 for maximum, so a window of only values above 10000 reports 10000 and negative
        /// values report 0 as maximum. Example: window [800, 900, 850], value 820 gives min 800.
        /// </summary>
        int GetRpmMinMax(Queue<int> rpmQueue, int value, bool minOperation, int queueSize)
        {
            if (rpmQueue.Count < queueSize)
            {
                rpmQueue.Enqueue(value); // this goes to the end
            }
            else
            {
                // Dequeue before Enqueue keeps the count at queueSize once full.
                rpmQueue.Dequeue();
                rpmQueue.Enqueue(value);
            }

            int refValue = minOperation ? 10000 : 0;
            Queue<int>.Enumerator it = rpmQueue.GetEnumerator();
            while (it.MoveNext())
            {
                if (minOperation)
                {
                    if (it.Current < refValue)
                    {
                        refValue = it.Current;
                    }
                }
                else
                {
                    if (it.Current > refValue)
                    {
                        refValue = it.Current;
                    }
                }
            }

            return refValue;
        }

		/// <summary>
		/// Attaches rolling min and max to the first RPM value only. Both calls enqueue the same
		/// reading, so each update adds it twice to the window.
		/// </summary>
		public void ScopeHardware_OnRpmDataUpdate(object scopeHardware, RpmUpdateEventArgs rpmUpdateEventArgs)
		{
            if (rpmUpdateEventArgs != null && rpmUpdateEventArgs.RpmValueList != null && rpmUpdateEventArgs.RpmValueList.Count > 0)
            {
                rpmUpdateEventArgs.RpmValueList[0].Min = GetRpmMinMax(rpmHistoryQueue, rpmUpdateEventArgs.RpmValueList[0].Value, true, QueueSize);
                rpmUpdateEventArgs.RpmValueList[0].Max = GetRpmMinMax(rpmHistoryQueue, rpmUpdateEventArgs.RpmValueList[0].Value, false, QueueSize);
            }

			// The history is updated even when this instance does not own the hardware; only the
			// forwarding is gated on Open.
			if(openStatus == OpenStatus.Open)
			{
		        if(OnBusinessRpmDataUpdate != null)
		        {
		            OnBusinessRpmDataUpdate(this, rpmUpdateEventArgs);
		        }
			}
		}

        /// <summary>
        /// Called at the start of recording and playback so min and max start fresh instead of
        /// carrying values from an earlier run.
        /// </summary>
        public void ResetRpmHistoryQueue()
        {
            if (rpmHistoryQueue != null)
            {
                rpmHistoryQueue.Clear();
            }
        }

		public void ScopeHardware_OnIgnitionDigitalDataUpdate(object scopeHardware, IgnitionDigitalUpdateEventArgs ignitionDigitalUpdateEventArgs)
		{
			if(openStatus == OpenStatus.Open)
			{
		        if(OnBusinessIgnitionDigitalDataUpdate != null)
		        {
		            OnBusinessIgnitionDigitalDataUpdate(this, ignitionDigitalUpdateEventArgs);
		        }
			}
		}

		public void ScopeHardware_OnUpdateBufferValues(object scopeHardware, UpdateBufferValuesEventArgs eventArgs)
		{
			if (openStatus == OpenStatus.Open)
			{
		        if(OnUpdateBufferValues != null)
		        {
		            OnUpdateBufferValues(this, eventArgs);
		        }
			}
		}

		/// <summary>
		/// Data-source buffer updates are forwarded without a status check, since file playback
		/// does not depend on hardware ownership.
		/// </summary>
		public void ScopeData_OnUpdateBufferValues(object scopeData, UpdateBufferValuesEventArgs eventArgs)
		{
	        if(OnUpdateBufferValues != null)
	        {
	            OnUpdateBufferValues(this, eventArgs);
	        }
		}
		#endregion
		#region Private Voids/Functions

		/// <summary>
		/// Setting the hardware also passes it to the four recording threads; the play thread is
		/// not given the hardware. Assigning null puts BufferSize, FrameSize, RequestWaveform and
		/// the play commands on the ScopeData path.
		/// </summary>
		public IScopeHardware ScopeHardware
		{
			get { return scopeHardware; }
			set
			{
				scopeHardware = value;
				waveformUpdateThread.ScopeHardware = scopeHardware;
				digitalUpdateThread.ScopeHardware = scopeHardware;
				rpmUpdateThread.ScopeHardware = scopeHardware;
				bufferUpdateThread.ScopeHardware = scopeHardware;														
			}
		}

		/// <summary>
		/// Must be set whenever scopeHardware is null, since the buffer properties and playback
		/// then read scopeData without a null check.
		/// </summary>
		public IScopeData ScopeData
		{
			set { scopeData = value; }
		}
		#endregion

		#region Public Properties IScopeBusinessData

		/// <summary>
		/// Set from the preset name in LoadSettings and consumed once by Stop, which resets it.
		/// </summary>
		private bool useDefaultFilename = false;
		/// <summary>
		/// True while settings come from a factory menu preset; it gates pushing ignition changes
		/// to the global configuration and writing the preset file in Stop.
		/// </summary>
		private bool isFactoryMenuPreset = false;

		/// <summary>
		/// Stops any playback or recording, then loads the file by extension. Returns false only
		/// when the reader returns null; an extension matching no group loads nothing and still
		/// returns true. A name without '.' makes LastIndexOf return -1 and Substring throw.
		/// </summary>
		public bool OpenFiles(string filename, bool isFactoryMenuPreset)
		{
			this.isFactoryMenuPreset = isFactoryMenuPreset;
			
			// Check for playback and stop
			CheckHardwareStatus();
			
			// Takes everything from the last '.' to the end. Example: "preset.VSC" gives ".VSC",
			// which matches after ToLower.
			string extension = filename.Substring(filename.LastIndexOf("."), filename.Length - filename.LastIndexOf("."));
			
			// Configuration files carry settings only, so no waveform is pushed for them.
			if ((extension.ToLower() == ".vsc") ||
			    (extension.ToLower() == ".lsc") ||
			    (extension.ToLower() == ".isc") ||
			    (extension.ToLower() == ".mmc") ||
			    (extension.ToLower() == ".v2c"))
			{
				ScopeSettings defaultScopeSettings = scopeData.ReadConfigurationData(filename);
				
				if(defaultScopeSettings == null)
				{
					return false;
				}
				
				// Need to get the menu presets for units within the file.
				if((extension.ToLower() == ".vsc") ||
				   (extension.ToLower() == ".v2c"))
				    
				{
					// Only these two configuration extensions get the globally configured units
					// and, for factory presets, ignition merged in before they are applied.
					defaultScopeSettings = UpdateScopeSettingsWithGlobalSettings(defaultScopeSettings, isFactoryMenuPreset);
				}
				
				// Settings are applied through UpdateSettings so listeners see new and previous
				// settings before the commit.
				UpdateSettings(defaultScopeSettings);

				if (OnOpenConfigurationComplete != null)
					OnOpenConfigurationComplete();
				
				
			}
			else if ((extension.ToLower() == ".vss") ||
			         (extension.ToLower() == ".lss") ||
			         (extension.ToLower() == ".iss") ||
			         (extension.ToLower() == ".mms"))
			{
				// Single-frame files carry settings and waveform data; after applying the settings
				// the first waveforms are read and pushed so the view shows the loaded frame.
				ScopeSettings singleFrameScopeSettings = scopeData.ReadSingleFrameData(filename);

				if(singleFrameScopeSettings == null)
				{
					return false;
				}
				
				UpdateSettings(singleFrameScopeSettings);
				// Loaded data is shown stopped, then the status is refreshed so the UI enables the
				// controls for file data.
				playbackState = PlaybackState.Stopped;
               	SendPlaybackStatus();
                
                if (OnBusinessWaveformDataUpdate != null)
                {
                	WaveformUpdateEventArgs eventArgs = new WaveformUpdateEventArgs();
	                eventArgs.Waveforms = scopeData.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default);
                	if (eventArgs.Waveforms != null)
                	{
                		OnBusinessWaveformDataUpdate(this, eventArgs);
                	}
                }

				if (OnOpenConfigurationComplete != null)
					OnOpenConfigurationComplete();
			}
			else if ((extension.ToLower() == ".vsm") ||
			         (extension.ToLower() == ".lsm") ||
			         (extension.ToLower() == ".ism") ||
			         (extension.ToLower() == ".mmm") ||
			         (extension.ToLower() == ".lsp") ||
			         (extension.ToLower() == ".isp") ||
			         (extension.ToLower() == ".mmp"))
			{
				// All-frame files follow the same path as single frames; the data source provides
				// the frames for later playback.
				ScopeSettings allFramesCreenSettings = scopeData.ReadAllFramesData(filename);

				if(allFramesCreenSettings == null)
				{
					return false;
				}
				
				UpdateSettings(allFramesCreenSettings);
				playbackState = PlaybackState.Stopped;
               	SendPlaybackStatus();
                
                if (OnBusinessWaveformDataUpdate != null)
                {
	                WaveformUpdateEventArgs eventArgs = new WaveformUpdateEventArgs();
	                eventArgs.Waveforms = scopeData.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default);
	                if (eventArgs.Waveforms != null)
	                {
	                	OnBusinessWaveformDataUpdate(this, eventArgs);
	                }
                }

				if (OnOpenConfigurationComplete != null)
					OnOpenConfigurationComplete();
			}
			return true;
		}

		/// <summary>
		/// Stops playback or recording so the saved settings match a stopped scope, fills in
		/// vehicle details, then writes the current ScopeSettings.
		/// </summary>
		public void SaveConfiguration(string filename, string description)
		{
			// Check for recording and stop
			CheckHardwareStatus();
			
			string year;
			string make;
			string model;
			GetVehicleInfo(simulator, out model, out year, out make);
			
			scopeData.WriteConfigurationData(filename, model, year, make, description, ScopeSettings);
			
			// The write returns nothing here, so completion is announced unconditionally; the
			// frame and snapshot saves below announce only on success.
			if(OnSaveConfigurationComplete != null)
				OnSaveConfigurationComplete();
			
		}

		public void SaveSingleFrame(string filename, string description)
		{
			// Check for recording and stop
			CheckHardwareStatus();
			
			string year;
			string make;
			string model;
			GetVehicleInfo(simulator, out model, out year, out make);            

			// Failure only suppresses the completion event; nothing is reported to the caller.
			bool success = scopeData.WriteSingleFrameData(filename, model, year, make, description, ScopeSettings);
			if(success)
			{
				if (OnSaveSingleFrameComplete != null)
					OnSaveSingleFrameComplete();
			}
		}

		public void SaveAllFrames(string filename, string description)
		{
			// Check for recording and stop
			CheckHardwareStatus();
			
			string year;
			string make;
			string model;
			GetVehicleInfo(simulator, out model, out year, out make);            
			
			bool success = scopeData.WriteAllFramesData(filename, model, year, make, description, ScopeSettings);
			if(success)
			{
				if (OnSaveAllFramesComplete != null)
					OnSaveAllFramesComplete();
			}
		}

		/// <summary>
		/// Same flow as the other saves, writing snapshot data with the current settings.
		/// </summary>
		public void SaveSnapshot(string filename, string description)
		{
			CheckHardwareStatus();
			
			string year;
			string make;
			string model;
			GetVehicleInfo(simulator, out model, out year, out make);
			
			bool success = scopeData.WriteSnapshotData(filename, model, year, make, description, ScopeSettings);
			if(success)
			{
				if (OnSaveSnapshotComplete != null)
					OnSaveSnapshotComplete();
				
			}
		}

		public string ReadHeader(string filename)
		{
			return scopeData.ReadHeader(filename);
		}

		/// <summary>
		/// Public wrapper; the simulator flag decides between fixed sample values and the real
		/// sources.
		/// </summary>
		public void GetVehicleInfo(out string year, out string make, out string model)
		{
			GetVehicleInfo(simulator, out year, out make, out model);
		}

		public ConfigurationSettings ConfigurationSettings
		{
			get { return configSettings; }
		}

		#endregion

		#region Private Members/Functions

		private ConfigurationSettings configSettings;

		/// <summary>
		/// Stops whichever of playing or recording is active; at most one can be, because the state
		/// machine never runs both.
		/// </summary>
		private void CheckHardwareStatus()
		{
			if (playbackState == PlaybackState.Playing)
			{
				StopPlaying();
			}
			else if (playbackState == PlaybackState.Recording)
			{
				StopRecording();
			}
		}

		/// <summary>
		/// When true, vehicle details come from fixed sample values instead of the vehicle service
		/// or data file.
		/// </summary>
		private bool simulator;

		public bool UseSimulator
		{
			get { return simulator; }
			set { simulator = value; }
		}

		/// <summary>
		/// Chooses the vehicle details source: the live vehicle attribute service for Labscope and
		/// component test scope, the loaded file for the data viewer, empty strings for any other
		/// type, and fixed sample values when simulating.
		/// </summary>
		private void GetVehicleInfo(bool simulator, out string year, out string make, out string model)
		{
			if (!simulator)
			{
				switch (instanceType)
				{
					case ScopeInstanceType.ScopeInstanceType_Labscope:
					case ScopeInstanceType.ScopeInstanceType_ComponentTestScope:
					{
						GetVehicleAttributes(out year, out make, out model);

						break;
					}
					case ScopeInstanceType.ScopeInstanceType_ScopeDataViewer:
					{
						scopeData.GetVehicleInfo(out year, out make, out model);
						break;
					}
					default:
					{
						year = string.Empty;
						make = string.Empty;
						model = string.Empty;
						break;
					}
				}		
			}
			else
			{
				year = "2006";
				make = "Toyota";
				model = "Tacoma";
			}
		}

		/// <summary>
		/// Reads year, make and model from the vehicle attribute service. Each output starts empty
		/// and stays empty when the service is missing or has no matching attribute.
		/// </summary>
		private static void GetVehicleAttributes(out string year, out string make, out string model)
		{
			year = string.Empty;
			make = string.Empty;
			model = string.Empty;

			// The is check also rejects a service object that does not implement
			// IVehicleAttributeSelector6.
			object attributeSelector = ServiceBroker.GetService(typeof(IVehicleAttributeSelector6));
			if ((attributeSelector != null) && (attributeSelector is IVehicleAttributeSelector6))
			{
				IVehicleAttributeSelector6 attributeSelector6 = (IVehicleAttributeSelector6)attributeSelector;

				// The same type key is used for all three lookups.
				string diagType = "shopmgt";
				VehicleAttribute attribute = attributeSelector6.GetAttribute(diagType, "year");
				if (attribute != null)
				{
					year = attribute.Value;
				}
				attribute = attributeSelector6.GetAttribute(diagType, "make");
				if (attribute != null)
				{
					make = attribute.Value; 
				}
				attribute = attributeSelector6.GetAttribute(diagType, "model");
				if (attribute != null)
				{
					model = attribute.Value;
				}
			}
		}

		/// <summary>
		/// Announces the change with newSettings and the current settings as previous, then
		/// commits. If any listener throws, the old settings stay committed and a second event with
		/// the old settings as both new and previous lets listeners revert. Returns whether the
		/// commit happened.
		/// </summary>
		private bool UpdateSettings(ScopeSettings newSettings)
		{
			bool success = false;
			
			bool scopeHardwareAttached = openStatus == OpenStatus.Open ? false : true;
			ScopeSettingsChangeEventArgs prevEventArgs = new ScopeSettingsChangeEventArgs(scopeHardwareAttached, newSettings, ScopeSettings);

			try
			{
				if (OnScopeSettingsChangeEvent != null)
				{
					OnScopeSettingsChangeEvent(this, prevEventArgs);
				}
				
				// The commit happens only after every listener accepted the change.
				ScopeSettings = newSettings;
				success = true;
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
				ScopeSettingsChangeEventArgs eventArgs =
					new ScopeSettingsChangeEventArgs(scopeHardwareAttached,
					                                 prevEventArgs.PreviousScopeSettings,
					                                 prevEventArgs.PreviousScopeSettings);
				
				if (OnScopeSettingsChangeEvent != null)
				{
					OnScopeSettingsChangeEvent(this, eventArgs);
				}
			}
			return success;
		}

		/// <summary>
		/// Returns a copy of scopeSettings with the globally configured pressure, vacuum and
		/// temperature units, and for factory presets the global ignition settings, applied through
		/// the Change* objects so their chain adjustments run too. Any exception returns the input
		/// unchanged.
		/// </summary>
		protected ScopeSettings UpdateScopeSettingsWithGlobalSettings(ScopeSettings scopeSettings, bool isFactoryMenuPreset)
		{
			IScopeConfiguration scopeConfiguration = ScopeConfiguration.Instance;
			
			VacuumUnits vacuumUnits  = scopeConfiguration.GetVacuumUnitsSettings();
            PressureUnits pressureUnits  = scopeConfiguration.GetPressureUnitsSettings();
            TemperatureUnits temperatureUnits  = scopeConfiguration.GetTemperatureUnitsSettings();
            Ignition ignition  = scopeConfiguration.GetIgnitionSettings();
            try
            {
            	// Works on a copy so the caller's settings are untouched if a change throws part
            	// way.
            	ScopeSettings updatedScopeSettings = new ScopeSettings(scopeSettings);
            	
                ScopeSettingsChangeEventArgs eventArgs = new ScopeSettingsChangeEventArgs(false,
															updatedScopeSettings,
															scopeSettings);
		
	                // Update the settings
	                if(vacuumUnits != updatedScopeSettings.VacuumUnits)
	                {
	                	changeVacuumUnits.Execute(vacuumUnits, eventArgs);
	                }
					if(pressureUnits != updatedScopeSettings.PressureUnits)
	                {
	                	changePressureUnits.Execute(pressureUnits, eventArgs);
	                }
					if(temperatureUnits != updatedScopeSettings.TemperatureUnits)
	                {
	                	changeTemperatureUnits.Execute(temperatureUnits, eventArgs);
	                }
					// Ignition values are taken from the global configuration only for factory
					// presets; user files keep their own ignition setup.
					if(isFactoryMenuPreset)
					{
						if(ignition.IgnitionType != updatedScopeSettings.Ignition.IgnitionType)
	                	{
	                		changeIgnitionType.Execute(ignition.IgnitionType, eventArgs);
	                	}
	                	
						if(ignition.NumberOfCylinders != updatedScopeSettings.Ignition.NumberOfCylinders)
	                	{
	                		changeIgnitionNumberOfCylinders.Execute(ignition.NumberOfCylinders, eventArgs);
	                	}
	                	
						if(!ignition.FiringOrder.Equals(updatedScopeSettings.Ignition.FiringOrder))
	                	{
	                		changeIgnitionFiringOrder.Execute(ignition.FiringOrder, eventArgs);
	                	}
	                	
						if(ignition.NumberOneTrigger != updatedScopeSettings.Ignition.NumberOneTrigger)
	                	{
	                		changeIgnitionNumberOneTrigger.Execute(ignition.NumberOneTrigger, eventArgs);
	                	}
	                	
						if(!ignition.Polarity.Equals(updatedScopeSettings.Ignition.Polarity))
	                	{
	                		changeIgnitionPolarity.Execute(ignition.Polarity, eventArgs);
	                	}
	                	
						if(ignition.RPMFactor != updatedScopeSettings.Ignition.RPMFactor)
	                	{
	                		changeIgnitionRPMFactor.Execute(ignition.RPMFactor, eventArgs);
	                	}
	
						if(ignition.EngineStroke != updatedScopeSettings.Ignition.EngineStroke)
	                	{
	                		changeIgnitionEngineStroke.Execute(ignition.EngineStroke, eventArgs);
	                	}
					}

                // The event arguments were built around this copy, so the Change* objects modified
                // it in place.
                return updatedScopeSettings;
            }
            catch
            {
            	// Just return the scope settings, something went wrong...
            	return scopeSettings;
            }
		}
		#endregion

		#region Public ScopeBusiness IScopeBusinessPlaybackCommands

		/// <summary>
		/// Only acts from Stopped with hardware present. Opening the hardware decides ownership: on
		/// Open, zoom is reset to x1 and announced, the time segment is set from the waveform
		/// timer, the hardware starts and only then the four threads start, and the state becomes
		/// Recording. If the open fails the state stays Stopped. OnLoadSettingsEvent fires in both
		/// cases. Any exception marks OpenNoComm.
		/// </summary>
		public void StartRecording()
		{
			try
			{
				if (playbackState == PlaybackState.Stopped)
				{
					// Make sure we still have hardware
					if (scopeHardware != null)
					{
						// The hardware returns the resulting status, so a busy device gives a
						// status other than Open and no recording starts.
						openStatus = scopeHardware.Open(instanceType);

						if(openStatus == OpenStatus.Open)
						{
							// Live recording always shows the unzoomed view, and listeners are
							// told before data arrives.
							ScopeSettings.ZoomFactor.Value = ZoomFactor.Zoom.x1;
							if (OnScopeSettingsChangeEvent != null)
								{
	                            bool scopeHardwareAttached = openStatus == OpenStatus.Open ? false : true;
	                            ScopeSettingsChangeEventArgs eventArgs = new ScopeSettingsChangeEventArgs(scopeHardwareAttached, ScopeSettings, ScopeSettings);
	                            OnScopeSettingsChangeEvent(this, eventArgs);
	                        }

							// Update time segment
                            scopeHardware.UpdateTimeSegment = waveformUpdateThread.TimerInterval / 1000d;
                            // The thread timer interval divided by 1000 becomes the time segment,
                            // e.g. an interval of 250 gives 0.25.
                            ResetRpmHistoryQueue();
							
							// The hardware starts before the threads, so their first reads find it
							// already recording.
							scopeHardware.StartRecording();

							// Start additional monitoring threads after recording started
							waveformUpdateThread.Start();
							digitalUpdateThread.Start();
							rpmUpdateThread.Start();
							bufferUpdateThread.Start();

							playbackState = PlaybackState.Recording;
							hardwareHasData = false;
							SendPlaybackStatus();
						}
						else
						{
							playbackState = PlaybackState.Stopped;
							hardwareHasData = false;
							SendPlaybackStatus();
						}
						
					     // Raised whether or not the hardware opened, so listeners can load
					     // settings either way.
					     if (OnLoadSettingsEvent != null)
				        {
				            OnLoadSettingsEvent(this, new EventArgs());
				        }

					}
				}
			}
			catch (CommunicationException)
			{
                // Communication failures set OpenNoComm without logging; other failures set it too
                // and are logged.
                openStatus = OpenStatus.OpenNoComm;
			}
			catch (Exception exception)
			{
				openStatus = OpenStatus.OpenNoComm;
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Only acts while Recording and when the hardware is held (Open or OpenNoComm). The
		/// hardware stops before the threads, the state becomes Stopped, and hardwareHasData
		/// records whether anything was captured. With data, the last captured frame is shown;
		/// without it, the buffer values are announced so the UI can reset its position display.
		/// </summary>
		public void StopRecording()
		{
			try
			{
				if (playbackState != PlaybackState.Recording)
				{
                    return;
				}

				// Make sure we still have hardware
				if ((scopeHardware != null) &&
					((openStatus == OpenStatus.Open) ||
					 (openStatus == OpenStatus.OpenNoComm)))
				{
					// Stop hardware recording
					scopeHardware.StopRecording();

					// Stop additional monitoring threads after the recording is fullst topped
					waveformUpdateThread.Stop();
					// Threads stop after the hardware, so they cannot read a device that is still
					// producing data.
					digitalUpdateThread.Stop();
					rpmUpdateThread.Stop();
					bufferUpdateThread.Stop();

					// The state must be Stopped before RequestWaveform below, since that method
					// returns at once while Recording.
					playbackState = PlaybackState.Stopped;
					// A buffer size above zero means at least one frame was captured; 0 leaves
					// hardwareHasData false.
					hardwareHasData = scopeHardware.BufferSize.Value > 0 ? true : false;
					SendPlaybackStatus();

					if (hardwareHasData)
					{
						RequestWaveform(scopeHardware.BufferPosition); // last 
					}
                    else
                    {
                        // Size and frame size are both passed as the hardware buffer size in this
                        // case.
                        UpdateBufferValuesEventArgs eventArgs = new UpdateBufferValuesEventArgs(scopeHardware.BufferSize,
                                                                                                scopeHardware.BufferSize,
                                                                                                scopeHardware.BufferPosition);
                        if (OnUpdateBufferValues != null)
                        {
                            OnUpdateBufferValues(this, eventArgs);
                        }
                    }
                }
			}
			catch (CommunicationException)
			{
				// Stop recording from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Only acts from Stopped. An empty buffer shows a warning and returns. With owned hardware
		/// the hardware replays its buffer; with no hardware the data source replays the file.
		/// Hardware that is present but not Open does nothing. Both paths configure the play thread
		/// with the sweep kind and zoom before starting it.
		/// </summary>
		public void StartPlaying()
		{
			try
			{
				if (playbackState != PlaybackState.Stopped)
				{
					return;
				}

				// BufferSize reads from hardware when present, otherwise from scopeData, so this
				// check covers both sources.
				if (BufferSize.Value == 0)
				{
					string noDataMessage = (ScopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) ? Resources.IgnitionNoDataNoPlay : Resources.ScopeNoDataNoPlay;
					ScopeMessageBox messageBox = new ScopeMessageBox();
					messageBox.StartPosition = FormStartPosition.CenterParent;
					messageBox.Show(null, noDataMessage, Resources.WarningCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				// Make sure we have hardware
				if ((openStatus == OpenStatus.Open) && (scopeHardware != null))
				{
				    // Clear rpm history queue for push feature
				    ResetRpmHistoryQueue();
					// Start hardware timer
					scopeHardware.StartPlaying();

					// The play thread needs to know whether the sweep is ignition-based and the
					// current zoom before it starts producing frames.
					playUpdateThread.IsIgnitionSweep = ScopeSettings.Sweep.IsIgnitionSweep();
					playUpdateThread.ZoomFactor = ScopeSettings.ZoomFactor;
					playUpdateThread.Start();

					playbackState = PlaybackState.Playing;
					SendPlaybackStatus();
				}
				// We don't have hardware, might be scopeData
				else if (scopeHardware == null)
				{
				    // Clear rpm history queue for push feature
				    ResetRpmHistoryQueue();
					// Start data timer
					scopeData.StartPlaying();

					playUpdateThread.IsIgnitionSweep = ScopeSettings.Sweep.IsIgnitionSweep();
					playUpdateThread.ZoomFactor = ScopeSettings.ZoomFactor;
					playUpdateThread.Start();

					playbackState = PlaybackState.Playing;
					SendPlaybackStatus();
				}
			}
			catch (CommunicationException)
			{
				// Start playing from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Only acts while Playing. Stops the play thread before the source so no frame is
		/// requested from a stopped source, then returns to Stopped. Hardware present but without
		/// Open takes the last branch, which leaves the Playing state as it is.
		/// </summary>
		public void StopPlaying()
		{
			try
			{
				if (playbackState != PlaybackState.Playing)
				{
					return;
				}

				if ((scopeHardware != null) && (openStatus == OpenStatus.Open))
				{
					// Stop waveform update 
					playUpdateThread.Stop();

					// Stop the playback
					scopeHardware.StopPlaying();

					playbackState = PlaybackState.Stopped;
					SendPlaybackStatus();
				}
				else if (scopeHardware == null)
				{
					// Stop waveform update 
					playUpdateThread.Stop();

					// Stop the playback
					scopeData.StopPlaying();

					playbackState = PlaybackState.Stopped;
					SendPlaybackStatus();
				}
				else
				{
                    // Without communication an OBDELIA_M2 keeps its Playing state; only the status is
                    // refreshed.
                    if(scopeSettings != null)
                    {
						if ((scopeSettings.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_OBDELIA_M2) &&
                            (openStatus == OpenStatus.OpenNoComm))
                        {
                            SendPlaybackStatus();
                        }
                    }
                }
			}
			catch (CommunicationException)
			{
				// Stop playing from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Only acts while Recording with data in the buffer and owned hardware. Starts the
		/// hardware snapshot with the configured percent, shows a dialog until collection ends,
		/// then asks whether to keep it; keeping it raises OnSaveSnapshot and restarts recording.
		/// Both dialogs are modal, so this call blocks until the user answers.
		/// </summary>
		public void StartManualSnapshot()
		{
			try
			{
				if (playbackState != PlaybackState.Recording)
				{
					return;
				}

				// An empty buffer shows a warning instead of starting a snapshot.
				if (BufferSize.Value == 0)
				{
					string noDataMessage;
					noDataMessage = (ScopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) ? Resources.IgnitionNoDataNoSnapshot : Resources.ScopeNoDataNoSnapshot;       
					ScopeMessageBox messageBox = new ScopeMessageBox();
					messageBox.StartPosition = FormStartPosition.CenterParent;
					messageBox.Show(null, noDataMessage, Resources.WarningCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				// snapshotPercentAfter is an enum cast to int for the hardware call.
				if (scopeHardware != null)
				{
					if (openStatus == OpenStatus.Open)
					{
						// Stop the recording, start the manual Save
						scopeHardware.StartManualShapshot((int) snapshotPercentAfter);

						// Pop up manual snapshot instructions
						snapshotMsgBox = new SnapshotMessageBox();
						// Stored in the field before showing, so ScopeHardware_OnEndManualSnapshot
						// can reach the visible dialog.
						DialogResult result = snapshotMsgBox.Show(null,
																  Resources.CollectingSnapshotDataMessage,
																  Resources.CollectingSnapshotDataTitle,
																  MessageBoxButtons.OK,
																  MessageBoxIcon.Asterisk);
						// Snapshot is complete, stop the manual save
						if(result == DialogResult.OK)
						{
							// An OK on the first dialog ends the snapshot with false; any other
							// result leaves ending it to the hardware events.
							scopeHardware.EndManualShapshot(false);
						}
						
						// Pop up manual snapshot instructions
						result = snapshotMsgBox.Show(null,
													  Resources.CollectedSnapshotDataMessage,
													  Resources.CollectedSnapshotDataTitle,
													  MessageBoxButtons.OKCancel,
													  MessageBoxIcon.Asterisk);
						// Snapshot is accepted, tell UI to save and start recording
						if(result == DialogResult.OK)
						{
							if(OnSaveSnapshot != null)
								OnSaveSnapshot();
							// StartRecording only proceeds from Stopped, so it relies on recording
							// having already been stopped, as ScopeHardware_OnEndManualSnapshot
							// does.
							StartRecording();
						}
						// Cleared so later end events no longer reach a closed dialog.
						snapshotMsgBox = null;
					}
				}
			}
			catch (CommunicationException)
			{
				// Start a manual snapshot from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Aborting a snapshot just stops recording; the hardware end event is not involved.
		/// </summary>
		public void AbortManualSnapshot()
		{
			try
			{
				StopRecording();
			}
			catch (CommunicationException)
			{
				// Abort a manual snapshot from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Resets the hardware read position to the start; data sources without hardware are left
		/// unchanged.
		/// </summary>
		public void Clear()
		{
			try
			{
				if (scopeHardware != null)
				{
					scopeHardware.BufferPosition = new BufferPosition(0);
				}
			}
			catch (CommunicationException)
			{
				// Clear from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Hardware buffer when hardware exists, otherwise the data source's; with both unset this
		/// throws a null reference.
		/// </summary>
		public BufferPosition BufferSize
		{
			get
			{
				if (scopeHardware != null)
				{
					return scopeHardware.BufferSize;
				}
				return scopeData.BufferSize;
			}
		}

		public BufferPosition FrameSize
		{
			get
			{
				if (scopeHardware != null)
				{
					return scopeHardware.FrameSize;
				}
				return scopeData.FrameSize;
			}
		}

		public BufferPosition CurrentBufferPosition
		{
			get
			{
				if (scopeHardware != null)
				{
					return scopeHardware.BufferPosition;
				}
				return scopeData.BufferPosition;
			}
		}

		/// <summary>
		/// Shows the frame at bufferPosition. Ignored while recording. From hardware it needs a
		/// listener, ownership, captured data and a position in range; from the data source only
		/// the range is checked. Example: buffer size 100 accepts positions 0 to 99, so 100 is
		/// ignored.
		/// </summary>
		public void RequestWaveform(BufferPosition bufferPosition)
		{
			try
			{
			    if (playbackState == PlaybackState.Recording)
                {
                    return;
            	}

				if (scopeHardware != null)
				{
					// The range is exclusive at the top: valid positions run from 0 to BufferSize
					// - 1.
					if ((OnBusinessWaveformDataUpdate != null) &&
						(openStatus == OpenStatus.Open) &&
						(hardwareHasData == true) &&
						(scopeHardware != null) &&
						(bufferPosition.Value >= 0) &&
						(bufferPosition.Value < scopeHardware.BufferSize.Value))
					{
						// The read position is moved first so GetWaveforms reads the requested
						// frame.
						scopeHardware.BufferPosition = bufferPosition;
						WaveformUpdateEventArgs eventArgs = new WaveformUpdateEventArgs();
                        eventArgs.Waveforms = scopeHardware.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default);

                        if (eventArgs.Waveforms != null)
                        {
                            OnBusinessWaveformDataUpdate(this, eventArgs);
                        }
					}
				}
				else
				{
					if ((bufferPosition.Value >= 0) &&
						(bufferPosition.Value < scopeData.BufferSize.Value))
					{
						scopeData.BufferPosition = bufferPosition;
						WaveformUpdateEventArgs eventArgs = new WaveformUpdateEventArgs();
                        eventArgs.Waveforms = scopeData.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default);

						if (eventArgs.Waveforms != null)
						{
							OnBusinessWaveformDataUpdate(this, eventArgs);
						}
					}
				}
			}
			catch (CommunicationException)
			{
				// Request waveform data from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		public void RequestZoomWaveform(BufferPosition zoomBufferPosition)
		{
		}
        
		/// <summary>
		/// Signals that the UI finished drawing so the thread for the current mode may send the
		/// next frame; recording uses the waveform thread, playing the play thread, and Stopped
		/// does nothing.
		/// </summary>
		public void RequestWaveformUpdate()
		{
			try
			{
				if (playbackState == PlaybackState.Recording)
				{
					if (waveformUpdateThread != null)
						waveformUpdateThread.ReadyForUpdate();
				}
				else if (playbackState == PlaybackState.Playing)
				{
					if (playUpdateThread != null)
						playUpdateThread.ReadyForUpdate();
				}
			}
			catch (CommunicationException)
			{
				// Request waveform update from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		public void RequestDigitalUpdate()
		{
			try
			{
				if (playbackState == PlaybackState.Recording)
				{
					if (digitalUpdateThread != null)
						digitalUpdateThread.ReadyForUpdate();
				}
			}
			catch (CommunicationException)
			{
				// Request digital update from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		public void RequestRpmUpdate()
		{
			try
			{
				if (playbackState == PlaybackState.Recording)
				{
					if (rpmUpdateThread != null)
						rpmUpdateThread.ReadyForUpdate();
				}
			}
			catch (CommunicationException)
			{
				// Request RPM update from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		public void RequestIgnitionUpdate()
		{
		}

		/// <summary>
		/// Buffer updates are paced the same way, only while recording.
		/// </summary>
		public void RequestBufferUpdate()
		{
			try
			{
				if (playbackState == PlaybackState.Recording)
				{
					if (bufferUpdateThread != null)
						bufferUpdateThread.ReadyForUpdate();
				}
			}
			catch (CommunicationException)
			{
				// Request scope setting from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Applies a new zoom factor on a copy of the settings, announces it, commits it, then
		/// redraws the frame at bufferPosition. Unlike Set* methods there is no rollback event if a
		/// listener throws; the exception is logged and the old settings stay.
		/// </summary>
		public void Zoom(ZoomFactor zoomFactor, BufferPosition bufferPosition)
		{
			try
			{
				ScopeSettings newScopeSettings = new ScopeSettings(ScopeSettings);

				newScopeSettings.ZoomFactor.Value = zoomFactor.Value;
				
				if (OnScopeSettingsChangeEvent != null)
						{
                        bool scopeHardwareAttached = openStatus == OpenStatus.Open ? false : true;
                        ScopeSettingsChangeEventArgs eventArgs = new ScopeSettingsChangeEventArgs(scopeHardwareAttached, newScopeSettings, ScopeSettings);
                        OnScopeSettingsChangeEvent(this, eventArgs);
                    }

				// The commit happens after listeners were notified, so
				// ScopeBusiness_OnScopeSettingsChangeEvent has already updated the play thread.
				ScopeSettings = newScopeSettings;
				
				// RequestWaveform ignores the call while recording, so zoom only redraws stored
				// data.
				RequestWaveform(bufferPosition);
			}
			catch (CommunicationException)
			{
				// Request waveform data from a business standpoint
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Key/value settings are applied by a component-test helper that receives this object and
		/// the hardware type; scopeHardware must not be null.
		/// </summary>
		public void LoadSettings(Dictionary<string, string> settings)
		{
			ApplyComponentTestScopeSettings c = new ApplyComponentTestScopeSettings();
			if(c != null)
			{
				c.Apply(this, settings, scopeHardware.ScopeHardwareType);
			}
		}

		/// <summary>
		/// Applies an ordered list of settings. Strings name menu preset files, and the other
		/// entries are a scope type, a probe type, a scale, a sweep or an array of enabled flags,
		/// each applied to the current trace through the Set* methods. Any other type throws. The
		/// order matters because probe and scope type entries change what later entries refer to.
		/// </summary>
		public void LoadSettings(object[] settings)
		{

			if(settings != null)
			{
				bool recordingOrPlaying = false;
				
				// Stops an active recording or playback first, so settings are not changed under a
				// running source.
				if(playbackState == PlaybackState.Recording)
				{
					StopRecording();
					recordingOrPlaying = true;
				}
				
				if(playbackState == PlaybackState.Playing)
				{
					StopPlaying();
					recordingOrPlaying = true;
				}

				// A null waveform set tells the view to clear the frame that was shown before the
				// settings changed.
				if(recordingOrPlaying && OnBusinessWaveformDataUpdate != null)
				{
					WaveformUpdateEventArgs eventArgs = new WaveformUpdateEventArgs();
					eventArgs.Waveforms = null;
					OnBusinessWaveformDataUpdate(this, eventArgs);
				}

				// Probe, scale and enabled entries apply to this trace; it starts at trace 1 and
				// switches to trace 4 only for ohms in the graphing meter.
				TraceId traceId = new TraceId(1);
				useDefaultFilename = false;
				// Entries here count as factory presets, which enables preset saving in Stop and
				// global ignition updates.
				isFactoryMenuPreset = true;
				
				// Entries are processed in order, so a scope type entry should precede the probe
				// and scale entries that depend on it.
				foreach(object setting in settings)
				{
					if(setting is String)
					{
						try
						{
							// Preset path is the preset directory, the given name and the
							// hardware-specific extension. Example: name "X" with OBDELIA_M2
							// hardware gives "...\\ScopeMenuPresets\\X.v2c".
							string tempPath = GetScopeMenuPresetDirectory();
							string fileName = (string)setting;
							string fileExtension = GetFileExtension();
							
							string tempfilename = tempPath + "\\" + fileName + fileExtension;
							
							// Remembered for Stop, which passes it when naming the preset file to
							// save.
							useDefaultFilename = ScopeFileName.IsFilenameDefault(fileName);
							
							if (File.Exists(tempfilename))
							{
								bool success = OpenFiles(tempfilename, isFactoryMenuPreset);
								if (success)
								{
									// After a successful load the rest of the list is skipped
									// unless the hardware is LSPI, M4 or M5, the scope type is
									// GraphingMeter and the loaded settings have other than four
									// traces; only that case keeps applying the remaining entries.
									// Example: LSPI graphing meter with two traces continues, with
									// four traces it stops.
									if(!isFactoryMenuPreset ||
									   (ScopeSettings.ScopeHardwareType != ScopeHardwareType.ScopeHardwareType_LSPI &&
									    ScopeSettings.ScopeHardwareType != ScopeHardwareType.ScopeHardwareType_M4 &&
									    ScopeSettings.ScopeHardwareType != ScopeHardwareType.ScopeHardwareType_M5) ||
									   (ScopeSettings.ScopeType != ScopeType.ScopeType_GraphingMeter ||
									    ScopeSettings.Traces.Count == 4))
									{
										break;
									}
								}
							}
						}
						catch (Exception)
						{
							// Most likely file doesn't exist
						}
					}
					else if(setting is ScopeType)
					{
						// Replaces the settings with fresh ones for this scope type, built from
						// the hardware and global configuration; no change event is raised until
						// the end of this method.
						ScopeType scopeType = (ScopeType) setting;
						ScopeSettings = CreateScopeSettings(scopeType);
					}
					else if(setting is TraceProbe.TraceProbeType)
					{
						TraceProbe.TraceProbeType traceProbeType = (TraceProbe.TraceProbeType) setting;
						// In the graphing meter the ohms probe belongs on trace 4, and later scale
						// entries then go to trace 4 too.
						if((ScopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter) &&
						   traceProbeType == TraceProbe.TraceProbeType.PROBE_OHMS)
						{
						   traceId = new TraceId(4);
						}
						// The probe is looked up in the current settings' probe catalogue so the
						// applied object belongs to these settings.
						SetTraceProbe(traceId, ScopeSettings.Probes[traceProbeType]);
					}
					else if(setting is TraceScale)
					{
						// Ohms and mF scales on the digital meter switch to auto scale instead of
						// a fixed scale.
						if(((TraceScale)setting).Unit == TraceScale.Units.Ohms ||
						   ((TraceScale)setting).Unit == TraceScale.Units.mF)
						{
							if(ScopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter)
							{
								SetTraceAutoScale(traceId);
								continue;
							}
						}
						// Pressure, Vacuum, Temperature Instrument needs to convert scale from raw voltage to Psi / bar / kpa / kgcm2 or inHg / kpa / mmHg or ...
						TraceProbe traceProbe = ScopeSettings.Traces[traceId].Probe;
						// Pressure, vacuum and temperature probes store scales in user units, so
						// the given full-scale value is converted into the units chosen in the
						// settings before lookup.
						if( traceProbe.IsPressureProbe(traceProbe.Type)
							|| traceProbe.IsVacuumProbe(traceProbe.Type)
							|| traceProbe.IsTemperatureProbe(traceProbe.Type))
						{
							ComponentTestScopeSettingsConverter scopeSettingsConveter = new ComponentTestScopeSettingsConverter();
							// Stays psi when the probe type or configured unit matches no case
							// below.
							TraceScale.Units converToUnit = TraceScale.Units.psi;
							
							switch(traceProbe.Type)
							{
								case TraceProbe.TraceProbeType.PROBE_PRESSURE_100:
								case TraceProbe.TraceProbeType.PROBE_PRESSURE_500:
								case TraceProbe.TraceProbeType.PROBE_PRESSURE_5000:
								case TraceProbe.TraceProbeType.PROBE_MT5030_PRESSURE:
								    switch(ScopeSettings.PressureUnits)
								    {
									    case PressureUnits.bar:
									    	converToUnit = TraceScale.Units.bar;
									    	break;
									    case PressureUnits.kgcm2:
									    	converToUnit = TraceScale.Units.kgcm2;
									    	break;
									    case PressureUnits.kPa:
									    	converToUnit = TraceScale.Units.kPa;
								    		break;
									    case PressureUnits.psi:
									    	converToUnit = TraceScale.Units.psi;
								    		break;
								    	default:
								    		break;
								    }
								    break;
								case TraceProbe.TraceProbeType.PROBE_VACUUM_100:
								case TraceProbe.TraceProbeType.PROBE_MT5030_VACUUM:
								    switch(ScopeSettings.VacuumUnits)
								    {
									    case VacuumUnits.inHg:
									    	converToUnit = TraceScale.Units.inHg;
										    break;
									    case VacuumUnits.kPa:
									    	converToUnit = TraceScale.Units.kPa;
									    	break;
									    case VacuumUnits.mmHg:
									    	converToUnit = TraceScale.Units.mmHg;
								    		break;
								    	default:
								    		break;
								    }
								    break;
								case TraceProbe.TraceProbeType.PROBE_EEDM506D_TEMPERATURE:
								    switch(ScopeSettings.TemperatureUnits)
								    {
									    case TemperatureUnits.degC:
									    	converToUnit = TraceScale.Units.degC;
									    	break;
									    case TemperatureUnits.degF:
									    	converToUnit = TraceScale.Units.degF;
								    		break;
								    	default:
								    		break;
								    }
								    break;
								default:
									break;
							}
							double psiValue = 
								scopeSettingsConveter.ConvertScaleValueToUserUnits(traceProbe.Type,
								                                                   ((TraceScale)setting).Unit,
								                                                   ((TraceScale)setting).FullScaleValue,
								                                                   converToUnit);
							// The converted value is used as a key into the probe's scales; a
							// value with no matching scale depends on the collection's indexer.
							SetTraceScale(traceId, traceProbe.Scales[psiValue]);
						}
						else
						{
							// Other probes find their scale by name.
							SetTraceScale(traceId, traceProbe.Scales[((TraceScale)setting).Name]);
						}
					}
					else if(setting is Sweep)
					{
						Sweep sweep = (Sweep) setting;
						// Time sweeps are matched by duration, ignition sweeps by name, and the
						// matched entry from the current settings is applied.
						if(!sweep.IsIgnitionSweep())
						{
							sweep = ScopeSettings.Sweeps[sweep.Seconds];
						}
						else
						{
							sweep = ScopeSettings.Sweeps[sweep.Name];
						}
						SetSweep(sweep);
					}
					else if(setting is TraceEnabled[])
					{
						TraceEnabled[] traceEnabled = (TraceEnabled[]) setting;
						
						// Array index lp maps to trace lp + 1, so index 0 is trace 1.
						for(int lp = 0; lp < traceEnabled.Length; ++lp)
						{
							// Special for Ignition waste spark
							if((ScopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && 
							   (ScopeSettings.Ignition.IgnitionType == Dortatro.Scope.Common.Library.Ignition.Type.WasteSpark) &&
							   (traceEnabled.Length == ScopeSettings.Traces.Count))
							{
								// For a waste-spark ignition scope with one flag per trace, each
								// trace keeps its current enabled state, leaving the trace layout
								// chosen by the ignition type in place.
								SetTraceEnabled(new TraceId(lp+1), ScopeSettings.Traces[lp].Enabled);
							}
							else
							{
								SetTraceEnabled(new TraceId(lp+1), traceEnabled[lp]);
							}
						}
					}
					else
					{
						// This exception is not caught inside the method, so one unknown entry
						// ends the whole load.
						throw new Exception("Invalid Setting Type");
					}
				}
			}
			// Runs even when settings is null, so ScopeSettings and the menu items must exist. The
			// digital meter has no frames to save, so the frame save items are disabled for it.
			if(ScopeSettings.ScopeType == ScopeType.ScopeType_DigitalMeter)
			{
				saveSingleFrameMenuItem.Enabled = false;
				saveAllFramesMenuItem.Enabled = false;
			}
			else
			{
				saveSingleFrameMenuItem.Enabled = true;
				saveAllFramesMenuItem.Enabled = true;
			}
			
			// A final announcement with the complete settings, since the scope type branch
			// assigned settings without raising an event.
			if(OnScopeSettingsChangeEvent != null)
				OnScopeSettingsChangeEvent(this, new ScopeSettingsChangeEventArgs(true, ScopeSettings, ScopeSettings));
		}

		/// <summary>
		/// Enables the Labscope menus, shows the ignition setup item only for LSPI, M4 or M5
		/// hardware, then starts recording; other instance types only start recording.
		/// </summary>
		public void Start()
		{
			if(instanceType == ScopeInstanceType.ScopeInstanceType_Labscope)
			{
				if (fileMenuItem != null)
					fileMenuItem.Enabled = true;
				if (setupMenuItem != null)
				{
					setupMenuItem.Enabled = true;

					if (scopeHardware != null)
					{
						// Only Labscope supports Inductive or Coil Wave Forms
						// TP=E does not
						if ((scopeHardware.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_LSPI) ||
						    (scopeHardware.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4) ||
						    (scopeHardware.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5))
						{
							setupMenuItem.DropDownItems.Add(ignitionSystemMenuItem);
						}
						else
						{
							setupMenuItem.DropDownItems.Remove(ignitionSystemMenuItem);
						}
					}
				}
			}
			// Recording is attempted for every instance type; StartRecording does nothing without
			// hardware or when not Stopped.
			StartRecording();
		}

		/// <summary>
		/// Stops recording and playback, then for a Labscope running a factory preset on real
		/// hardware saves the current configuration as the preset file for its hardware, scope
		/// type, probe and sweep, unless a settings restore completed. Finally the Labscope menus
		/// are disabled again.
		/// </summary>
		public void Stop()
		{
			// The flag is captured and cleared up front, so it applies to this one save only.
			bool _useDefaultFilename = useDefaultFilename;
			useDefaultFilename = false;
			
			StopRecording();
			StopPlaying();
			
			// Dereferences scopeHardware for Labscope factory presets, so hardware must be set in
			// that case.
			if(instanceType == ScopeInstanceType.ScopeInstanceType_Labscope &&
			   isFactoryMenuPreset && 
			   scopeHardware.ScopeHardwareType != ScopeHardwareType.ScopeHardwareType_Unknown &&
			   scopeHardware.ScopeHardwareType != ScopeHardwareType.ScopeHardwareType_NoHardware)
			{
				TraceProbe.TraceProbeType probeType = TraceProbe.TraceProbeType.PROBE_TEST_LEAD_VOLTS;
				TraceProbe.TraceProbeType ch1ProbeType = ScopeSettings.Traces[new TraceId(1)].Probe.Type;
					  
				// On M4 and M5 in graphing meter mode the file is named after channel 4's probe
				// only when the UI selected "Ohms" (case-insensitive) and channel 4 really holds
				// the ohms probe; every other case uses channel 1's probe.
				if(scopeHardware.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M4 ||
					scopeHardware.ScopeHardwareType == ScopeHardwareType.ScopeHardwareType_M5)
				{
					if(ScopeSettings.ScopeType == ScopeType.ScopeType_GraphingMeter)
					{
						TraceProbe.TraceProbeType ch4ProbeType = ScopeSettings.Traces[new TraceId(4)].Probe.Type;
						if(String.Compare(currentSelectedProbe, "Ohms", StringComparison.OrdinalIgnoreCase) == 0 &&
						   ch4ProbeType == TraceProbe.TraceProbeType.PROBE_OHMS)
						{
							probeType = ch4ProbeType;
						}
						else
						{
							probeType = ch1ProbeType;
						}
					}
					else
					{
						probeType = ch1ProbeType;	
					}
				}
				else
				{
					probeType = ch1ProbeType;
				}
				
				// If a settings restore completed, don't overwrite the preset
				if(scopeSettingsRestoreComplete == false)
				{
					// Name is built from the default-name flag, hardware type, scope type, chosen
					// probe and sweep; a null name means no preset is saved.
					string filename = ScopeFileName.DetermineFileName(_useDefaultFilename,
					                                                  scopeHardware.ScopeHardwareType,
					                                                  ScopeSettings.ScopeType,
					                                                  probeType,
					                                                  ScopeSettings.Sweep);
	
					if (filename != null)
					{
						// We don't want to ask the user if it is ok to override a file...
						// They won't know what file is being overriden
						try
						{
							string tempPath = GetScopeMenuPresetDirectory();
							string extension = GetFileExtension();
							
							// Make sure the scope menu preset directory exists
							Directory.CreateDirectory(tempPath);
							
							// Same path scheme as LoadSettings, so the saved preset is found again
							// by name.
							string tempfilename = tempPath + "\\" + filename + extension;
							// The old file is deleted before writing; File.Delete does not throw
							// for a missing file.
							File.Delete(tempfilename);
							SaveConfiguration(tempfilename, filename);
						}
						catch (Exception exception)
						{
							Logging.Error("Error Message: ", exception);
						}
					}
				}
			}
			
			if(instanceType == ScopeInstanceType.ScopeInstanceType_Labscope)
			{
				if (fileMenuItem != null)
					fileMenuItem.Enabled = false;
				if (setupMenuItem != null)
					setupMenuItem.Enabled = false;

			}
		}
		#endregion

		#region Public ScopeBusiness IScopeBusinessSettingsCommands

		/// <summary>
		/// Stores the probe name shown in the UI; Stop compares it with "Ohms" to choose the
		/// channel naming the preset.
		/// </summary>
		public void CurrentSelectedProbe(string currentSelectedProbe)
		{
			this.currentSelectedProbe = currentSelectedProbe;
		}

		/// <summary>
		/// The file extension depends on the hardware type. OBDELIA_M2 uses .v2c, and every other type,
		/// including unknown, uses .vsc. scopeHardware must be set.
		/// </summary>
		protected string GetFileExtension()
		{
			string extension = ".vsc";
			switch(scopeHardware.ScopeHardwareType)
			{
				case ScopeHardwareType.ScopeHardwareType_OBDELIA_M2:
					extension = ".v2c";
					break;
				case ScopeHardwareType.ScopeHardwareType_LSPI: 
				case ScopeHardwareType.ScopeHardwareType_M4:
				case ScopeHardwareType.ScopeHardwareType_M5:
					extension = ".vsc";
					break;
				case ScopeHardwareType.ScopeHardwareType_GEP_2channel:
				default:
					break;
			}
			return extension;
		}

		/// <summary>
		/// Shared by LoadSettings and Stop, so presets are read from and written to the same folder
		/// under the user's application data.
		/// </summary>
		protected string GetScopeMenuPresetDirectory()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Diagnostics\\ScopeMenuPresets");
		}

		/// <summary>
		/// Builds default settings for the scope type from the hardware with the globally
		/// configured units, then merges the global ignition settings as for a factory preset.
		/// Requires scopeHardware.
		/// </summary>
		protected ScopeSettings CreateScopeSettings(ScopeType scopeType)
		{
			IScopeConfiguration config = ScopeConfiguration.Instance;
			
			VacuumUnits vacuumUnits  = config.GetVacuumUnitsSettings();
            PressureUnits pressureUnits  = config.GetPressureUnitsSettings();
            TemperatureUnits temperatureUnits  = config.GetTemperatureUnitsSettings();
            
            ScopeSettings updatedScopeSettings = scopeHardware.CreateScopeSettings(scopeType,
					                                          pressureUnits, vacuumUnits, temperatureUnits);

			bool isFactoryMenuPreset = true;
			
            // The local flag is true here, so global ignition settings are always merged in this
            // path.
            return UpdateScopeSettingsWithGlobalSettings(updatedScopeSettings, isFactoryMenuPreset);
		}
		/// <summary>
		/// Handler for the restore service; marks that a restore happened so Stop skips writing the
		/// preset.
		/// </summary>
		private void ScopeSettingsRestoreComplete(object sender, EventArgs e)
		{
			scopeSettingsRestoreComplete = true;
		}

		public void StartTransaction()
		{
		}

		public void EndTransaction()
		{
		}

		/// <summary>
		/// Rebuilds settings only when none exist or the type differs; the field is written
		/// directly, so no change event is raised.
		/// </summary>
		public void SetScopeType(ScopeType scopeType)
		{
			if ((scopeSettings == null) ||
				(scopeSettings.ScopeType != scopeType))
			{
				scopeSettings = CreateScopeSettings(scopeType);
			}
		}

		/// <summary>
		/// Clears the min and max display by sending NaN values for every relevant trace, then asks
		/// the hardware to reset its own tracking. Ignition sweeps send trace 1, plus trace 2 for
		/// waste spark; other sweeps send one entry per enabled trace.
		/// </summary>
		public void ResetDigitalMinMax()
		{
			if(ScopeSettings.Sweep.IsIgnitionSweep())
			{
				if (OnBusinessIgnitionDigitalDataUpdate != null)
				{
					IgnitionDigitalUpdateEventArgs eventArgs = new IgnitionDigitalUpdateEventArgs();
					eventArgs.IgnitionDigitalValueList = new IgnitionDigitalValueList();
					eventArgs.IgnitionDigitalValueList.Add(
									new IgnitionDigitalValue(
									new TraceId(1),
									float.NaN, float.NaN, float.NaN, 2,
									float.NaN, float.NaN, float.NaN, 2,
									float.NaN, float.NaN, float.NaN, 2));

					// Waste spark uses a second trace, so it needs its own cleared entry.
					if(ScopeSettings.Ignition.IgnitionType == Dortatro.Scope.Common.Library.Ignition.Type.WasteSpark)
					{
						eventArgs.IgnitionDigitalValueList.Add(
									new IgnitionDigitalValue(
									new TraceId(2),
									float.NaN, float.NaN, float.NaN, 2,
									float.NaN, float.NaN, float.NaN, 2,
									float.NaN, float.NaN, float.NaN, 2));
					}
					OnBusinessIgnitionDigitalDataUpdate(this, eventArgs);
				}
			}
			else
			{
				if (OnBusinessDigitalDataUpdate != null)
				{
					DigitalUpdateEventArgs eventArgs = new DigitalUpdateEventArgs();
					eventArgs.DigitalValueList = new DigitalValueList();
					foreach (TraceId traceId in ScopeSettings.Traces.TraceIdsEnabled)
					{
						
						DigitalValue digitalValue = new DigitalValue(traceId, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, 2);
						
						eventArgs.DigitalValueList.Add(digitalValue);
					}
					OnBusinessDigitalDataUpdate(this, eventArgs);
				}
			}
			// The hardware reset runs even when no UI listener is attached.
			if (scopeHardware != null)
			{
				scopeHardware.ResetDigitalMinMaxValues();
			}
		}

		/// <summary>
		/// All Set* methods below follow one pattern: skip if the value is unchanged, otherwise
		/// StartChange copies the settings, Execute modifies the copy and runs the chain, EndChange
		/// announces and commits. Any exception is logged and AbortChange re-announces the previous
		/// settings.
		/// </summary>
		public void SetTraceEnabled(TraceId id, TraceEnabled enabled)
		{
			if (enabled.Value !=ScopeSettings.Traces[id].Enabled.Value)
			{
				ScopeSettingsChangeEventArgs eventArgs = null;
				try
				{
					StartChange(id, ref eventArgs);
					changeTraceEnabled.Execute(enabled, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTraceInverted(TraceId id, TraceInverted inverted)
		{
			if (inverted.Value != ScopeSettings.Traces[id].Inverted.Value)
			{
				ScopeSettingsChangeEventArgs eventArgs = null;
				try
				{
					StartChange(id, ref eventArgs);
					changeTraceInverted.Execute(inverted, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTraceCoupling(TraceId id, TraceCoupling coupling)
		{
			if (coupling.Value != ScopeSettings.Traces[id].Coupling.Value)
			{
				ScopeSettingsChangeEventArgs eventArgs = null;
				try
				{
					StartChange(id, ref eventArgs);
					changeTraceCoupling.Execute(coupling, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTraceFilter(TraceId id, TraceFilter filter)
		{
			if (filter.Value !=ScopeSettings.Traces[id].Filter.Value)
			{
				ScopeSettingsChangeEventArgs eventArgs = null;
				try
				{
					StartChange(id, ref eventArgs);
					changeTraceFilter.Execute(filter, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTracePeakDetect(TraceId id, TracePeakDetect peakDetect)
		{
			if (peakDetect.Value != ScopeSettings.Traces[id].PeakDetect.Value)
			{
				ScopeSettingsChangeEventArgs eventArgs = null;
				try
				{
					StartChange(id, ref eventArgs);
					changeTracePeakDetect.Execute(peakDetect, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		/// <summary>
		/// Probes are compared by name. After a committed probe change, calibration runs when the
		/// trace supports it, since the new probe may need it.
		/// </summary>
		public void SetTraceProbe(TraceId id, TraceProbe probe)
		{
			if (probe.Name != ScopeSettings.Traces[id].Probe.Name)
			{
				ScopeSettingsChangeEventArgs eventArgs = null;
				try
				{
					StartChange(id, ref eventArgs);
					changeTraceProbe.Execute(probe, eventArgs);
					EndChange(ref eventArgs);
					// Reads the committed settings, so the check sees the newly chosen probe.
					if (ScopeSettings.Traces[id].IsSupportedCalibrate)
					{
						PerformTraceCalibration(id);
					}
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		/// <summary>
		/// Skips a scale with the same full-scale value unless auto scale is active, so choosing a
		/// fixed scale while auto scaling switches auto scale off even when the value matches.
		/// </summary>
		public void SetTraceScale(TraceId id, TraceScale scale)
		{
			Trace trace = ScopeSettings.Traces[id];
			if (trace != null && scale != null)
			{
				// Allow them to redo the same scale if it is auto scale selected
				if (scale.FullScaleValue != trace.Scale.FullScaleValue || trace.Probe.Scales.IsAutoScaleSelected == true)
				{
					SetTraceScale(id, scale, false);
				}
			}
		}

		/// <summary>
		/// Enables auto scale by reapplying the current scale with the auto flag; does nothing when
		/// auto scale is already on.
		/// </summary>
		public void SetTraceAutoScale(TraceId id)
		{
			// Only apply auto scale if we don't have an AutoScale
			if (!ScopeSettings.Traces[id].Probe.Scales.IsAutoScaleSelected)
			{
				TraceScale scale = ScopeSettings.Traces[id].Scale;
				SetTraceScale(id, scale, true);
			}
		}

		/// <summary>
		/// Shared by the manual and auto scale paths; the flag tells the change object whether auto
		/// scale stays selected.
		/// </summary>
		protected void SetTraceScale(TraceId id, TraceScale scale, bool autoScale)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;
			try
			{
				StartChange(id, ref eventArgs);
				changeTraceScale.Execute(scale, autoScale, eventArgs);
				EndChange(ref eventArgs);
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
				AbortChange(ref eventArgs);
			}
		}

		public void SetTracePosition(TraceId id, TracePosition position)
		{
			if (position.Value != ScopeSettings.Traces[id].Position.Value)
			{
				ScopeSettingsChangeEventArgs eventArgs = null;
				try
				{
					StartChange(id, ref eventArgs);
					changeTracePosition.Execute(position, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTraceRasterSpacing(TraceId id, TraceRasterSpacing rasterSpacing)
		{
			if (rasterSpacing.Value != ScopeSettings.Traces[id].RasterSpacing.Value)
			{
				ScopeSettingsChangeEventArgs eventArgs = null;
				try
				{
					StartChange(id, ref eventArgs);
					changeTraceRasterSpacing.Execute(rasterSpacing, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		/// <summary>
		/// Injector pulse-width traces keep their level in ThresholdValue2, all others in
		/// ThresholdValue1, so the slope change reuses the level from the right slot.
		/// </summary>
		public void SetTraceThresholdSlope(TraceId id, ThresholdSlope thresholdSlope)
		{
			if(scopeSettings.Traces[id].Probe.Type == TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH)
			{
				SetTraceThreshold(id, scopeSettings.Traces[id].ThresholdValue2, thresholdSlope);
			}
			else
			{
				SetTraceThreshold(id, scopeSettings.Traces[id].ThresholdValue1, thresholdSlope);
			}
			
		}

		public void SetTraceThresholdLevel(TraceId id, ThresholdValue thresholdValue)
		{
			SetTraceThreshold(id, thresholdValue, scopeSettings.Traces[id].ThresholdSlope);
		}

		/// <summary>
		/// Writes both threshold slots. For injector pulse width the first slot is fixed at 5.00
		/// and the given level goes into the second; for every other probe the given level goes
		/// first and the second is 0.00.
		/// </summary>
		public void SetTraceThreshold(TraceId id, ThresholdValue thresholdValue, ThresholdSlope thresholdSlope)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;
			try
			{
				StartChange(id, ref eventArgs);
				// The probe is read from the copy being changed, which matches the committed
				// settings at this point.
				Trace trace = eventArgs.NewScopeSettings.Traces[id];
				if(trace != null)
				{
					if(trace.Probe.Type == TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH)
					{
						changeTraceThreshold.Execute(new ThresholdValue(5.00f) ,thresholdValue, thresholdSlope, eventArgs);
					}
					else
					{
						changeTraceThreshold.Execute(thresholdValue, new ThresholdValue(0.00f) ,thresholdSlope, eventArgs);
					}	
				}
				EndChange(ref eventArgs);
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
				AbortChange(ref eventArgs);
			}
		}

		/// <summary>
		/// The hardware computes both threshold values and the slope for the trace, which are then
		/// applied as one change.
		/// </summary>
		public void PerformAutoThreshold(TraceId id)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;
			try
			{
				StartChange(id, ref eventArgs);
				ThresholdValue thresholdValue;
				ThresholdValue thresholdValue2;
				ThresholdSlope thresholdSlope;
				
				scopeHardware.DoAutomaticThreshold(id, out thresholdValue, out thresholdValue2, out thresholdSlope);
				changeTraceThreshold.Execute(thresholdValue, thresholdValue2, thresholdSlope, eventArgs);
				EndChange(ref eventArgs);
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
				AbortChange(ref eventArgs);
			}
		}

		public void StartManualThreshold(TraceId id)
		{
			try
			{
				scopeHardware.StartManualThreshold(id);
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Only the hardware call is in the try. eventArgs stays null here, so AbortChange returns
		/// without raising an event.
		/// </summary>
		public void StopManualThreshold()
		{
			ScopeSettingsChangeEventArgs eventArgs = null;
			try
			{
				scopeHardware.StopManualThreshold();
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
				AbortChange(ref eventArgs);
			}
		}

		private AutoScaler autoScaler = new AutoScaler();

		/// <summary>
		/// Called with each digital reading. While recording with auto scale selected, the reading
		/// and its min and max are converted to the trace's units and the auto scaler may pick a
		/// new scale, applied with auto scale kept on.
		/// </summary>
		public void PerformAutoScale(TraceId id, DigitalValue digitalValue)
		{
			if (autoScaler != null)
			{
				Trace trace = ScopeSettings.Traces[id];
				if (trace != null)
				{
					if (trace.Probe.Scales.IsAutoScaleSelected)
					{
						// Make sure we are only running auto scale during recording, 
						// if we run it while playing it will end up running and overriding with the
						// user selected scaling.
						if (playbackState == PlaybackState.Recording)
						{
							TraceScale scale = trace.Scale;

							float value = scale.ConvertToUnits(digitalValue.Value);
							float min = scale.ConvertToUnits(digitalValue.Min);
							float max = scale.ConvertToUnits(digitalValue.Max);

							// The scaler replaces scale through ref only when it returns true.
							bool success = autoScaler.DetermineTraceScale(trace, value, min, max, ref scale);
							if (success)
							{
								SetTraceScale(trace.Id, scale, true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only while recording: shows a modeless message, asks the hardware for the best scale and
		/// the signal's min and max, applies the scale, then centres the signal vertically and, for
		/// the Labscope type, sets the trigger level to the signal's midpoint. The message closes
		/// afterwards, also after a logged exception.
		/// </summary>
		public void PerformTraceAutoFind(TraceId traceId)
		{
			if (playbackState == PlaybackState.Recording)
			{
				SnapshotMessageBox messageBox = new SnapshotMessageBox();
				messageBox.StartPosition = FormStartPosition.CenterScreen;
				messageBox.ShowModeless(null, Resources.MessagePerformingAutoFindScale, traceId.ToString(),
						           MessageBoxIcon.Asterisk);
				try
				{
					float min;
					float max;
					TraceScale scale = scopeHardware.FindBestScale(traceId, out min, out max);
					SetTraceScale(traceId, scale);
					// Infinite min or max means no usable signal range, so only the scale is
					// applied.
					if(!float.IsInfinity(min) && !float.IsInfinity(max))
					{
					    double span;
					    // Span covers the signal plus zero. Example: max 4, min -1 gives 4 - (-1)
					    // = 5; max -2, min -6 gives |min| = 6.
					    if (max >= 0d)
					    {
					        span = max - Math.Min(0f, min);
					    }
					    else
					    {
					        span = Math.Abs(min);
					    }
					    TracePosition postion;
					    // Centres the span within the full scale and offsets by a negative
					    // minimum. Example: full scale 10, span 5, min -1 gives (10 - 5) / 2 + 1 =
					    // 3.5, or 10 - 3.5 = 6.5 for an inverted trace.
					    double temp = (scale.FullScaleValue - span) / 2d - Math.Min(0f, min);
					    if (ScopeSettings.Traces[traceId].Inverted.Value)
					    {
					        postion = new TracePosition(scale.FullScaleValue - temp);
					    }
					    else
					    {
					        postion = new TracePosition(temp);
					    }
					    SetTracePosition(traceId, postion);
					}
					// Don't want to adjust the trigger for ignition sweeps
					if((!float.IsInfinity(min) && !float.IsInfinity(max)) && (ScopeSettings.ScopeType == ScopeType.ScopeType_LabScope))
					{
						// Need to save the current trigger and set the source to desired trace
						// (Basically do a set trigger source temporarily).
						Trigger currentTrigger = ScopeSettings.Triggers.SelectedTrigger;
						// Trigger level applies to the selected trigger, so the source is switched
						// to this trace, its level set, then the previous source restored.
						SetTriggerSource(ScopeSettings.Triggers[traceId].Source);
						// Midpoint of the range. Example: max 4, min -1 gives 1.5.
						TriggerLevel newTriggerLevel = new TriggerLevel((max + min) / 2);
						SetTriggerLevel(newTriggerLevel);
						SetTriggerSource(currentTrigger.Source);
					}
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
				}
				// Stop business logic
				messageBox.Close();
			}
		}

		/// <summary>
		/// Calibration runs only on hardware held by this instance; failures are logged.
		/// </summary>
		public void PerformTraceCalibration(TraceId traceId)
		{
			try
			{
				if (scopeHardware != null)
				{
					if (openStatus == OpenStatus.Open)
					{
						scopeHardware.ProbeCalibration(traceId);
					}
				}
			}
			catch (Exception exception)
			{
				Logging.Error("Error Message: ", exception);
			}
		}

		/// <summary>
		/// Applies a sweep through the chain, which reaches most trace, trigger and cursor
		/// settings. For an ignition scope that switched to a non-ignition sweep, the ignition
		/// readings are then cleared with NaN values for trace 1 and, for waste spark, trace 2.
		/// </summary>
		public void SetSweep(Sweep sweep)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			// Don't do anything if the sweeps are the same
			if (sweep != ScopeSettings.Sweep)
			{
				try
				{
					StartChange(ref eventArgs);
					changeSweep.Execute(sweep, eventArgs);
					EndChange(ref eventArgs);
					// Reads the copy that was just committed, since EndChange assigned it to
					// ScopeSettings.
					if((eventArgs.NewScopeSettings.ScopeType == ScopeType.ScopeType_IgnitionScope) && (!eventArgs.NewScopeSettings.Sweep.IsIgnitionSweep()))
					{
						if (OnBusinessIgnitionDigitalDataUpdate != null)
						{
							IgnitionDigitalUpdateEventArgs ignitionEventArgs = new IgnitionDigitalUpdateEventArgs();
							ignitionEventArgs.IgnitionDigitalValueList = new IgnitionDigitalValueList();
							ignitionEventArgs.IgnitionDigitalValueList.Add(
									new IgnitionDigitalValue(
									new TraceId(1),
									float.NaN, float.NaN, float.NaN, 2,
									float.NaN, float.NaN, float.NaN, 2,
									float.NaN, float.NaN, float.NaN, 2));
							
							if(ScopeSettings.Ignition.IgnitionType == Dortatro.Scope.Common.Library.Ignition.Type.WasteSpark)
							{
								ignitionEventArgs.IgnitionDigitalValueList.Add(
									new IgnitionDigitalValue(
									new TraceId(2),
									float.NaN, float.NaN, float.NaN, 2,
									float.NaN, float.NaN, float.NaN, 2,
									float.NaN, float.NaN, float.NaN, 2));
							}
							OnBusinessIgnitionDigitalDataUpdate(this, ignitionEventArgs);
						}
					}
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		/// <summary>
		/// Trigger settings are compared against and applied to the currently selected trigger.
		/// </summary>
		public void SetTriggerSource(TriggerSource source)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if (source.Value != ScopeSettings.Triggers.SelectedTrigger.Source.Value)
			{
				try
				{
					StartChange(ref eventArgs);
					changeTriggerSource.Execute(source, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTriggerMode(TriggerMode mode)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if (mode.Value != ScopeSettings.Triggers.SelectedTrigger.Mode.Value)
			{
				try
				{
					StartChange(ref eventArgs);
					changeTriggerMode.Execute(mode, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTriggerLevel(TriggerLevel level)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if(level.Value != ScopeSettings.Triggers.SelectedTrigger.Level.Value)
			{
				try
				{
					StartChange(ref eventArgs);
			
						changeTriggerLevel.Execute(level, eventArgs);

					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTriggerDelay(TriggerDelay delay)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;
			
			if (delay.Value != ScopeSettings.Triggers.SelectedTrigger.Delay.Value)
			{
				try
				{
					StartChange(ref eventArgs);
			
				changeTriggerDelay.Execute(delay, eventArgs);

					EndChange(ref eventArgs);
				}
				catch(Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}
		
		/// <summary>
		/// Updates level and delay in one change, so listeners get a single event; each part runs
		/// only if it differs from the selected trigger.
		/// </summary>
		public void SetTriggerLevelDelay(TriggerLevel level, TriggerDelay delay)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;
			bool changeLevel = !(level.Value == ScopeSettings.Triggers.SelectedTrigger.Level.Value);
			bool changeDelay = !(delay.Value == ScopeSettings.Triggers.SelectedTrigger.Delay.Value);
			
			if (changeLevel || changeDelay)
			{
				try
				{
					StartChange(ref eventArgs);

					if (changeLevel)
					{
						changeTriggerLevel.Execute(level, eventArgs);
					}

					if (changeDelay)
					{
						changeTriggerDelay.Execute(delay, eventArgs);
					}

					EndChange(ref eventArgs);
				}
				catch(Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTriggerSlope(TriggerSlope slope)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if (slope.Value != ScopeSettings.Triggers.SelectedTrigger.Slope.Value)
			{
				try
				{
					StartChange(ref eventArgs);
					changeTriggerSlope.Execute(slope, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTriggerCylinderNumber(TriggerCylinder cylinderNumber)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if (cylinderNumber.Value != ScopeSettings.Triggers.SelectedTrigger.CylinderNumber.Value)
			{
				try
				{
					StartChange(ref eventArgs);
					changeTriggerCylinderNumber.Execute(cylinderNumber, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetCursorEnabled(CursorEnabled enabled)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			// Enabling compares against the state of all cursors together, not a single cursor.
			if (enabled.Value != ScopeSettings.Cursors.AllEnabled.Value)
			{
				try
				{
					StartChange(ref eventArgs);
					changeCursorEnabled.Execute(enabled, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetCursorPosition(CursorId id, CursorPosition position)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if (position.Value != ScopeSettings.Cursors[id].Position.Value)
			{
				try
				{
					StartChange(id, ref eventArgs);
					changeCursorPosition.Execute(position, eventArgs);
					EndChange(ref eventArgs);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		/// <summary>
		/// Ignition setters share one addition: for factory presets, the committed ignition
		/// settings are also stored globally so new presets pick them up.
		/// </summary>
		public void SetIgnitionType(Ignition.Type type)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if(type != ScopeSettings.Ignition.IgnitionType)
			{
				try
				{
					StartChange(ref eventArgs);
					changeIgnitionType.Execute(type, eventArgs);
					EndChange(ref eventArgs);
					
					if(isFactoryMenuPreset)
					{
						ScopeConfiguration.Instance.SetIgnitionSettings(ScopeSettings.Ignition);
					}
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetIgnitionNumberOfCylinders(uint numberOfCylinders)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if(numberOfCylinders != ScopeSettings.Ignition.NumberOfCylinders)
			{
				try
				{
					StartChange(ref eventArgs);
					changeIgnitionNumberOfCylinders.Execute(numberOfCylinders, eventArgs);
					EndChange(ref eventArgs);
					
					if(isFactoryMenuPreset)
					{
						ScopeConfiguration.Instance.SetIgnitionSettings(ScopeSettings.Ignition);
					}
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetIgnitionFiringOrder(string firingOrder)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if(firingOrder != ScopeSettings.Ignition.FiringOrder)
			{
				try
				{
					StartChange(ref eventArgs);
					changeIgnitionFiringOrder.Execute(firingOrder, eventArgs);
					EndChange(ref eventArgs);

					if(isFactoryMenuPreset)
					{
						ScopeConfiguration.Instance.SetIgnitionSettings(ScopeSettings.Ignition);
					}
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetIgnitionPolarity(string polarity)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if(polarity != ScopeSettings.Ignition.Polarity)
			{
				try
				{
					StartChange(ref eventArgs);
					changeIgnitionPolarity.Execute(polarity, eventArgs);
					EndChange(ref eventArgs);
					
					if(isFactoryMenuPreset)
					{
						ScopeConfiguration.Instance.SetIgnitionSettings(ScopeSettings.Ignition);
					}
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetIgnitionNumberOneTrigger(Ignition.Number1Trigger number1Trigger)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if(number1Trigger != ScopeSettings.Ignition.NumberOneTrigger)
			{
				try
				{
					StartChange(ref eventArgs);
					changeIgnitionNumberOneTrigger.Execute(number1Trigger, eventArgs);
					EndChange(ref eventArgs);
					
					if(isFactoryMenuPreset)
					{
						ScopeConfiguration.Instance.SetIgnitionSettings(ScopeSettings.Ignition);
					}
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetIgnitionRPMFactor(Ignition.RPM_Factor rpmFactor)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if(rpmFactor != ScopeSettings.Ignition.RPMFactor)
			{
				try
				{
					StartChange(ref eventArgs);
					changeIgnitionRPMFactor.Execute(rpmFactor, eventArgs);
					EndChange(ref eventArgs);
					
					if (isFactoryMenuPreset)
					{
						ScopeConfiguration.Instance.SetIgnitionSettings(ScopeSettings.Ignition);
					}
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetIgnitionEngineStroke(Ignition.Engine_Stroke engineStroke)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if(engineStroke != ScopeSettings.Ignition.EngineStroke)
			{
				try
				{
					StartChange(ref eventArgs);
					changeIgnitionEngineStroke.Execute(engineStroke, eventArgs);
					EndChange(ref eventArgs);
					
					if(isFactoryMenuPreset)
					{
						ScopeConfiguration.Instance.SetIgnitionSettings(ScopeSettings.Ignition);
					}
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		/// <summary>
		/// Unit setters always store the new unit globally, factory preset or not, and only after
		/// the change committed.
		/// </summary>
		public void SetPressureUnits(PressureUnits pressureUnits)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if (pressureUnits != ScopeSettings.PressureUnits)
			{
				try
				{
					StartChange(ref eventArgs);
					changePressureUnits.Execute(pressureUnits, eventArgs);
					EndChange(ref eventArgs);

					ScopeConfiguration.Instance.SetPressureUnitsSetting(pressureUnits);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetVacuumUnits(VacuumUnits vacuumUnits)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if (vacuumUnits != ScopeSettings.VacuumUnits)
			{
				try
				{
					StartChange(ref eventArgs);
					changeVacuumUnits.Execute(vacuumUnits, eventArgs);
					EndChange(ref eventArgs);

					ScopeConfiguration.Instance.SetVacuumUnitsSetting(vacuumUnits);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		public void SetTemperatureUnits(TemperatureUnits temperatureUnits)
		{
			ScopeSettingsChangeEventArgs eventArgs = null;

			if (temperatureUnits != ScopeSettings.TemperatureUnits)
			{
				try
				{
					StartChange(ref eventArgs);
					changeTemperatureUnits.Execute(temperatureUnits, eventArgs);
					EndChange(ref eventArgs);

					ScopeConfiguration.Instance.SetTemperatureUnitsSetting(temperatureUnits);
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);
					AbortChange(ref eventArgs);
				}
			}
		}

		#endregion

		/// <summary>
		/// The setter also persists the value, so it survives into the next Initialize.
		/// </summary>
		public SnapshotPercentAfter SnapshotPercentAfter
		{
			get
			{
				return snapshotPercentAfter;
			}
			set
			{
				snapshotPercentAfter = value;
				ScopeConfiguration.Instance.SetSnapshotSetting(value);
			}
		}

		/// <summary>
		/// Builds change arguments holding a copy of the current settings as new and the current
		/// object as previous. Set* methods must call one of these overloads before Execute; if the
		/// copy throws, eventArgs stays null and AbortChange does nothing.
		/// </summary>
		public void StartChange(ref ScopeSettingsChangeEventArgs eventArgs)
		{
			ScopeSettings newScopeSettings = new ScopeSettings(ScopeSettings);

			if (newScopeSettings != null)
			{
				bool scopeHardwareAttached = openStatus == OpenStatus.Open ? false : true;
				
				eventArgs = new ScopeSettingsChangeEventArgs(scopeHardwareAttached,
				                                             newScopeSettings,
				                                             ScopeSettings);
			}
		}

		/// <summary>
		/// Same as above, also recording which trace the change targets.
		/// </summary>
		public void StartChange(TraceId traceId, ref ScopeSettingsChangeEventArgs eventArgs)
		{
			ScopeSettings newScopeSettings = new ScopeSettings(ScopeSettings);

			if (newScopeSettings != null)
			{
				bool scopeHardwareAttached = openStatus == OpenStatus.Open ? false : true;
				
				eventArgs = new ScopeSettingsChangeEventArgs(
					scopeHardwareAttached,
					newScopeSettings,
					ScopeSettings,
					traceId);
			}
		}

		/// <summary>
		/// Same again for a cursor-targeted change.
		/// </summary>
		public void StartChange(CursorId cursorId, ref ScopeSettingsChangeEventArgs eventArgs)
		{
			ScopeSettings newScopeSettings = new ScopeSettings(ScopeSettings);

			if (newScopeSettings != null)
			{
				bool scopeHardwareAttached = openStatus == OpenStatus.Open ? false : true;
				
				eventArgs = new ScopeSettingsChangeEventArgs(
					scopeHardwareAttached,
					newScopeSettings,
					ScopeSettings,
					cursorId);
			}
		}

		/// <summary>
		/// Commits a prepared change: sets attribute visibility on the new settings, announces
		/// them, then makes them current. A listener exception re-announces the previous settings
		/// and leaves them current; a communication exception leaves the settings uncommitted with
		/// no further event.
		/// </summary>
		public void EndChange(ref ScopeSettingsChangeEventArgs eventArgs)
		{
			if (eventArgs != null)
			{
				try
				{
					bool scopeHardwareAttached = false;
					// While recording the flag is false, otherwise true; unlike the other places,
					// this depends on playbackState rather than openStatus.
					if (playbackState == PlaybackState.Recording)
					{
						scopeHardwareAttached = false;
					}
					else
					{
						scopeHardwareAttached = true;
					}
					
					eventArgs.NewScopeSettings.SetAttibuteVisibility(scopeHardwareAttached);

					if (OnScopeSettingsChangeEvent != null)
					{
						OnScopeSettingsChangeEvent(this, eventArgs);
					}

					// Assigned only after listeners accepted the change, so a throwing listener
					// keeps the old settings.
					ScopeSettings = eventArgs.NewScopeSettings;
				}
				catch (CommunicationException)
				{
					// End change event from a business standpoint
				}
				catch (Exception exception)
				{
					Logging.Error("Error Message: ", exception);

					bool scopeHardwareAttached = openStatus == OpenStatus.Open ? false : true;
					ScopeSettingsChangeEventArgs tempEventArgs =
						new ScopeSettingsChangeEventArgs(scopeHardwareAttached, eventArgs.PreviousScopeSettings,
						                                 eventArgs.PreviousScopeSettings);
					if (OnScopeSettingsChangeEvent != null)
					{
						OnScopeSettingsChangeEvent(this, tempEventArgs);
					}
				}
			}
		}

		/// <summary>
		/// Tells listeners to return to the settings captured in StartChange; the current
		/// ScopeSettings are not touched, since an aborted change was never committed.
		/// </summary>
		public void AbortChange(ref ScopeSettingsChangeEventArgs eventArgs)
		{
			if (eventArgs == null)
			{
				return;
			}

			bool scopeHardwareAttached = openStatus == OpenStatus.Open ? false : true;
			
			ScopeSettingsChangeEventArgs tempEventArgs =
				new ScopeSettingsChangeEventArgs(scopeHardwareAttached,
				                                 eventArgs.PreviousScopeSettings,
				                                 eventArgs.PreviousScopeSettings);
			
			if (OnScopeSettingsChangeEvent != null)
			{
				OnScopeSettingsChangeEvent(this, tempEventArgs);
			}
		}
		#endregion
	}
}
