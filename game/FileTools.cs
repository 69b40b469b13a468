/*
 * File checks.
 */
public class FileTools
{
    public static bool IsExistFile(string path)
    {
        // Passes straight to AppTools.IsExistFile, so directories give false.
        return AppTools.IsExistFile(path);
    }
}
