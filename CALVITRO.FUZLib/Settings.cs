/*
 * Holds tuning values with defaults in backing fields, and the public setters reject out-of-range
 * values by throwing ArgumentException, which leaves the previous value in place. The range check
 * on MaxKValue reads the current StartKValue, so the order of assignment matters.
 */
namespace CALVITRO.FUZLib
{
    public class Settings
    {
        /// <summary>
        /// Defaults for a new instance: error limit 0.8, K range 1 to 10, exponent base 2, RGB
        /// type, and final residuals included.
        /// </summary>
        double _MaxErrorValue = 0.8;
        int _StartKValue = 1;
        int _MaxKValue = 10;
        double _ExponentBase = 2;
        bool _Verbose = false;
        bool _SQRT = false;
        eType _Type = eType.RGB;
        bool _IncludeFinalResiduals = true;

        public double MaxErrorValue 
        { 
            get 
            { 
                return _MaxErrorValue; 
            } 

            set 
            { 
                // Zero passes this check; only negative values are refused.
                if (value < 0) 
                    throw new System.ArgumentException("MaxErrorValue must be positive number.");
                _MaxErrorValue = value; 
            } 
        }

        public int StartKValue 
        { 
            get 
            { 
                return _StartKValue; 
            } 

            set 
            {
                // A value of 1 or more is accepted here without comparing it against MaxKValue.
                if (value < 1)
                    throw new System.ArgumentException("StartKValue must be greater than 0.");

                _StartKValue = value; 
            } 
        }

        public int MaxKValue 
        { 
            get 
            { 
                return _MaxKValue; 
            } 

            set 
            {
                // Assign StartKValue before MaxKValue. For example, with the defaults, setting
                // MaxKValue to 0 throws because 0 < 1, while setting StartKValue to 5 and then
                // MaxKValue to 5 succeeds.
                if (value < StartKValue) 
                    throw new System.ArgumentException("MaxKValue must be greater or equal to StartKValue.");

                _MaxKValue = value; 
            } 
        }
        public double ExponentBase 
        { 
            get 
            { 
                return _ExponentBase; 
            } 

            set 
            {
                // The base must be strictly above 1, so 1 is rejected and 1.5 is accepted.
                if (value <= 1)
                    throw new System.ArgumentException("ExponentBase must be greater than 1");

                _ExponentBase = value; 
            } 
        }

        public bool Verbose 
        { 
            get 
            { 
                return _Verbose; 
            } 

            set 
            { 
                _Verbose = value; 
            } 
        }

        public bool SQRT 
        { 
            get 
            { 
                return _SQRT; 
            } 

            set 
            { 
                _SQRT = value; 
            } 
        }

        public eType Type 
        { 
            get 
            { 
                return _Type; 
            } 

            set 
            { 
                _Type = value; 
            } 
        }

        public bool IncludeFinalResiduals 
        { 
            get 
            { 
                return _IncludeFinalResiduals; 
            } 

            set 
            { 
                _IncludeFinalResiduals = value; 
            } 
        }

        public enum eType { Grayscale, RGB, YUV, Y, OneStep, New_Grayscale, New_RGB, New_YUV, New_Grayscale_NET, New_RGB_NET, New_YUV_NET, ObdetixLower, ObdetixUpper, ObdetixLower2D };
        
        /// <summary>
        /// Keeps every field default.
        /// </summary>
        public Settings()
        {
        }

        /// <summary>
        /// Values go through the property setters, so the same checks and exceptions apply. The int
        /// base is widened to double, and MaxKValue keeps its default of 10.
        /// </summary>
        public Settings(double maxErrorValue, int startKValue, int exponentBase)
        {
            this.MaxErrorValue = maxErrorValue;
            this.StartKValue = startKValue;
            this.ExponentBase = exponentBase;
        }
    }
}
