/*
 * File checks.
 */
public class FileTools
{
    public static bool IsExistFile(string path)
    {
        return System.IO.File.Exists(path);
    }
}
