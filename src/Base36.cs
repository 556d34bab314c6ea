/// <summary>
/// Player and stage ids as short codes of digits and lower-case letters.
/// </summary>
public static class Base36
{
    const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";

    public static string Encode(int value)
    {
        string result = "";
        do
        {
            result = digits[value % 36] + result;
            value /= 36;
        } while (value > 0);
        return result;
    }

    /// <summary>
    /// Any case is read; a character that is not a base-36 digit gives -1 (no such id).
    /// </summary>
    public static int Decode(string value)
    {
        int result = 0;
        foreach (char c in value.ToLowerInvariant())
        {
            int digit = digits.IndexOf(c);
            if (digit < 0)
                return -1;
            result = result * 36 + digit;
        }
        return result;
    }
}
