/*
 * Updates an installed game in place from a downloaded zip archive. Main takes the game folder as
 * its first argument and, optionally, the path stem of the old version as its second. It downloads
 * the archive to a randomly named file under the roaming application data folder and extracts it
 * to a fixed staging folder there. It then copies the top-level files and every subfolder (through
 * DirectoryCopy) over the game folder, removes the old version and tries to launch the newly added
 * executable.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Diagnostics;
using System.Media;

namespace updater
{
    class Program
    {
        /// <summary>
        /// Returns 1 on success, and -1 when started without arguments or when any step throws.
        /// </summary>
        static int Main(string[] args)
        {
            Console.Title = "Updating Smiley Sandbox... (Do not close this window.)";

            // The random number gives the archive its file name; this file is deleted on both the
            // success and the failure path.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/" + new Random().Next();
            string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/SStemp";

            if (args.Length == 0)
            {
                Console.WriteLine("Please do not manually start this application. It's meant for ingame use.");
                Console.ReadLine();
                return -1;
            }

            try
            {
                // Snapshot of the game folder's top-level files, compared later to find the
                // executable the update added.
                string[] fileList = Directory.GetFiles(args[0]);

                Console.WriteLine("Downloading latest game...");
                using (WebClient client = new WebClient())
                {
                    // When set, the UPDATER_URL environment variable replaces the built-in
                    // download address.
                    client.DownloadFile(Environment.GetEnvironmentVariable("UPDATER_URL") ?? "https://downloads.example/Smiley%20Sandbox%20latest.zip", path);
                }

                Console.WriteLine("Extracting files...");
                DirectoryInfo d = Directory.Exists(dirPath) ? Directory.CreateDirectory(dirPath) : new DirectoryInfo(dirPath);
                ZipFile.ExtractToDirectory(path, d.FullName);

 

                Console.WriteLine("Copying files...");

                foreach(FileInfo f in d.GetFiles())
                {
                    Console.WriteLine(f.Name);
                    // Files whose names end in updater.exe or _Data are not copied; subfolders are
                    // handled by the loop below.
                    if(!f.Name.EndsWith("updater.exe") && !f.Name.EndsWith("_Data"))
                        f.CopyTo(args[0] + "/" + f.Name, true);
                }

                foreach(DirectoryInfo dir in d.GetDirectories())
                {
                    // Each subfolder is copied recursively with overwrite, so same-named files
                    // already in the game folder are replaced.
                    DirectoryCopy(dir.FullName, args[0] + "/" + dir.Name, true);
                }

                // Taken after copying but before the old version is removed, so that removal does
                // not change the count compared below.
                string[] newFilesList = Directory.GetFiles(args[0]);

                File.Delete(path);

                if(args.Length > 1)
                {
                    Console.WriteLine("Removing old version...");
                    // args[1] is a path stem: for "Game/Old", Game/Old.exe and the Game/Old_Data
                    // folder with all its contents are deleted.
                    File.Delete(args[1] + ".exe");
                    Directory.Delete(args[1] + "_Data", true);
                }

                Console.WriteLine("Download successful!");
                // Auto-start needs exactly one added top-level file. With 5 files before and 6
                // after, the added one is launched if it ends in .exe. With 5 before and 7 after,
                // the manual-restart message is shown instead.
                if (newFilesList.Length == fileList.Length + 1)
                {
                    foreach (string f in newFilesList)
                    {
                        if (!Contains(fileList, f) && f.EndsWith(".exe"))
                        {
                            Process.Start(f);
                            break;
                        }
                    }
                } else
                {
                    Console.WriteLine("Failed to auto start the game due to modifications made to the directory. You'll have to restart it yourself.");
                    SystemSounds.Exclamation.Play();
                    Console.ReadLine();
                }

                d.Delete(true);

                return 1;
            } catch(Exception e)
            {
                // File.Delete does not throw when the file is absent, so this also covers failures
                // before the download finished.
                File.Delete(path);
                Console.WriteLine("Error: Updater threw an exception. More information:\n" + e);
                SystemSounds.Exclamation.Play();
                if (Directory.Exists(dirPath))
                    Directory.Delete(dirPath, true);
                Console.ReadLine();
                return -1;
            }

            
        }

        /// <summary>
        /// Linear search by string equality; any exception during the scan, such as a null array,
        /// yields false.
        /// </summary>
        static bool Contains(string[] array, string element)
        {
            try
            {
                foreach (string a in array)
                {
                    if (a == element)
                        return true;
                }
                return false;
            } catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies each file into destDirName with overwrite, creating the folder if absent, and
        /// recurses into subfolders when copySubDirs is true. A missing source throws
        /// DirectoryNotFoundException, which Main's catch handles.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                string temppath = System.IO.Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            if (copySubDirs)
            {

                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = System.IO.Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }
}
