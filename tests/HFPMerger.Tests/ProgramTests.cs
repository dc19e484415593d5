/*
 * Tests the HFPMerger program end to end by invoking its entry point against staged and installed
 * files under a fresh temporary working directory, then checking the installed files and the dated
 * merge log. Each test builds its inputs with Write and Border, calls Run once or twice, and reads
 * results back with XmlDocument and Log. Tests share the process working directory, so they run
 * one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HFPMerger.Tests
{
    // Each test runs the program through its entry point in a fresh working directory, where
    // each C:\IXVONO\... path is one name, as it is off Windows.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Both folder constants end in a backslash so that subfolder and file names can be
        /// appended by plain concatenation.
        /// </summary>
        const String Staging = @"C:\IXVONO\HFPStaging\";
        const String HotFolder = @"C:\IXVONO\Hot Folder\";
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory in
        /// effect before the constructor switches to root.
        /// </summary>
        readonly String oldDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new Guid per test instance keeps each test's files apart from every other run.
        /// </summary>
        readonly String root = Path.Combine(Path.GetTempPath(), "hfpmerger-" + Guid.NewGuid());

        public ProgramTests()
        {
            Directory.CreateDirectory(root);
            // The current directory is process-wide, which is why parallel test execution is
            // turned off for this assembly.
            Directory.SetCurrentDirectory(root);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDirectory);
            // The directory is restored before the recursive delete, because root cannot be
            // removed while it is still the working directory.
            Directory.Delete(root, true);
        }

        static void Run()
        {
            // The assembly is loaded by name and its Main is invoked with an empty argument array;
            // the null target works because an entry point is static.
            Assembly.Load("HFPMerger").EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        static String Log()
        {
            var now = DateTime.Now;
            // Date parts are not zero-padded, so 3 August 2021 reads 8_3_2021_Merge.txt.
            return File.ReadAllText(HotFolder + @"Log\" + now.Month + "_" + now.Day + "_" + now.Year + "_Merge.txt");
        }

        static String Write(String path, String text)
        {
            // A relative path resolves against the test's working directory, and the returned
            // absolute path is what the log messages are expected to contain.
            var full = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            return full;
        }

        static String Border(String name, String image, String width, String rotation)
        {
            // The rotation argument is spliced in as raw attribute text, either " rotation=\"0\""
            // or empty, while the vertical alpha always carries rotation 90.
            return "<border><enabled>true</enabled><name><![CDATA[" + name + "]]></name>"
                + "<horizontal><path>" + image + "_h.png</path><width>" + width + "</width><height>2550</height>"
                + "<alpha x=\"150\" y=\"150\" width=\"3000\" height=\"2250\"" + rotation + " /></horizontal>"
                + "<vertical><path>" + image + "_v.png</path><width>2550</width><height>" + width + "</height>"
                + "<alpha x=\"150\" y=\"150\" width=\"2250\" height=\"3000\" rotation=\"90\" /></vertical></border>";
        }

        [Fact]
        public void FirstRunCreatesHotFolderCopiesStagedFilesAndLogs()
        {
            Write(Path.Combine(Staging + "Borders", "2020", "8.5x11", "gold.png"), "image");

            Run();

            Assert.Equal("image", File.ReadAllText(Path.Combine(HotFolder + "Borders", "2020", "8.5x11", "gold.png")));
            var log = Log();
            Assert.Contains(@"[INFO]: C:\IXVONO\Hot Folder\Borders was not found. Creating", log);
            Assert.Contains("[INFO]: Moving ", log);
        }

        [Fact]
        public void FwSettingsAreCopiedInThenMerged()
        {
            var installed = HotFolder + @"Res\fw_settings.xml";
            Directory.CreateDirectory(HotFolder + "Res");
            Write(Staging + @"Res\fw_settings.xml", "<settings><a>1</a><b>new</b><c>added</c></settings>");

            Run();
            Assert.Equal("<settings><a>1</a><b>new</b><c>added</c></settings>", File.ReadAllText(installed));

            Write(installed, "<settings><a>1</a><b>mine</b><d>only</d></settings>");
            Write(Path.Combine(Staging + "Borders", "2021", "frame.png"), "image");
            Run();

            var doc = new XmlDocument();
            doc.Load(installed);
            var settings = doc.SelectNodes("/settings/*").Cast<XmlNode>().ToDictionary(n => n.Name, n => n.InnerText);
            // Values are looked up by key, so this asserts the merged values and not the order of
            // the elements.
            Assert.Equal(new[] { "1", "mine", "added", "only" }, new[] { "a", "b", "c", "d" }.Select(k => settings[k]));
            Assert.True(File.Exists(Path.Combine(HotFolder + "Borders", "2021", "frame.png")));
            Assert.DoesNotContain("[ERROR]", Log());
        }

        [Fact]
        public void BordersMissingFromInstalledFileAreAppendedByName()
        {
            // The installed black lacks enabled and is listed twice; it is still matched by name.
            var black = Border("[Mat] Black", "black", "3300", " rotation=\"0\"").Replace("<enabled>true</enabled>", "");
            var gold = Border("[Mat] Gold", "gold", "3300", " rotation=\"0\"");
            var white = Border("[Border] White", "white", "3200", "");
            // Black is listed twice, and the staged Black below has different content; the
            // equality check at the end shows neither installed copy is replaced or removed.
            var installed = Write(Path.Combine(HotFolder + "Borders", "Y2020", "borders.xml"), "<borders size=\"8.5x11\">" + black + black + "</borders>");
            Write(Path.Combine(Staging + "Borders", "Y2020", "borders.xml"),
                "<borders size=\"8.5x11\">" + Border("[Mat] Black", "other", "1", "") + gold + white + "</borders>");
            Write(Path.Combine(Staging + "Borders", "Y2020", "8.5x11", "Gold_H.png"), "image");

            Run();

            var doc = new XmlDocument();
            doc.Load(installed);
            // OuterXml comparison requires the installed borders to be kept byte for byte, with
            // missing borders appended in staged order.
            Assert.Equal(new[] { black, black, gold, white }, doc.SelectNodes("/borders/border").Cast<XmlNode>().Select(n => n.OuterXml));
            Assert.Equal("image", File.ReadAllText(Path.Combine(HotFolder + "Borders", "Y2020", "8.5x11", "Gold_H.png")));
            var log = Log();
            Assert.Contains("[Mat] Gold not found in " + installed + ", adding to " + installed, log);
            Assert.Contains("[Border] White not found in " + installed + ", adding to " + installed, log);
            Assert.DoesNotContain("[ERROR]", log);
        }

        [Fact]
        public void AnErrorIsLoggedAndStopsTheRun()
        {
            // An installed borders.xml with no staged twin cannot be read for the merge.
            Write(Path.Combine(HotFolder + "Borders", "2020", "borders.xml"), "<borders></borders>");
            Write(Path.Combine(Staging + "Borders", "2020", "8.5x11", "gold.png"), "image");

            Run();

            Assert.Contains("[ERROR]: ", Log());
            // Without the error this staged image would have been copied, so its absence shows the
            // error ended the run.
            Assert.False(File.Exists(Path.Combine(HotFolder + "Borders", "2020", "8.5x11", "gold.png")));
        }
    }
}
