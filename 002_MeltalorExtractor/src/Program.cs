/*
 * Runs a command-line extractor: it parses the arguments, creates the output folder and a log file
 * there, and sets up logging. It then resolves each /ts path into storage items and hands them to
 * an LiExtractor writing into the output folder. It can also save extraction statistics to a file
 * and pause before exiting when /noclose is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meltalor.Core;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace Meltalor.Extractor
{
    class Program
    {
        static void showHelp()
        {
            Console.WriteLine("extract a TS file or folder into a folder.");
            Console.WriteLine("");
            Console.WriteLine("");
            Console.WriteLine("extract extractFolder /ts tsPath [/ts tsPath] [/pid pidToExtract] [/stat statPath]");
            Console.WriteLine("");
            Console.WriteLine("  extractFolder\t specifies the location of the output folder.");
            Console.WriteLine("  tsPath\t specifies the file or folder of the input TS file.");
            Console.WriteLine("  pidToExtract\t specifies the PID of stream to extract. Default is automatic.");
        }

        static void foo()
        {
        }

        static void Main(string[] args)
        {

            // Fewer than two arguments shows the help and exits, because the output folder and at
            // least one value are needed.
            if (args.Length < 2)
            {
                showHelp();
                return;
            }

            String extractFolder = args[0];

            List<String> tsPaths = new List<string>();
            String statPath = null;

            // Stays 0 when /pid is absent; the help text calls that default automatic.
            Int32 pidToExtract = 0;
            bool noclose = false;

            String argumentToken = "";

            // Each value belongs to the lowered argument before it. For "out /ts a.ts /pid 256",
            // "a.ts" is added as a TS path and "256" becomes the PID. Switches match in any case,
            // but values keep their original case.
            foreach (String arg in args)
            {
                String argLowered = arg.ToLower();

                if (argLowered == "/noclose")
                {
                    noclose = true;
                }

                if (argLowered == "/foo")
                {
                    foo();
                    return;
                }

                // Int32.Parse throws on non-numeric text, and this loop runs outside the try block
                // below.
                if (argumentToken == "/pid") { pidToExtract = Int32.Parse(arg); }
                if (argumentToken == "/ts") { tsPaths.Add(arg); }
                if (argumentToken == "/stat") { statPath = arg; }
                argumentToken = argLowered;
            }

            // The folder must exist before log.txt can be opened inside it. AutoFlush writes each
            // log line to the file as soon as it is logged.
            Directory.CreateDirectory(extractFolder);
            var logWriter = new StreamWriter(Path.Combine(extractFolder, "log.txt")) { AutoFlush = true };

            try
            {
                LiModule.init(new LiWinCoreProvider());
                LiModule.logWriter += new LiLogWriterConsole();
                LiModule.logWriter += new LiLogWriterStream(logWriter);


                LiModule.logWriter.logNoLine("Listing TS stream...");
                var storageItems = getTsStorageItemFromTsPaths(tsPaths.ToArray());
                LiModule.logWriter.log(", OK.");


                start(storageItems, extractFolder, pidToExtract, noclose, statPath);
            }
            catch (Exception e)
            {
                // Failures while listing or extracting are logged as errors instead of ending
                // Main, so the /noclose pause still happens.
                LiModule.logWriter.log(LiLogType.LOG_ERROR, e.ToString());
            }

            if (noclose)
            {
                Console.WriteLine("Press any key to close ...");
                Console.ReadKey();
            }
        }


        static void reportVersion()
        {
            // Scans only the top level of the folder that holds the running assembly, first for
            // .dll and then for .exe files.
            var dllDirectoryInfo = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            List<FileSystemInfo> versionFiles = dllDirectoryInfo.GetFileSystemInfos("*.dll", SearchOption.TopDirectoryOnly).ToList();
            versionFiles.AddRange(dllDirectoryInfo.GetFileSystemInfos("*.exe", SearchOption.TopDirectoryOnly));

            LiModule.logWriter.logNoLine("Files Versions: ");
            foreach (var fi in versionFiles)
            {
                var version = FileVersionInfo.GetVersionInfo(fi.FullName);
                // Files without a version resource are skipped. Each listed file adds an entry
                // such as "name.dll: 1.2.3, ".
                if (version.FileVersion != null)
                    LiModule.logWriter.logNoLine("{0}: {1}.{2}.{3}, ", fi.Name, version.FileMajorPart, version.FileMinorPart, version.FileBuildPart);
            }
            LiModule.logWriter.log("OK.");
        }

        static LiStorageItem[] getTsStorageItemFromTsPaths(string[] tsPaths)
        {
            var tsStorageItems = new List<LiStorageItem>();
            

            foreach (var tsPath in tsPaths)
            {
                // A folder is searched with the "*" pattern, and every TS storage item the finder
                // collects is added.
                if (Directory.Exists(tsPath))
                {
                    var f = new LiWiseTsFileFinder("*");
                    f.start(LiWinStorge.createLiStorage(tsPath, false), 0);
                    tsStorageItems.AddRange(f.tsStorageItems);
                }
                else if (File.Exists(tsPath))
                {
                    // GetFullPath comes first because a bare file name such as "a.ts" has no
                    // directory part. The file is then addressed as a name inside its parent
                    // folder's storage.
                    var liStorage = LiWinStorge.createLiStorage(Path.GetDirectoryName(Path.GetFullPath(tsPath)), false);
                    tsStorageItems.Add(new LiStorageItem(liStorage, Path.GetFileName(tsPath)));
                }
                else
                {
                    // A path that is neither a folder nor a file is logged and skipped, so the
                    // result may be empty.
                    LiModule.logWriter.log(LiLogType.LOG_ERROR, "'{0}' is not a file or directory!", tsPath);
                    continue;
                }
            }

            return tsStorageItems.ToArray();
        }

        static void start(LiStorageItem[] storageItems, String extractFolder, Int32 pidToExtract, bool noclose, String statPath)
        {
            LiModule.logWriter.log("Extraction has been started...");

            reportVersion();

            LiExtractor extractor = new LiExtractor(storageItems, LiWinStorge.createLiStorage(extractFolder, false), pidToExtract);
            extractor.start();

            if (statPath != null)
            {
                LiModule.logWriter.logNoLine("Saving stat: \"{0}\"...", statPath);

                // FileMode.Create replaces an existing stat file. The statistics are written only
                // after extraction has finished.
                using (FileStream fstream = new FileStream(statPath, FileMode.Create))
                {
                    extractor.saveStat(fstream);
                }

                LiModule.logWriter.log(", OK.");
            }

            // An empty stream list is logged as an error, but the completion messages below are
            // still written.
            if (extractor.stat.tsStreamStats.Count == 0) LiModule.logWriter.log(LiLogType.LOG_ERROR, "Could not find any TS File!");
            LiModule.logWriter.log("Files have been extracted into:\n\r   \"{0}\"", extractFolder);
            LiModule.logWriter.log("Extraction has been finished.");
            
        }

        
    }
}
