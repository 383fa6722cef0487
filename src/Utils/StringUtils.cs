/*
 * Trims leading and trailing whitespace from a string; null and empty input are returned
 * unchanged.
 */
namespace DorveDex.Utils
{
    class StringUtils
    {
        public static string ValidateString(string input)
        {
            if(input != null && input.Length > 0 )
            {
                input = input.Trim();
            }
            return input;
        }
    }
}
