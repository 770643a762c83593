using System;

namespace CALVITRO.FIC.Lib.Basic.Classes
{
    /// <summary>
    /// class for working with statistic informations about
    /// some time spending proceed
    /// 
    /// such as Written in c# 2.0; FT/IFT etc.
    /// </summary>
    public abstract class ProceedStatistics : Statistics
    {
        private DateTime _StartTime;
        private DateTime _FinishTime;

        public DateTime StartTime
        {
            get { return _StartTime; }
            set { _StartTime = value; }
        }

        public DateTime FinishTime
        {
            get { return _FinishTime; }
            set { _FinishTime = value; }
        }

        /// <summary>
        /// the timespan proceed
        /// </summary>
        public TimeSpan RunTime
        {
            // RunTime stays zero until both times are set. This reflects DateTime.Now resolution
            // only.
            get { return FinishTime - StartTime; }
        }


        public ProceedStatistics(string description)
            : base(description) { }

        public ProceedStatistics(string description, DateTime startTime, DateTime finishTime)
            : base(description)
        {
            _StartTime = startTime;
            _FinishTime = finishTime;
        }
    }
}
