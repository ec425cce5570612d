/*
 * Saves a Hashtable of strings to a text file as one key:value line per entry, and loads such a
 * file back into a new Hashtable; a missing file yields an empty table.
 */
using System;
using System.IO;
using System.Collections;

namespace Minomex.FindMe
{
    class HashtableWriter
    {
        public static void Write(string filename, Hashtable content)
        {
            FileStream fileWrite = new FileStream(filename, FileMode.Create, FileAccess.Write);
            StreamWriter textWriter = new StreamWriter(fileWrite);
            string key;
            string data;

            // Keys and values are cast to string, so entries of any other type throw, and line
            // order follows the table's enumeration order.
            foreach (object o in content.Keys)
            {
                key = (string)o;
                data = (string)content[key];
                textWriter.WriteLine(key + ":" +  data );
            }
            textWriter.Close();
            fileWrite.Close();
        }
        public static Hashtable Read(string filename)
        {
            Hashtable content = new Hashtable();
            if (File.Exists(filename))
            {
                FileStream fileRead = new FileStream(filename, FileMode.Open, FileAccess.Read);
                StreamReader textReader = new StreamReader(fileRead);
                string dataLine = "";

                while ((dataLine = textReader.ReadLine()) != null)
                {
                    // Splits at the first colon only, so values may contain colons but keys may
                    // not. A line with no colon makes s[1] throw, and a repeated key keeps its
                    // last value.
                    string[] s = dataLine.Split(new char[] { ':' }, 2);
                    content[s[0]] = s[1];
                }
                textReader.Close();
                fileRead.Close();
            }
            return content;
        }
    }
}
