/*
 * Sets one key in an INI file beside the executable by reading every line into a list, editing the
 * list and writing all of it back.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace JalmeRix.AutoUpdate
{
    /// <summary>
    /// 读写程序目录下的 config.ini；写入一个键时保留其它节和键。
    /// </summary>
    public class INIFile
    {
        private readonly string path;

        public INIFile()
        {
            path = Path.Combine(Application.StartupPath, "config.ini");
        }

        public void IniWriteValue(string section, string key, string value)
        {
            List<string> lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
            int start = lines.FindIndex(l => l.Trim() == "[" + section + "]");
            // A missing section is appended at the end of the file, with the key as its only line.
            if (start == -1)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                // 在本节内找同名键，找不到时插在本节末尾。
                int end = start + 1;
                while (end < lines.Count && !lines[end].Trim().StartsWith("[")) end++;
                // Only lines between the header and the next line starting with '[' are searched,
                // and a key is the trimmed text before its first '=', so a key of the same name in
                // another section stays untouched.
                int at = lines.FindIndex(start + 1, end - start - 1, l => l.Split('=')[0].Trim() == key);
                if (at == -1) lines.Insert(end, key + "=" + value);
                else lines[at] = key + "=" + value;
            }
            File.WriteAllLines(path, lines.ToArray());
        }
    }
}
