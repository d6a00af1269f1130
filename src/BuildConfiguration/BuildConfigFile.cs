/*
 * Reads and writes an INI-style text file made of [section] headers and key=value lines, holding
 * every setting in one Hashtable keyed by section plus key. Section and key names are upper-cased
 * on both read and write, so lookups ignore case, while values keep their case. The constructor
 * loads the file once. The getters, SetValue and RemoveValue then work only on the table, and
 * nothing reaches disk until Save or SaveToFile rewrites the whole file from it.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using Client;

namespace BuildConfiguration
{
    public class BuildConfigFile
    {
        /// <summary>
        /// Value-type key: default struct equality compares both string fields, so two keys built
        /// separately from the same section and key find the same entry.
        /// </summary>
        private struct SettingKey
        {
            public string Section;
            public string Key;
        }
        private string filePath;
        public string ConfigLabel;
        private Hashtable values = new Hashtable();

        /// <summary>
        /// When the file is missing, or append is true, the table starts empty; with append, a
        /// later Save replaces the existing file with only the values set afterwards.
        /// </summary>
        public BuildConfigFile(string path, bool append = false)
        {
            this.filePath = path;
            if (!File.Exists(path))
            {
                Logger.B(LogCat.BUILD, "BuildConfig: file " + path + " does not exist, creating", null);
                return;
            }
            if (append)
            {
                return;
            }
            TextReader textReader = new StreamReader(this.filePath);
            string text = textReader.ReadLine();
            string text2 = null;
            while (text != null)
            {
                text = text.Trim();
                if (text.Length > 0)
                {
                    // A bracketed line opens a section; for example "[ Gui ]" becomes " GUI " here
                    // and "GUI" after the Trim when the key is built.
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        text2 = text.Substring(1, text.Length - 2).ToUpper();
                    }
                    else
                    {
                        string[] array = text.Split(new char[]
                        {
                            '='
                        });
                        // Only lines that split into exactly two parts are kept, so a value
                        // containing '=' or a line without '=' is skipped silently.
                        if (array.Length == 2)
                        {
                            // Pairs that come before any header go to section ROOT, which
                            // SaveToFile later writes back as [ROOT].
                            if (text2 == null)
                            {
                                text2 = "ROOT";
                            }
                            BuildConfigFile.SettingKey key = default(BuildConfigFile.SettingKey);
                            key.Section = text2.Trim();
                            key.Key = array[0].Trim().ToUpper();
                            // Hashtable.Add throws on a key already present, so a key repeated
                            // within one section stops the load with an exception.
                            this.values.Add(key, array[1].Trim());
                        }
                    }
                }
                text = textReader.ReadLine();
            }
            textReader.Close();
        }

        public string GetValue(string section, string variable)
        {
            BuildConfigFile.SettingKey key = default(BuildConfigFile.SettingKey);
            key.Section = section.ToUpper();
            key.Key = variable.ToUpper();
            // Absent entries give null, since the Hashtable indexer returns null for unknown keys;
            // section and variable must be non-null because ToUpper is called on them.
            return (string)this.values[key];
        }

        public int GetInt(string section, string variable)
        {
            string text = this.GetValue(section, variable);
            int result = 0;
            // A missing or unparsable value gives 0, which callers cannot tell apart from a stored
            // 0.
            if (int.TryParse(text, out result))
            {
                return result;
            }
            return 0;
        }

        public float GetFloat(string section, string variable)
        {
            string text = this.GetValue(section, variable);
            float result = 0f;
            // float.TryParse uses the current culture, the same culture float.ToString uses in
            // SetValue.
            if (float.TryParse(text, out result))
            {
                return result;
            }
            return 0f;
        }

        public bool GetBool(string section, string variable)
        {
            string text = this.GetValue(section, variable);
            bool result = false;
            // bool.TryParse ignores case, so "True" written by SetValue(bool) and a hand-typed
            // "true" both read as true; anything else gives false.
            if (bool.TryParse(text, out result))
            {
                return result;
            }
            return false;
        }

        public string[] GetKeysInSection(string section)
        {
            ArrayList arrayList = new ArrayList();
            foreach (BuildConfigFile.SettingKey key in this.values.Keys)
            {
                // Keys come back upper-cased, in Hashtable enumeration order, which is
                // unspecified.
                if (key.Section.Equals(section.ToUpper()))
                {
                    arrayList.Add(key.Key);
                }
            }
            return (string[])arrayList.ToArray(typeof(string));
        }

        public void SetValue(string section, string variable, string value)
        {
            BuildConfigFile.SettingKey key = default(BuildConfigFile.SettingKey);
            key.Section = section.ToUpper();
            key.Key = variable.ToUpper();
            // Remove followed by Add replaces an existing entry; a null value is stored but left
            // out by SaveToFile.
            if (this.values.ContainsKey(key))
            {
                this.values.Remove(key);
            }
            this.values.Add(key, value);
        }

        public void SetValue(string section, string variable, int value)
        {
            this.SetValue(section, variable, value.ToString());
        }

        public void SetValue(string section, string variable, float value)
        {
            this.SetValue(section, variable, value.ToString());
        }

        public void SetValue(string section, string variable, bool value)
        {
            this.SetValue(section, variable, value.ToString());
        }

        public void RemoveValue(string section, string variable)
        {
            BuildConfigFile.SettingKey key = default(BuildConfigFile.SettingKey);
            // Unlike GetValue and SetValue, the names are also trimmed here.
            key.Section = section.ToUpper().Trim();
            key.Key = variable.ToUpper().Trim();
            if (this.values.ContainsKey(key))
            {
                this.values.Remove(key);
            }
        }

        public void SaveToFile(string path)
        {
            ArrayList arrayList = new ArrayList();
            StringBuilder stringBuilder = new StringBuilder();
            // Sections are gathered without duplicates and sorted. Each section's lines are then
            // sorted as whole "KEY = value" strings, so the output order does not depend on table
            // order.
            foreach (BuildConfigFile.SettingKey key in this.values.Keys)
            {
                if (!arrayList.Contains(key.Section))
                {
                    arrayList.Add(key.Section);
                }
            }
            arrayList.Sort();
            foreach (string text in arrayList)
            {
                stringBuilder.Append("[" + text + "]\r\n");
                List<string> list = new List<string>();
                foreach (BuildConfigFile.SettingKey key2 in this.values.Keys)
                {
                    // Null values are left out, though their section header is still written.
                    if (key2.Section.Equals(text) && this.values[key2] != null)
                    {
                        list.Add(key2.Key + " = " + (string)this.values[key2] + "\r\n");
                    }
                }
                list.Sort();
                foreach (string text2 in list)
                {
                    stringBuilder.Append(text2);
                }
                stringBuilder.Append("\r\n");
            }
            // StreamWriter(path) overwrites any existing file at path.
            TextWriter textWriter = new StreamWriter(path);
            textWriter.Write(stringBuilder.ToString());
            textWriter.Close();
        }

        public void Save()
        {
            this.SaveToFile(this.filePath);
        }
    }
}
