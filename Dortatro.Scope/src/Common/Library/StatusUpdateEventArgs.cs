/*
 * Carries a status kind and a message text from an event raiser to its handlers; both are fixed at
 * construction and exposed read-only.
 */
using System;
namespace Dortatro.Scope.Common.Library
{

   /// <summary>
   /// Class for passing an event an update for our advisor state component
   /// </summary>
   public class StatusUpdateEventArgs : EventArgs
   {
      public enum StatusType
      {
         Good,
         GeneralError,
         GettingWaveformCommunicationError,
         GettingDigitalValuesCommunicationError,
         GettingRpmValuesCommunicationError,
         GettingBufferCommunicationError
      }

      StatusType m_statusType;
      /// <summary>
      /// The constructor overwrites this empty default with text as passed, so Text is null when
      /// null is given.
      /// </summary>
      string m_text = "";

      public StatusUpdateEventArgs(StatusType statusType, string text)
      {
         m_statusType = statusType;
         m_text = text;
      }

      public StatusType Type
      {
         get { return m_statusType; }
      }

      public string Text
      {
         get { return m_text; }
      }
   }
}
