/*
 * Applies XOR to each character with key, so calling the method twice restores the input and one
 * method serves both directions.
 */
using System.Text;

public static class EncryptorDecryptor {
    public static int key = 129;
    public static string EncryptDecrypt(string textToEncrypt)
    {
        StringBuilder inSb = new StringBuilder(textToEncrypt);
        StringBuilder outSb = new StringBuilder(textToEncrypt.Length);
        char c;
        for (int i = 0; i < textToEncrypt.Length; i++)
        {
            c = inSb[i];
            // Key 129 flips bits 0 and 7 of each UTF-16 code unit; the result can be a control or
            // non-ASCII character.
            c = (char)(c ^ key);
            outSb.Append(c);
        }
        return outSb.ToString();
    }
}
