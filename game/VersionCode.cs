/*
 * An app version "main.sub.tiny".
 */
public class VersionCode
{
    public int main;
    public int sub;
    public int tiny;

    public static VersionCode Create(string text)
    {
        VersionCode v = new VersionCode();
        // Null counts as empty, and missing or non-numeric parts stay 0: "1.2" gives 1.2.0, "x.5"
        // gives 0.5.0, and any fourth part is ignored.
        string[] parts = (text ?? "").Trim().Split('.');
        if (parts.Length > 0) int.TryParse(parts[0], out v.main);
        if (parts.Length > 1) int.TryParse(parts[1], out v.sub);
        if (parts.Length > 2) int.TryParse(parts[2], out v.tiny);
        return v;
    }

    public override string ToString()
    {
        return string.Format("{0}.{1}.{2}", main, sub, tiny);
    }
}
