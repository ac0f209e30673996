/*
 * Numeric error codes for topic results, plus a wrapper that Result's constructor unwraps into its
 * Error field.
 */
namespace XSightService.LiveView.Models
{
    public class LvError
    {
        public const int ERROR_NOT_YET_COLLECTED = 1;
        public const int ERROR_FAILED_TO_COLLECT = 2;
        public const int ERROR_WRONG_NUMBER_FORMAT = 3;
        public const int ERROR_FIELD_IS_NULL = 4;
        public const int ERROR_FIELD_TYPE_IS_WRONG_OR_MISSING = 5;
        public const int ERROR_FAILED_TO_READ_FILE = 6;
        public const int ERROR_FAILED_TO_PARSE_JSON = 7;
        public const int ERROR_SOCKET_CONNECTION_FAILED = 8;
        public const int ERROR_MISMATCHED_DATATYPE = 9;

        /// <summary>
        /// A null code gives a Result with a null Error, so the err field is left out of its JSON.
        /// </summary>
        public int? code;

        public LvError(int? code) {
            this.code = code;
        }
    }
}
