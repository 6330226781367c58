/*
 * Integer result codes: zero is success, and each other value names one kind of request, access,
 * network or conversion failure.
 */
namespace JalraFen
{
    public class ReturnCodes
    {
        public enum Codes
        {
            Success = 0,
            PreRequestError = 1,
            UnauthorizedError = 2,
            NotFoundError = 3,
            MethodNotAllowedError = 4,
            TimeoutError = 5,
            NetworkingError = 6,
            PostRequestError = 7,
            DataConversionError = 8
        }
    }
}
