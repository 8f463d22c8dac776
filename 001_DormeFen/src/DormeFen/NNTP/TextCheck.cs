/*
 * Reports whether a string holds only ASCII letters, digits, periods, commas and whitespace.
 */
using System.Text.RegularExpressions;

namespace DormeFen.NNTP
{
    public class TextCheck
    {
        public static bool IsSingleByteString(string src)
        {
            // The + quantifier makes an empty string return false.
            Regex re = new Regex("^[a-zA-Z0-9\\.\\,\\s]+$");
            if (re.IsMatch(src)) return true;
            else return false;
        }
    }
}
