/*
 * Draws each character uniformly with RandomNumberGenerator from a fixed alphabet: 55 characters
 * with digits, 47 without.
 */
using System.Security.Cryptography;

namespace QuaviNia.XTime.Helper;

public static class RandomHelper
{
    public static string RandomStr(int length, bool useNumber)
    {
        var chars = useNumber ? "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjkmnpqrstuvwxyz23456789" : "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjkmnpqrstuvwxyz";
        return RandomNumberGenerator.GetString(chars, length);
    }
}
