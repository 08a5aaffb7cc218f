using System.Windows.Forms;


namespace Dortatro.Scope.Common.Library
{
   /// <summary>
   /// Message box for Snapshot
   /// </summary>
   public class SnapshotMessageBox : ScopeMessageBox
   {
      /// <summary>
      /// Calls the message box close the instant the server notifies us that it is done
      /// </summary>
      public void SnapshotComplete()
      {
         if (this.InvokeRequired)
         {
            SnapshotCompleteCallback d = new SnapshotCompleteCallback(SnapshotComplete);
            this.Invoke(d);
         }
         else
         {
            try
            {
               // Setting DialogResult to Yes makes a ShowDialog caller see Yes, which tells a
               // completed snapshot apart from a user close.
               this.DialogResult = DialogResult.Yes;
               this.Close();
            }
            catch (System.Exception ex)
            {
               // Exceptions from closing are logged and not rethrown.
               Logging.Error("Error Message: ", ex);
            }
         }
      }

      /// <summary>
      /// Delegate to handle this close rerouting from different threads
      /// </summary>
      private delegate void SnapshotCompleteCallback();

   }
}
