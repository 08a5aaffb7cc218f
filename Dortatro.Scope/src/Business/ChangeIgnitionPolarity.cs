/*
 * Keeps the ignition polarity text in the new settings. Execute stores a caller-supplied string
 * and raises OnIgnitionPolarityChangeEvent. The handler exposed through
 * IgnitionNumberOfCylindersChangeEvent instead rebuilds the string from the new cylinder count and
 * raises the same event, so a cylinder change chained into it regenerates the polarity pattern
 * before subscribers see it.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Business
{
    public class ChangeIgnitionPolarity
    {

        #region IGNITION_POLARITY_CHANGE_EVENT
        public event IgnitionPolarityChangeEvent OnIgnitionPolarityChangeEvent;
        #endregion

        #region Constructors
        public ChangeIgnitionPolarity()
        {
            ignitionNumberOfCylindersChangeEvent = new IgnitionNumberOfCylindersChangeEvent(OnIgnitionNumberOfCylindersChangeEvent);
        }
        #endregion
        #region Public Methods
        #region EXECUTE_CHANGE_IGNITION_POLARITY
        public bool Execute(string polarity, ScopeSettingsChangeEventArgs eventArgs)
        {
            bool retval = false;

            eventArgs.NewScopeSettings.Ignition.Polarity = polarity;
            retval = true;

            if (null != OnIgnitionPolarityChangeEvent)
            {
                OnIgnitionPolarityChangeEvent(this, eventArgs);
            }

            return retval;
        }
        #endregion
        #endregion
        #region IGNITION_NUMBER_OF_CYLINDERS_CHANGE_EVENT
        IgnitionNumberOfCylindersChangeEvent ignitionNumberOfCylindersChangeEvent;

        public IgnitionNumberOfCylindersChangeEvent IgnitionNumberOfCylindersChangeEvent
        {
            get { return ignitionNumberOfCylindersChangeEvent; }
        }

        private void OnIgnitionNumberOfCylindersChangeEvent(object changeNumberOfCylinders, ScopeSettingsChangeEventArgs eventArgs)
        {
            string newPolarity = string.Empty;
            bool pos = true;
            string previousPolarity = eventArgs.PreviousScopeSettings.Ignition.Polarity;

            // Only even counts get a pattern; an odd count clears the polarity to an empty string.
            if (0x00 == (eventArgs.NewScopeSettings.Ignition.NumberOfCylinders % 2))
            {
                // Alternates signs, each followed by a space: 4 cylinders give "+ - + - ", which
                // is trimmed below to "+ - + -".
                for (uint ii = 0; ii < eventArgs.NewScopeSettings.Ignition.NumberOfCylinders; ii++)
                {
                    if (pos)
                    {
                        newPolarity += "+ ";
                        pos = false;
                    }
                    else
                    {
                        newPolarity += "- ";
                        pos = true;
                    }
                }

                // Guards the trim, because a count of zero leaves the string empty.
                if (newPolarity.Length > 0)
                {
                    newPolarity = newPolarity.Substring(0, newPolarity.Length - 1);
                }
                // For multiples of four, the signs in the second half are inverted. Starting at
                // the index equal to the count lands on a sign character, because the count is
                // even and signs sit at even indices. Stepping by 2 skips the spaces. For 4
                // cylinders, "+ - + -" becomes "+ - - +".
                if (0x00 == (eventArgs.NewScopeSettings.Ignition.NumberOfCylinders % 4))
                {
                    char[] polarityChars = newPolarity.ToCharArray();

                    for (int i = (int)eventArgs.NewScopeSettings.Ignition.NumberOfCylinders; i < polarityChars.Length; i += 2)
                    {
                        if ('+' == polarityChars[i])
                        {
                            polarityChars[i] = '-';
                        }
                        else
                        {
                            polarityChars[i] = '+';
                        }
                    }
                    newPolarity = new string(polarityChars);
                }
                eventArgs.NewScopeSettings.Ignition.Polarity = newPolarity;
            }
            else
            {
                eventArgs.NewScopeSettings.Ignition.Polarity = string.Empty;
            }

            // Raised in both branches, including when the polarity was cleared.
            if (null != OnIgnitionPolarityChangeEvent)
            {
                OnIgnitionPolarityChangeEvent(this, eventArgs);
            }
        }
        #endregion
    }
}
