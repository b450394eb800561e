/*
 * Pairs a special file name with one formatted line, so TraceSpecial can enqueue both together and
 * WriteSpecialQ later appends the line to that file.
 */
namespace OBMETRO.Tracing {
    internal class StringString {
        private string _key;
        private string _val;
        #region Constructor
        public StringString(string key, string val) {
            _key = key;
            _val = val;
        }
        #endregion //Constructors
        #region Properties
        public string Key {
            get {
                return _key;
            }
            set {
                _key = value;
            }
        }
        public string Value {
            get {
                return _val;
            }
            set {
                _val = value;
            }
        }
        #endregion
    }
}
