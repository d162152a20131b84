/*
 * Wraps one shared static progress meter: Start creates it or reuses an active one with a new
 * limit, Continue advances it one step per item, and Stop ends and discards it. Continue returns
 * false once no meter is active, so a loop can test it.
 */
using Teigha.Runtime;

namespace braraVia.AutoCAD
{
    /// <summary>Helperclass for showing a Progressbar while looping through DatabaseObjects</summary>
    public static class Progress
    { 
        private static ProgressMeter _PM;

        public static bool Active
        {
            get
            {
                return _PM != null && !_PM.IsDisposed;
            }
        }

        /// <summary>Start the progressbar</summary>
        /// <param name="strPrompt">Message to display</param>
        /// <param name="intMax">Max value of the progressbar</param>
        public static void Start(string strPrompt, int intMax)
        {
            if (!Active)
                _PM = new ProgressMeter();

            _PM.SetLimit(intMax);
            
            if (strPrompt == null)
                _PM.Start();
            else
                _PM.Start(strPrompt);
        }

        public static bool Continue()
        {
            bool active = Active;
            
            if (active)
                _PM.MeterProgress();
            
            return active;
        }
        
        public static void Stop()
        {
            if (Active)
            {
                _PM.Stop();
                // Clearing the field after disposing lets Active report false, so the next Start
                // builds a new meter.
                _PM.Dispose();
                _PM = null;
            }
        }
    }
}
