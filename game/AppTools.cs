/*
 * File helpers for the cache folder: read, write, delete, sizes, and "key=value" text parsing.
 * Write and delete report failure through their result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class AppTools
{
    public static bool IsExistFile(string path)
    {
        return File.Exists(path);
    }

    public static string FileToString(string path)
    {
        return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
    }

    public static string GetFileDir(string path)
    {
        return Path.GetDirectoryName(path);
    }

    public static int GetFileSize(string path)
    {
        // A missing file gives 0, the same as an empty file.
        return File.Exists(path) ? (int)new FileInfo(path).Length : 0;
    }

    public static void MakeSureDirExists(string dir)
    {
        // Path.GetDirectoryName gives an empty string for a bare file name and null for a root, so
        // those cases skip creating a folder.
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
    }

    public static bool DeleteFile(string path)
    {
        try
        {
            // A file that is already gone counts as deleted and returns true.
            if (File.Exists(path)) File.Delete(path);
            return true;
        }
        catch (Exception e)
        {
            // Errors such as a locked file or a denied path are logged and turned into false for
            // the caller.
            BaseLogger.Error("DeleteFile failed {0}: {1}", path, e.Message);
            return false;
        }
    }

    public static void WriteText(string path, string text)
    {
        MakeSureDirExists(GetFileDir(path));
        // Unlike DeleteFile and CreateBinFile, errors here are not caught and reach the caller.
        File.WriteAllText(path, text);
    }

    public static bool CreateBinFile(string path, byte[] content)
    {
        try
        {
            MakeSureDirExists(GetFileDir(path));
            File.WriteAllBytes(path, content);
            return true;
        }
        catch (Exception e)
        {
            BaseLogger.Error("CreateBinFile failed {0}: {1}", path, e.Message);
            return false;
        }
    }

    /// <summary>
    /// One "key=value" per line; blank lines and lines starting with '#' are skipped.
    /// </summary>
    public static Dictionary<string, string> ParseKeyValue(string text)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        // Null text parses as empty. Lines are split on '\n' only, and the Trim below strips the
        // '\r' of CRLF files.
        foreach (string raw in (text ?? "").Split('\n'))
        {
            string line = raw.Trim();
            int eq = line.IndexOf('=');
            // eq <= 0 drops lines with no '=' and lines whose key would be empty, such as "=x".
            // "a=b=c" gives key "a" and value "b=c".
            if (line.Length == 0 || line[0] == '#' || eq <= 0) continue;
            // A key that appears again overwrites the earlier value.
            result[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
        return result;
    }
}
