using System;
using System.Reflection;
using System.Text;

namespace CALVITRO.FIC.Lib.Basic.Classes
{
    public abstract class Statistics
    {
        private const string STATNUMBER_FORMAT = "N7";

        private string _Description;
        public string Description
        {
            get { return _Description; }
        }

        public Statistics(string description)
        {
            _Description = description;
        }

        /// <summary>
        /// create string instance that copes up all info about the statistics class instanse
        /// (this works with DUBLIC properties that are supposed to returns fined information
        /// about proceed, fro example any dta described by a number
        /// 
        /// you must to be aware about if you make public properties (that are not dedicated to
        /// statistic info purpose) we make any action that is supposed to get unwanted data)
        /// </summary>
        /// <returns></returns>
        public virtual string ToInfoString()
        {
            StringBuilder sb = new StringBuilder();
            object pvalue;
            Type t = this.GetType();

            PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
            foreach (PropertyInfo p in properties)
            {
                // Every public instance property is listed, including Description and computed
                // ones such as RunTime. A property whose value is null throws at ToString.
                pvalue = t.InvokeMember(p.Name, BindingFlags.GetProperty, null, this, null);

                // A boxed float cannot be unboxed as double, so both are converted. They are
                // printed with 7 decimals.
                if ((pvalue is double) || (pvalue is float)) sb.AppendLine(p.Name + ": " + Convert.ToDouble(pvalue).ToString(STATNUMBER_FORMAT));
                else sb.AppendLine(p.Name + ": " + pvalue.ToString());
            }

            return sb.ToString();
        }
    }
}
