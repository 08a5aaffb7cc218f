/*
 * Stores the requested vacuum units on the new settings without any check and raises
 * OnVacuumUnitsChangeEvent.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
	public class ChangeVacuumUnits
	{
		public event VacuumUnitsChangeEvent OnVacuumUnitsChangeEvent;

		/// <summary>
		/// Always returns true, since nothing here can reject the change.
		/// </summary>
		public bool Execute(VacuumUnits vacuumUnits, ScopeSettingsChangeEventArgs eventArgs)
		{
			bool changeIsMade = false;

			eventArgs.NewScopeSettings.VacuumUnits = vacuumUnits;
			changeIsMade = true;

			// notify all who care about a vacuum units changed
			if (OnVacuumUnitsChangeEvent != null)
			{
				OnVacuumUnitsChangeEvent(this, eventArgs);
			}

			return (changeIsMade);
		}
	}
}
