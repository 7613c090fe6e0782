using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ObriTo.Tests
{
    // Job: every image, icon and cursor the three WPF programs (GalviRio, ObbeZa, ObriTo) name in
    // their XAML and code is there to load: a pack path (/Resources/..., /Images/...) under the
    // program's src folder, an icon the desktop shortcuts take from beside the program (a bare
    // name.ico) in its src/Icons, which the build copies to the output.
    public class ImagePathsTests
    {
        [Fact]
        public void EveryImageIconAndCursorTheProgramsNameHasItsFile()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "RemotePCSuite.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            Regex packPath = new Regex("\"(?:pack://application:,,,)?(/(?:Resources|Images)/[^\"]+\\.(?:png|gif|ico|cur))\"");
            Regex besideProgram = new Regex("\"([\\w@.-]+\\.ico)\"");
            List<string> missing = new List<string>();
            foreach (string part in new[] { "GalviRio", "ObbeZa", "ObriTo" })
            {
                string src = Path.Combine(root, part, "src");
                foreach (string file in Directory.GetFiles(Path.Combine(root, part, "src"), "*.*", SearchOption.AllDirectories))
                {
                    if (!file.EndsWith(".xaml") && !file.EndsWith(".cs"))
                        continue;
                    string text = File.ReadAllText(file);
                    foreach (Match m in packPath.Matches(text))
                        if (!File.Exists(src + m.Groups[1].Value))
                            missing.Add(part + ": " + m.Groups[1].Value);
                    foreach (Match m in besideProgram.Matches(text))
                        if (!File.Exists(Path.Combine(src, "Icons", m.Groups[1].Value)))
                            missing.Add(part + ": " + m.Groups[1].Value);
                }
            }
            Assert.Empty(missing);
        }
    }
}
