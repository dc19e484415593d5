using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.XPath;

namespace HFPMerger
{
   internal class fw_Merge
   {
        FileInfo NewFile = new FileInfo(@"C:\IXVONO\HFPStaging\Res\fw_settings.xml");
        FileInfo OldFile = new FileInfo(@"C:\IXVONO\Hot Folder\Res\fw_settings.xml");

        /// <summary>
        /// Compares and merges the new Hot Folder fw_settings.xml with the currently installed fw_settings.xml
        /// New settings are added with their staging values and existing settings keep their system values
        /// </summary>
        public void MergeFw_settings()
        {
            // Both reads return an empty dictionary when the file is missing. Duplicate element
            // names keep only the first value.
            SortedDictionary<String, String> newFileDictionary = MergeHelper.XmlCollection(NewFile.FullName, "settings/*");
            SortedDictionary<String, String> oldFileDictionary = MergeHelper.XmlCollection(OldFile.FullName, "settings/*");
            var mergedDictionary = new SortedDictionary<String, String>();

            //Iterate through each fw_setting in the new file
            //If the setting exists in the current fw_settings and the new value does not match the current value
            //that means the system default has been changed and should not be modified
            //Otherwise if the settings doesn't exist in the current fw_settings file then it means its a new setting
            //so we should add it to the new file with the staging value

            foreach (KeyValuePair<String, String> kp in newFileDictionary)
            {
                if (oldFileDictionary.ContainsKey(kp.Key))
                {
                    // The two ifs are mutually exclusive, so exactly one Add runs for each key.
                    // Equal values keep the staging value, and differing values keep the installed
                    // one.
                    if (kp.Value == oldFileDictionary[kp.Key])
                    {
                        mergedDictionary.Add(kp.Key, kp.Value);
                        Console.WriteLine(kp.Key + " matches in both files. Continuing merge. " + kp.Value + "|" + oldFileDictionary[kp.Key]);
                    }

                    if (kp.Value != oldFileDictionary[kp.Key])
                    {
                        mergedDictionary.Add(kp.Key, oldFileDictionary[kp.Key]);
                        Program.Log("[MERGE]: " + kp.Key + "=" + newFileDictionary[kp.Key] + " from the new file did not match system settings. Setting to " + oldFileDictionary[kp.Key] );
                        Console.WriteLine(kp.Key + "=" + newFileDictionary[kp.Key] + " from the new file did not match system settings. Setting to " + oldFileDictionary[kp.Key]);
                    }

                }
                else
                {
                    mergedDictionary.Add(kp.Key, kp.Value);
                    Program.Log("[MERGE]: " + kp.Key + " did not exist on the system. Adding to new list with value " + kp.Value);
                    Console.WriteLine(kp.Key + " did not exist on the system. Adding to new list with value " + kp.Value);                   
                }
   
            } //at this point we have a dictionary with the values we want for the merged file.
            ReplayXmlValues(mergedDictionary);
            
        }
        /// <summary>
        /// Replays the fw_settings sorteddictionary on the current system fw_settings file
        /// </summary>
        /// <param name="fwSettingsDict"></param>
        public void ReplayXmlValues(SortedDictionary<String, String> fwSettingsDict)
        {
            // Entries are applied in key order, so new elements are appended alphabetically after
            // the existing ones.
            foreach (KeyValuePair<String, String> kp in fwSettingsDict)
            {
                try
                {
                    Program.Log(MergeHelper.CreateXmlElement(OldFile, "settings", kp.Key, kp.Value));
                }
                catch (Exception e)
                {
                    Program.Log("[ERROR]: " + e.Message);
                } 
            }
        }

   }
}
