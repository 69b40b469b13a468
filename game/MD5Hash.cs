/*
 * Lower-case hex MD5 of a byte array, as the resource lists record it.
 */
public class MD5Hash
{
    public static string Get(byte[] data)
    {
        return System.Convert.ToHexString(System.Security.Cryptography.MD5.HashData(data)).ToLowerInvariant();
    }
}
