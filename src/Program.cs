using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Management;
using System.Xml.XPath;
using System.Threading;
using System.Text.RegularExpressions;

namespace HFPMerger
{
    class Program
    {

        static string Log_Path = @"C:\IXVONO\Hot Folder\Log\";
        static String newDir = @"C:\IXVONO\HFPStaging\Borders";
        static String oldDir = @"C:\IXVONO\Hot Folder\Borders";
        
        static void Main(string[] args)
        {
            var fw = new fw_Merge();
            var borderMerge = new BordersMerge();
            bool bordersMerged = false;

            try
            {

                //check for directories and make if necessary
                if (!Directory.Exists(newDir)) Directory.CreateDirectory(newDir);

                if (!Directory.Exists(oldDir ))
                {
                    Directory.CreateDirectory(oldDir);
                    Program.Log("[INFO]: " + oldDir + " was not found. Creating " + oldDir);
                }

                //merge the fw_Settings if the the Hot Folder and the respective resource files exist
                if (Directory.Exists(@"C:\IXVONO\Hot Folder\Res"))
                {
                    //do the merge if the file exists, copy it over
                    if (File.Exists(@"C:\IXVONO\Hot Folder\Res\fw_settings.xml"))
                    {
                        fw.MergeFw_settings();
                        // The merged installed file is copied back over the staging one, so the
                        // merge is not wiped by the staged values.
                        File.Copy(@"C:\IXVONO\Hot Folder\Res\fw_settings.xml", @"C:\IXVONO\HFPStaging\Res\fw_settings.xml", true);
                    }
                    //just copy over the staging fw_settings since it doesn't exist in the Hot Folder
                    else File.Copy(@"C:\IXVONO\HFPStaging\Res\fw_settings.xml", @"C:\IXVONO\Hot Folder\Res\fw_settings.xml");                 
                } 

                /*
                 * Directory Structure for the HFP other than C:\IXVONO\Hot Folder is:
                 * 
                 * C:\IXVONO\HFPStaging -- $HFPSTAGING
                 *      \Borders\{YearsOfOpeartion}
                 *                  \8.5x11
                 *                       \*.xml
                 *                  \202cm
                 *                  \202mm
                 *                  \240cm
                 *                  \3043
                 *                  \30mm
                 *                  \35mmwhites
                 *
                 *  The borders.xml file with the new mat entries are in {YearsOfOpeartion} folder and the same elements
                 *  are used for the other sizes. Although the new border images exist in any/all of the sizes
                 *  
                 */

                //merge and copy the borders.xml
   
                if (Directory.Exists(oldDir ))
                {
                    var dir = new DirectoryInfo(oldDir );
                    // The search runs over the installed Borders tree. Staging files with no
                    // installed borders.xml are not merged and are only copied later.
                    FileInfo[] files = dir.GetFiles("borders.xml", SearchOption.AllDirectories);
                    for (var i = 0; i < files.Length; i++)
                    {
                        FileInfo file = files[i];

                        //this gets the years directory path from the file that 
                        //the GetFiles function returns
                        var paths = Regex.Split(file.FullName, "borders", RegexOptions.IgnoreCase);
                        var newPath = newDir + paths[1] + "borders.xml";
                        var f = new FileInfo(newPath);

                        borderMerge.MergeBorderFile(f, file);
                        // The merged installed file is copied back over the staging one, so the
                        // copy of all staging files below carries the merge back.
                        File.Copy(file.FullName, newPath, true);
                     }
                    bordersMerged = true;
                }

                //copy all of the other files from staging to Hot Folder 
                if (bordersMerged)
                {
                    var dir = new DirectoryInfo(newDir);
                    FileInfo[] files = dir.GetFiles("*.*", SearchOption.AllDirectories);
                    for (int i = 0; i < files.Length; i++)
                    {
                        FileInfo file = files[i];
                        // Splitting on "hfpstaging\borders", in any case, keeps the relative path
                        // below the staging root as it is, so the copied files keep their names.
                        var paths = Regex.Split(file.FullName, @"hfpstaging\\borders", RegexOptions.IgnoreCase);
                        var newPath = oldDir  + paths[1];
                        var f = new FileInfo(newPath);
                        // Target subfolders are created first, because CopyTo does not create
                        // directories.
                        if (!Directory.Exists(f.DirectoryName)) Directory.CreateDirectory(f.DirectoryName);


                        file.CopyTo(newPath, true);
                        Program.Log("[INFO]: Moving " + file.FullName + " to " + newPath);
                    }
                }
            }
            catch (Exception e)
            {
                Program.Log("[ERROR]: " + e.Message);
            }
        }


        /// <summary>
        /// Logger function writes to a log file in C:\IXVONO\Hot Folder\Log
        /// </summary>
        /// <param name="log"></param>
        public static void Log(string log)
        {
            try
            {
                if (!Directory.Exists(Log_Path)) Directory.CreateDirectory(Log_Path);
                // One log file per day, named month_day_year with no zero padding, for example
                // 3_7_2024_Merge.txt.
                var date = DateTime.Now.Month + "_" + DateTime.Now.Day + "_" + DateTime.Now.Year + "_Merge.txt";

                var writeLog = new StreamWriter(Log_Path + date, true);
                writeLog.WriteLine(DateTime.Now + " :MERGE: " + log);
                writeLog.Close();
                writeLog.Dispose();
                // Each log call waits half a second, which slows runs with many entries. Logging
                // errors are swallowed so that logging never stops the merge.
                Thread.Sleep(500);

            }
            catch
            {
            }
        }

    }
}
