/*
 * Writes a Hashtable of preferences to a text file as a single line, with each entry stored as
 * escaped key, escaped value and the value's runtime type name. Callers set prefs and fileName,
 * then call Save. Failures are logged through SLog.e and recorded in saveFailed rather than thrown
 * to the caller.
 */
using System;
using System.IO;
using System.Collections;

namespace ElriNex
{
    internal class PrefsSaver
    {
        public Hashtable prefs;
        public string fileName;

        /// <summary>
        /// Set to true when a save or delete fails; nothing in this class sets it back to false.
        /// </summary>
        public bool saveFailed = false;

        private const string PARAMETERS_SEPERATOR = ";";
        private const string KEY_VALUE_SEPERATOR = ":";

        /// <summary>
        /// Save this instance.
        /// </summary>
        public void Save()
        {
            // An empty or null table is saved by deleting the file, so no older contents stay on
            // disk.
            if (prefs == null || prefs.Count == 0)
            {
                try
                {
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                }
                catch (Exception e)
                {
                    SLog.e("PrefsSaver::SaveFile - handling empty prefs for file '" + fileName + "' resulted in an Exception: " + e + "!");
                    saveFailed = true;
                }
                return;
            }

            try
            {
                StreamWriter sw = File.CreateText(fileName);
                if (sw == null)
                {
                    SLog.e("PrefsSaver::SaveFile - opening file '" + fileName + "' for writing failed!");
                    saveFailed = true;
                    return;
                }

                string prefsSerialized = Serialize(prefs);

                sw.WriteLine(prefsSerialized);

                sw.Close();
            }
            catch (Exception e)
            {
                SLog.e("PrefsSaver::SaveFile - Saving to '" + fileName + "' resulted in an Exception: " + e + "!");
                saveFailed = true;
            }
        }

        /// <summary>
        /// Serialize the specified prefs and creates a string out of it.
        /// </summary>
        private static string Serialize(Hashtable prefs)
        {
            IDictionaryEnumerator enu = prefs.GetEnumerator() as IDictionaryEnumerator;
            string outputString = string.Empty;
            while (enu.MoveNext())
            {
                if (outputString != string.Empty)
                    outputString += " " + PARAMETERS_SEPERATOR + " ";
                // Example: key "a:b" with int value 5 becomes "a\:b : 5 : System.Int32", and each
                // later entry is appended after " ; ".
                outputString += EscapeNonSeperators(enu.Key.ToString()) + " " + KEY_VALUE_SEPERATOR + " " + EscapeNonSeperators(enu.Value.ToString()) + " " + KEY_VALUE_SEPERATOR + " " + enu.Value.GetType();
            }
            return outputString;
        }

        /// <summary>
        /// Puts a backslash before every colon and semicolon, so that separators inside keys or
        /// values can be told apart from the real ones, e.g. "x;y" becomes "x\;y".
        /// </summary>
        private static string EscapeNonSeperators(string inputToEscape)
        {
            inputToEscape = inputToEscape.Replace(KEY_VALUE_SEPERATOR, @"\" + KEY_VALUE_SEPERATOR);
            inputToEscape = inputToEscape.Replace(PARAMETERS_SEPERATOR, @"\" + PARAMETERS_SEPERATOR);
            return inputToEscape;
        }
    }
}
