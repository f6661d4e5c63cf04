/*
 * Runs the extract program's entry point in this process with console output captured, to test its
 * command line: the output folder first, then /ts sources and the optional /pid, /stat and
 * /noclose. Tests check the files written, the log.txt that matches the console, and the stat XML.
 * Parallel tests are turned off for the assembly, because main swaps the process-wide Console.Out
 * and one test changes the current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Meltalor.Tests
{
    /// <summary>
    /// Runs the extract program's own Main as a user runs it.
    /// </summary>
    public class ExtractCommandTests
    {
        private readonly string dir = Ts.newFolder();
        /// <summary>
        /// Loads the extract assembly by name once for all tests; its EntryPoint is the program's
        /// Main.
        /// </summary>
        private static readonly Assembly extract = Assembly.Load("extract");

        private string main(params string[] args)
        {
            // Console.Out is restored in finally, so a throwing Main does not leave output
            // redirected for later tests.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Invoke wraps any exception from Main in a TargetInvocationException.
                extract.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private string path(string name) { return Path.Combine(dir, name); }

        [Fact]
        public void fewArgumentsShowHelp()
        {
            // Only the folder is given, so help is printed and nothing is created.
            Assert.Contains("extract extractFolder /ts tsPath", main(path("out")));
            Assert.False(Directory.Exists(path("out")));
        }

        [Fact]
        public void extractsFolderAndRelativeFile()
        {
            Directory.CreateDirectory(path("in/sub"));
            new Ts().add(100, Ts.file("docs/a.txt", "alpha")).add(100, Ts.file("b.txt", new string('b', 200))).save(path("in/rec.bin"));
            new Ts().add(100, Ts.file("deep.txt", "deep")).add(100, Ts.file("deep2.txt", "deep")).save(path("in/sub/deep.ts"));
            new Ts().add(7, Ts.file("c.txt", "gamma")).add(7, Ts.file("d.txt", new string('d', 200))).save(path("rel.ts"));
            // Relative paths in the arguments resolve from this folder.
            Environment.CurrentDirectory = dir;

            // A folder source is searched only at its top level, so in/sub/deep.ts is skipped. A
            // relative file path is read as well.
            var console = main("out", "/ts", "in", "/ts", "rel.ts");

            Assert.Equal("alpha", File.ReadAllText(path("out/docs/a.txt")));
            Assert.Equal(new string('b', 200), File.ReadAllText(path("out/b.txt")));
            Assert.Equal("gamma", File.ReadAllText(path("out/c.txt")));
            Assert.False(File.Exists(path("out/deep.txt")));
            var log = File.ReadAllText(path("out/log.txt"));
            // All console output is also written to log.txt, text for text.
            Assert.Equal(console, log);
            Assert.Contains("Files Versions: ", log);
            Assert.Contains("Files have been extracted into", log);
            Assert.Contains("Extraction has been finished.", log);
        }

        [Fact]
        public void pidChoosesTheStream()
        {
            // Files on pids 100 and 200 share one recording; /pid 200 keeps only b.txt.
            new Ts().add(100, Ts.file("a.txt", "a")).add(200, Ts.file("b.txt", "b")).add(100, Ts.file("c.txt", "c")).save(path("rec.ts"));
            main(path("out"), "/ts", path("rec.ts"), "/pid", "200");
            Assert.Equal(new[] { "b.txt", "log.txt" }, Directory.GetFiles(path("out")).Select(Path.GetFileName).OrderBy(x => x));
        }

        [Fact]
        public void statIsSavedAsXml()
        {
            var ts = new Ts().add(100, Ts.file("good.txt", "good")).add(100, Ts.file("bad.txt", "bad", badMd5: true))
                .add(100, Ts.file("locked.txt", "locked", "k1", "pw"));
            ts.save(path("rec.ts"));
            main(path("out"), "/ts", path("rec.ts"), "/stat", path("stat.xml"));

            var stat = XDocument.Load(path("stat.xml")).Root.Element("ts");
            Assert.Equal("rec.ts", (string)stat.Attribute("name"));
            // packets counts every packet saved. The good and bad files report their 4 and 3 plain
            // bytes, while locked.txt, which can't be decrypted, reports 16 for its 6-byte text.
            Assert.Equal(ts.packets.Count, (int)stat.Attribute("packets"));
            Assert.Equal(0, (int)stat.Attribute("counterGaps"));
            Assert.Equal(new[] { "good.txt 4 good", "bad.txt 3 corrupted", "locked.txt 16 noKey" },
                stat.Elements("file").Select(f => $"{f.Attribute("path").Value} {f.Attribute("size").Value} {f.Attribute("result").Value}"));
        }

        [Fact]
        public void errorsAreLoggedAndTheRestRuns()
        {
            var ts = new Ts().add(100, Ts.file("lost.txt", new string('x', 500))).add(100, Ts.file("kept.txt", "kept"));
            // Dropping the second packet cuts lost.txt, so the counter gap is logged and that file
            // is not written, while kept.txt still is.
            ts.packets.RemoveAt(1);
            ts.save(path("gap.ts"));
            File.WriteAllText(path("note.txt"), "not a recording");

            // The missing path is logged and skipped, and the remaining source still runs.
            main(path("out"), "/ts", path("missing"), "/ts", path("gap.ts"));
            var log = File.ReadAllText(path("out/log.txt"));
            Assert.Contains("'" + path("missing") + "' is not a file or directory!", log);
            Assert.Contains("Invalid Counter!", log);
            Assert.False(File.Exists(path("out/lost.txt")));
            Assert.True(File.Exists(path("out/kept.txt")));
            // gap.ts was a recording, so the no-TS message must not appear.
            Assert.DoesNotContain("Could not find any TS File!", log);

            // A plain text file is not a recording, so this run reports that no TS file was found.
            main(path("out2"), "/ts", path("note.txt"));
            Assert.Contains("Could not find any TS File!", File.ReadAllText(path("out2/log.txt")));

            // The non-numeric /pid fails to parse before the output folder is made.
            var e = Assert.Throws<TargetInvocationException>(() => main(path("out3"), "/ts", path("gap.ts"), "/pid", "abc"));
            Assert.IsType<FormatException>(e.InnerException);
            Assert.False(Directory.Exists(path("out3")));
        }

        [Fact]
        public void noCloseWaitsForAKey()
        {
            new Ts().add(100, Ts.file("a.txt", "a")).add(100, Ts.file("b.txt", "b")).save(path("rec.ts"));
            // Mono's ReadKey waits only on a terminal, so script gives the program one.
            var command = $"mono '{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "extract.exe")}' '{path("out")}' /ts '{path("rec.ts")}' /noclose";
            // script gives the child a pseudo-terminal and writes its transcript to /dev/null. -q
            // hides script's own messages, -e passes on the child's exit code, and -c runs the
            // command.
            var start = new ProcessStartInfo("script", $"-qec \"{command}\" /dev/null") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // Not exiting within 3 seconds shows that the program waits for a key after the
                // run.
                Assert.False(process.WaitForExit(3000));
                process.StandardInput.Write("x");
                process.StandardInput.Flush();
                // One keypress must then end it within 20 seconds.
                Assert.True(process.WaitForExit(20000));
                Assert.Contains("Press any key to close ...", process.StandardOutput.ReadToEnd());
            }
        }
    }
}
