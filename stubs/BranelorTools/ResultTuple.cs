// Replacement for the outside library Branelor.Tools: ResultTuple, the success-or-message result
// the camera discoverer returns. Only the members the project calls.
namespace Branelor.Tools
{
    public class ResultTuple
    {
        private readonly bool ok;

        public string Message { get; }

        private ResultTuple(bool ok, string message)
        {
            this.ok = ok;
            Message = message;
        }

        public static ResultTuple CreateOkTuple()
        {
            return new ResultTuple(true, string.Empty);
        }

        public static ResultTuple CreateFailTuple(string message)
        {
            return new ResultTuple(false, message);
        }

        public bool IsOK()
        {
            return ok;
        }
    }
}
