using System;
using CALVITRO.FIC.Lib.Basic.ArrayOps;

namespace CALVITRO.FIC.Lib.Basic.Classes
{
    /// <summary>
    /// statistic informations about the inverse statistics proceed (in pactice is means
    /// informations about some inverse proceed such as IFT, ILIN etc
    /// </summary>
    public class InverseStatistics : ProceedStatistics
    {
        public InverseStatistics(string description)
            : base(description + " - inverse calculation statistics") { }

        public InverseStatistics(string description, DateTime startTime, DateTime finishTime)
            : base(description + " - inverse calculation statistics", startTime, finishTime) { }
    }
}
