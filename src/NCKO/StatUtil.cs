/*
 * Builds the one-table DataSets the service replies with, named OK or Error with a single row of
 * text, and writes exceptions to the event log.
 */
using System;
using System.Data;
using System.Diagnostics;

namespace NCKO
{
    public static class StatUtil
    {
        //reply to a request that succeeded
        public static DataSet OKDataset()
        {
            return MessageDataset("OK", "OK");
        }

        //reply that carries the exception's message back to the caller
        public static DataSet ErrorDataset(Exception ex)
        {
            return MessageDataset("Error", ex.Message);
        }

        public static void HandleException(Exception ex)
        {
            EventLog.WriteEntry("Application Error",
                            ex.Message + "\r\n" + ex.StackTrace, EventLogEntryType.Error);
        }

        /// <summary>
        /// The table name tells the caller the outcome, and the lone row holds the text in a column
        /// named message.
        /// </summary>
        private static DataSet MessageDataset(string tablename, string message)
        {
            DataSet ds = new DataSet();
            DataTable table = ds.Tables.Add(tablename);
            table.Columns.Add("message");
            table.Rows.Add(message);
            return ds;
        }
    }
}
