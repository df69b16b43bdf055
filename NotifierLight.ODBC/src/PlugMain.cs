/*
 * Polls an ODBC data source with a scalar SQL query and turns one light event on or off by
 * comparing the result with a configured number. The properties in the ODBC32Bit category hold the
 * settings. StartPlugin builds the connection string from DSN, so DSN must be set before it is
 * called. It then opens one connection and starts a timer that runs TimerTick at once and every 15
 * seconds. Each tick calls GetResult, parses the value with ConvertToDouble and sets IsOn by the
 * chosen operator. StopPlugin disposes the timer and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Data.Odbc;

namespace NotifierLight
{
    public class PlugMain : IEventPlugin
    {
        #region Option

        private string dSN = "";
        private string sQLQuery = "SELECT count(*) FROM Table";
        private double compareResult = 0;
        /// <summary>
        /// This is the single event that GetEvents yields, and the Odbc property reads and writes
        /// its light sequence.
        /// </summary>
        public Event odbc = new Event("ODBC");

        /// <summary>
        /// Higher and Lower include equality, so with CompareResult 10 a result of 10 lights under
        /// Is, Higher and Lower.
        /// </summary>
        public enum operate
        {
            Is = 0,
            IsNot = 1,
            Higher = 2,
            Lower = 3
        } ;
        [Category("ODBC32Bit")]
        public string DSN
        {
            get { return dSN; }
            set { dSN = value; }
        }

        [Category("ODBC32Bit")]
        public string SQLQuery
        {
            get { return sQLQuery; }
            set { sQLQuery = value; }
        }

        [Category("ODBC32Bit")]
        public double CompareResult
        {
            get { return compareResult; }
            set { compareResult = value; }
        }

        private operate OperateHelp;
        [Category("ODBC32Bit")]
        public operate Operate
        {
            get { return OperateHelp; }
            set { OperateHelp = value; }
        }
        [Category("ODBC32Bit")]
        public LightSequence Odbc
        {
            get
            {
                return odbc.Sequence;
            }
            set
            {
                odbc.Sequence = value;
            }
        }
        #endregion

        #region IEventPlugin Members

        public IEnumerable<Event> GetEvents()
        {
            yield return odbc;
        }

        /// <summary>
        /// Created in StartPlugin and shared by every tick; the timer runs TimerTick on thread pool
        /// threads.
        /// </summary>
        private System.Threading.Timer timer;
        private OdbcConnection connection;

        public void StartPlugin()
        {
            try
            {
                this.connection = new OdbcConnection("DSN=" + this.dSN);
                this.connection.Open();

                //Recurrence
                int dueTime = 0;
                // Milliseconds, so a dueTime of 0 runs the first tick immediately and later ticks
                // follow every 15 seconds.
                int period = 15000;

                this.timer = new Timer(new TimerCallback(this.TimerTick), null, dueTime, period);
            }
            catch (Exception ex)
            {
                // Without its connection the source never lights, so a data source that is set
                // but does not open is reported; a new source has none set yet.
                if (this.dSN != "")
                    System.Windows.Forms.MessageBox.Show("Could not open the ODBC data source " + this.dSN + ": " + ex.Message);
            }
        }
        public void StopPlugin()
        {
            if (this.timer != null) this.timer.Dispose();
            this.timer = null;
            if (this.connection != null) this.connection.Close();
        }
        #endregion

        public void TimerTick(object obj)
        {
            // An empty query leaves the light in whatever state the last tick set, and so does a
            // query that fails or gives no value.
            if (this.sQLQuery != "")
            {
                string result = GetResult();
                if (result == "")
                    return;
                switch (this.OperateHelp) {
                    case operate.Is:
                        // ConvertToDouble is called again in each branch, so an unparseable result
                        // compares as 0: with CompareResult 0 and Is, the text abc lights the
                        // event.
                        if (ConvertToDouble(result) == this.compareResult) {
                            odbc.IsOn = true;
                        } else {
                            odbc.IsOn = false;
                        }
                        break;
                    case operate.Higher:
                        if (ConvertToDouble(result) >= this.compareResult) {
                            odbc.IsOn = true;
                        } else {
                            odbc.IsOn = false;
                        }
                        break;
                    case operate.Lower:
                        if (ConvertToDouble(result) <= this.compareResult) {
                            odbc.IsOn = true;
                        } else {
                            odbc.IsOn = false;
                        }
                        break;
                    // Covers IsNot and any other numeric value cast to the enum, lighting when the
                    // parsed result differs from CompareResult.
                    default:
                        if (ConvertToDouble(result) != this.compareResult) {
                            odbc.IsOn = true;
                        } else {
                            odbc.IsOn = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Parsing uses the current culture. Unparseable text becomes 0.
        /// </summary>
        public double ConvertToDouble(string value)
        {
            try
            {
                return Convert.ToDouble(value);
            }
            catch
            {
                return 0;
            }
        }

        public string GetResult()
        {
            // The command is disposed in the finally block, but the shared connection stays open
            // for the next tick.
            OdbcCommand odbccmd = new OdbcCommand(this.sQLQuery);
            try
            {
                odbccmd.Connection = this.connection;
                // ExecuteScalar returns the first column of the first row. A database null becomes
                // an empty string through ToString, and no rows gives null, whose ToString throws.
                // Both cases, like any query error, yield an empty string, and the tick then
                // leaves the light unchanged.
                return odbccmd.ExecuteScalar().ToString();
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                odbccmd.Dispose();
            }
        }
    }
}
