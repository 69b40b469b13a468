/*
 * A resource list, as the CDN serves it and as the local copy keeps it. Text form:
 *   #resNum=<number of resource packs>
 *   #resVersion=<version of the list>
 *   <path>|<md5>|<size in bytes>|<version>     one line per file
 * Compare gives the files of another list that this one lacks or holds with another MD5.
 */
using System.Collections.Generic;
using System.Text;

namespace Engine
{
    public class ResItem
    {
        public string path;
        public string md5;
        public int size;
        public string version;

        public override string ToString()
        {
            return string.Format("{0}|{1}|{2}|{3}", path, md5, size, version);
        }
    }

    public class ResList
    {
        public int resNum;
        public int resVersion;
        /// <summary>
        /// Items are keyed by path, while order keeps first-insertion order so WriteToText and
        /// Compare walk the files in list order.
        /// </summary>
        readonly Dictionary<string, ResItem> items = new Dictionary<string, ResItem>();
        readonly List<string> order = new List<string>();

        public void ReadByText(string text)
        {
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0) continue;
                // The offsets 8 and 12 are the lengths of the two prefixes; a value that does not
                // parse leaves the field at 0.
                if (line.StartsWith("#resNum=")) int.TryParse(line.Substring(8), out resNum);
                else if (line.StartsWith("#resVersion=")) int.TryParse(line.Substring(12), out resVersion);
                else if (line[0] != '#')
                {
                    // "a/b.ab|<md5>|1024|3" gives path a/b.ab, size 1024 and version "3"; a line
                    // with fewer than three fields is skipped, a missing version becomes empty,
                    // and a bad size becomes 0.
                    string[] f = line.Split('|');
                    if (f.Length < 3) continue;
                    ResItem item = new ResItem { path = f[0], md5 = f[1], version = f.Length > 3 ? f[3] : "" };
                    int.TryParse(f[2], out item.size);
                    AddItem(item);
                }
            }
        }

        public string WriteToText()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("#resNum=").Append(resNum).Append('\n');
            sb.Append("#resVersion=").Append(resVersion).Append('\n');
            foreach (string p in order) sb.Append(items[p]).Append('\n');
            return sb.ToString();
        }

        public void AddItem(ResItem item)
        {
            // A repeated path replaces the item but keeps the place where the path first appeared.
            if (!items.ContainsKey(item.path)) order.Add(item.path);
            items[item.path] = item;
        }

        public ResItem GetItem(string path)
        {
            ResItem item;
            items.TryGetValue(path, out item);
            return item;
        }

        public void RemoveItem(string path)
        {
            if (items.Remove(path)) order.Remove(path);
        }

        public string GetVersion(string path)
        {
            ResItem item = GetItem(path);
            return item == null ? "" : item.version;
        }

        public List<ResItem> Compare(ResList server)
        {
            List<ResItem> result = new List<ResItem>();
            foreach (string p in server.order)
            {
                ResItem mine = GetItem(p);
                // The server's item is returned when this list lacks the path or holds another
                // MD5; a difference only in size or version does not count, and files that exist
                // only here are not reported.
                if (mine == null || mine.md5 != server.items[p].md5) result.Add(server.items[p]);
            }
            return result;
        }
    }
}
