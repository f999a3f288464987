/*
 * Runs the built program as a separate mono process on the sample files and checks its exit code
 * and exact standard output. It covers the console switches, the export, the search and the batch
 * mode. Run is the only way these tests reach the program. NewFolder gives each run its own empty
 * temporary folder, so outputs of different runs never mix.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The console recoverer and the silent batch as a user runs them: pelnerix.exe started by mono from its
    /// program folder, without a display, on the sample files.
    /// </summary>
    public class ConsoleModeTests
    {
        /// <summary>
        /// The sample inputs lie beside the test binaries, under data/engine.
        /// </summary>
        private static readonly string Samples = Path.Combine(ProductFixture.Bin, "data", "engine");
        /// <summary>
        /// From the test binaries the path goes four levels up, then into the program's bin folder,
        /// using the name of the binaries' parent folder. The program is started with this as its
        /// working folder.
        /// </summary>
        private static readonly string ProgramFolder = Path.GetFullPath(Path.Combine(ProductFixture.Bin, "..", "..", "..", "..",
            "007_WELVATOR", "bin", Path.GetFileName(Path.GetFullPath(Path.Combine(ProductFixture.Bin, ".."))), "pelnerix"));
        private static readonly string Edb = Path.Combine(Samples, "sample.edb");
        private const string DemoLimit = "The demo version does not save the data of this file. To save it, order the full version at https://www.lordario.example/order\n";

        private static int Run(out string output, params string[] args)
        {
            // Each argument is wrapped in quotes after the program file name. For example, { "a
            // b", "/e" } becomes "a b" "/e", so a path with spaces stays one argument.
            var start = new ProcessStartInfo("mono", "pelnerix.exe \"" + string.Join("\" \"", args) + "\"")
            {
                WorkingDirectory = ProgramFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Removing DISPLAY makes the program run with no display, as in a console session.
            start.EnvironmentVariables.Remove("DISPLAY");
            using (Process process = Process.Start(start))
            {
                // All output is read before waiting. A process still running after 60 seconds is
                // killed, and the exit code is returned in either case.
                output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(60000))
                {
                    Process.GetProcessById(process.Id).Kill();
                }
                return process.ExitCode;
            }
        }

        private static string NewFolder()
        {
            // The GUID in N format keeps every folder unique across runs and across tests.
            string folder = Path.Combine(Path.GetTempPath(), "pelnerix-console-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void SwitchesAndIdsAreChecked()
        {
            string output;
            // Each failure has its own exit code and one-line message: 5 for a missing file, 7 for
            // a wrong argument count (here /fd is added), 28 for an unknown switch, and 3 for an
            // export without /outdir.
            Assert.Equal(5, Run(out output, "/no/such.edb", "/auto", "/lh", "/items={1}"));
            Assert.Equal("The file /no/such.edb does not exist.\n", output);
            Assert.Equal(7, Run(out output, Edb, "/auto", "/lh", "/fd", "/items={1}"));
            Assert.Equal("Wrong number of arguments.\n", output);
            Assert.Equal(28, Run(out output, Edb, "/auto", "/lh", "/items={1}", "/verbose"));
            Assert.Equal("Unknown or incorrect parameter: /verbose\n", output);
            Assert.Equal(3, Run(out output, Edb, "/auto", "/e", "/items={2-1-0-0-0:1-1-0-0}"));
            Assert.Equal("Enter output path and try again.\n", output);

            // A folder that does not exist ends the attachment export; a range that ends before it starts is dropped.
            Assert.Equal(1, Run(out output, Edb, "/auto", "/ea", "/items={77-1-0-0-0:2-1-0-0}", "/outdir=" + NewFolder()));
            Assert.Equal("Item(s) not found.\n", output);
            // datefrom 2022-01-11 is after dateto 2022-01-01, so the range is reported and
            // ignored. The search then uses has_words alone and lists both matching items, each as
            // its ID and subject separated by a tab.
            Assert.Equal(1, Run(out output, Edb, "/auto", "/s", "/query={has_words=budget|datefrom=2022-01-11|dateto=2022-01-01}"));
            Assert.Equal("The date range provided is not valid. Parameter will be ignored.\n4-1-0-1-1:3-1-0-0\tBudget\n9-1-0-1-1:8-1-0-0\tRe: Budget\n", output);
        }

        [Fact]
        public void ExportSavesTheRequestedMailboxThroughTheController()
        {
            // The export goes into a subfolder that the program has to create under a fresh
            // folder.
            string outDir = Path.Combine(NewFolder(), "export");
            string output;
            Assert.Equal(0, Run(out output, Edb, "/auto", "/e", "/items={2-1-0-0-0:1-1-0-0}", "/outdir=" + outDir));
            Assert.Equal("2 item(s), 1 attachment(s) and 0 table(s) saved to " + outDir + ".\n", output);
            Assert.Contains("Subject: Budget", File.ReadAllText(Path.Combine(outDir, "Anna Adams", "Inbox", "Budget.eml")));
            // Only Anna Adams's mailbox is written; no folder may exist for Bob Brown.
            Assert.False(Directory.Exists(Path.Combine(outDir, "Bob Brown")));
            // A message ID given before the action switch is exported as well.
            outDir = Path.Combine(NewFolder(), "export");
            Assert.Equal(0, Run(out output, Edb, "/auto", "/items={4-1-0-1-1:3-1-0-0}", "/e", "/outdir=" + outDir));
            Assert.Equal("1 item(s), 1 attachment(s) and 0 table(s) saved to " + outDir + ".\n", output);
            Assert.Contains("Subject: Budget", File.ReadAllText(Path.Combine(outDir, "Anna Adams", "Inbox", "Budget.eml")));

            // The demo edition exports nothing of a PST file.
            outDir = NewFolder();
            Assert.Equal(1, Run(out output, Path.Combine(Samples, "sample.pst"), "/auto", "/e", "/items={1}", "/outdir=" + outDir));
            Assert.Equal(DemoLimit, output);
            Assert.Empty(Directory.GetFileSystemEntries(outDir));
        }

        /// <summary>
        /// The demo edition saves the Exchange Server 2013 EDB alone: the PST and a 2016 EDB get the demo limit's text.
        /// </summary>
        [Fact]
        public void BatchRecoversEachMatchingFileIntoTheTarget()
        {
            string input = NewFolder();
            string target = NewFolder();
            foreach (string name in new[] { "sample.pst", "sample.edb", "damaged.pst" })
            {
                File.Copy(Path.Combine(Samples, name), Path.Combine(input, name));
            }
            // A text copy of the 2013 EDB, with its version text changed, serves as the 2016
            // sample.
            File.WriteAllText(Path.Combine(input, "sample2016.edb"), File.ReadAllText(Edb).Replace("Exchange Server 2013", "Exchange Server 2016"));
            string output;
            // sample*.* matches sample.pst, sample.edb and sample2016.edb but not damaged.pst,
            // which gives three files. The PST and the 2016 EDB each print the demo limit once.
            // Only the 2013 EDB is recovered, into a subfolder named after its file.
            Assert.Equal(0, Run(out output, "/ug", Path.Combine(input, "sample*.*"), target));
            Assert.Equal(2, output.Split('\n').Count(line => line + "\n" == DemoLimit));
            Assert.EndsWith("Total files: 3, Recovered files: 1\n", output);
            Assert.True(File.Exists(Path.Combine(target, "sample.edb", "Bob Brown", "Inbox", "Re_ Budget.eml")));
            Assert.Equal(new[] { Path.Combine(target, "sample.edb") }, Directory.GetDirectories(target));

            // A target folder that does not exist ends the batch with exit code 3 and a one-line
            // message.
            Assert.Equal(3, Run(out output, "/ug", Path.Combine(input, "*.pst"), Path.Combine(target, "missing")));
            Assert.Equal("The target folder does not exist.\n", output);
        }
    }
}
