/*
 * Holds one trace configuration entry, keyed by TraceEnvironment, with integer TraceOn, TraceLev
 * and TraceToFile values; the constructor starts every number at zero and the environment as an
 * empty string.
 */
namespace Symeza.ProSystem.Trace
{
    public class TraceSettings
    {
        private int _TraceToFile;
        private string _TraceEnvironment;
        private int _TraceLev;
        private int _TraceOn;
        public TraceSettings()
        {
            _TraceLev = 0;
            _TraceOn = 0;
            _TraceToFile = 0;
            _TraceEnvironment = "";
        }
        /// <summary>
        /// TraceSettingsList.Find calls Equals on this value, so a null here makes that lookup
        /// throw.
        /// </summary>
        public string TraceEnvironment { get { return _TraceEnvironment; } set { _TraceEnvironment = value; } }
        public int TraceOn { get { return _TraceOn; } set { _TraceOn = value; } }
        public int TraceLev { get { return _TraceLev; } set { _TraceLev = value; } }
        public int TraceToFile { get { return _TraceToFile; } set { _TraceToFile = value; } }
    }
}
