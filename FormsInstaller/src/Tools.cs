/*
 * Wraps file, directory and registry operations for the forms installer so that each returns a
 * success flag or a value instead of throwing. The file and directory helpers write a readable
 * outcome into the shared _lastMessage field, which a caller must read right after the call
 * because the next call overwrites it. The registry helpers read and write the FormServer1 and
 * FormServer2 values under RegistryBase\Forms in HKLM, and report failures only to Trace by
 * returning an empty string or false. CheckServer tests whether a stored server path is a folder
 * that can be reached.
 */
#region Imports

using System;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;


#endregion

namespace FormsInstaller
{

    class Tools
    {
        #region Variables
        /// <summary>
        /// Outcome text of the most recent file or directory helper call, replaced by the next one;
        /// the registry helpers and CheckServer leave it unchanged.
        /// </summary>
        public static string _lastMessage = "";
        public static string _status = "";
        /// <summary>
        /// IntPtr.Size is 8 in a 64-bit process, which then names the Wow6432Node path directly; a
        /// 32-bit process on 64-bit Windows is redirected there by the system, so both builds reach
        /// the same key.
        /// </summary>
        public static readonly string RegistryBase = (IntPtr.Size == 8) ? @"SOFTWARE\Wow6432Node\Brabefen\exchangeNORNENIA" : @"SOFTWARE\Brabefen\exchangeNORNENIA";
        #endregion

        #region Public methods

        /// <summary>
        /// Common method for deleting files from the set location
        /// </summary>
        /// <param name="destPath">File destination path</param>
        /// <param name="fileName">File name</param>
        /// <returns>Success (true/false)</returns>
        public static bool MyDeleteFile(string destPath, string fileName)
        {
            // The folder is checked first because File.Delete does not fail on a missing file
            // inside an existing folder; such a call still returns true with the deleted message.
            if (Directory.Exists(destPath))
            {
                try
                {
                    File.Delete(destPath + "\\" + fileName);
                    _lastMessage = "File deleted : '" + destPath + "\\" + fileName + "'";
                    return true;
                }
                catch (Exception ex)
                {
                    _lastMessage = "Failed to delete file: " + destPath + "\\" + fileName + " (" + ex.Message + ")";
                    return false;
                }
            }
            // Reached only when destPath is absent, so no delete was attempted.
            _lastMessage = "Failed to delete file: " + destPath + "\\" + fileName + " (folder not found)";
            return false;

        }

        /// <summary>
        /// Common Method for creating new directories
        /// </summary>
        /// <param name="basePath">Directory to be created in</param>
        /// <param name="newDir">name of new directory</param>
        /// <returns>Success (true/false)</returns>
        public static bool MyCreateDir(string basePath, string newDir)
        {
            try
            {
                // CreateDirectory also succeeds when the folder already exists and creates any
                // missing parent folders, so a repeated install does not fail here.
                var dirInfo = Directory.CreateDirectory(basePath + "\\" + newDir);
                if (dirInfo == null)
                {
                    return (false);
                }
                _lastMessage = "Directory created: '" + basePath + "\\" + newDir + "'";
                return true;
            }
            catch (Exception ex)
            {
                _lastMessage = "Failed to create directory: '" + basePath + "\\" + newDir + "' (" + ex.Message + ")";
                return false;
            }
        }

        public static bool MyDeleteDir(string dirToDel)
        {
            try
            {
                // The true flag deletes all contents recursively; a missing directory throws,
                // which ends as false with the exception text.
                Directory.Delete(dirToDel, true);
                _lastMessage = "Directory deleted: '" + dirToDel + "'";
                return true;
            }
            catch (Exception ex)
            {
                _lastMessage = "Failed to delete directory: '" + dirToDel + "' (" + ex.Message + ")";
                return false;
            }
        }

        /// <summary>
        /// Copy a File
        /// </summary>
        /// <param name="sourcePath">File location (full path name)</param>
        /// <param name="destPath">Destination of file copy</param>
        /// <param name="fileName">Name of file</param>
        /// <returns>Success (true/false)</returns>
        public static bool MyCopyFile(string sourcePath, string destPath, string fileName)
        {
            try
            {
                // Creating the destination folder first lets a fresh install copy into a path that
                // does not exist yet.
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }

                // Overwrite is true so a reinstall replaces existing files; sourcePath is a full
                // file path, while the target is built from folder and name.
                File.Copy(sourcePath, destPath + "\\" + fileName, true);
                _lastMessage = "File copied. Source: '" + sourcePath + "' Destination: '" + destPath + "\\" + fileName;
                // Clearing attributes such as read-only copied from the source stops a later
                // File.Copy overwrite or MyDeleteFile call from being refused.
                File.SetAttributes(destPath + "\\" + fileName, FileAttributes.Normal);
                return true;
            }
            catch (Exception ex)
            {
                _lastMessage = "Failed to copy file: " + sourcePath + " (" + ex.Message + ")";
                return false;
            }
        }

        public static bool CheckServer(string serverName)
        {
            try
            {
                // A form server is a folder path; it can be used when that folder can be reached.
                return Directory.Exists(serverName);
            }

            catch (Exception ex)
            {
                // Directory.Exists returns false for most bad paths rather than throwing, so this
                // branch is a rare fallback.
                Trace.WriteLine("CheckServer >> Exception >> " + ex.Message);
                return false;
            }
        }

        #endregion

        #region Registry Retrieval/Exchange methods

        /// <summary>
        /// Retrieve server details from the registry
        /// </summary>
        /// <returns>Server Path</returns>
        public static string GetFormServer1()
        {
            try
            {
                // CreateSubKey opens the key and creates it when it is missing, so even a read
                // needs write access to HKLM; without that access it throws and the catch returns
                // an empty string.
                using (var norneniaKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(RegistryBase+ @"\Forms"))
                {
                    if (norneniaKey == null)
                    {
                        Trace.WriteLine("NORNENIA registry keys not found");
                        return "";
                    }
                    // GetValue yields null when FormServer1 has never been stored, so callers can
                    // receive null as well as an empty string.
                    return (string)norneniaKey.GetValue("FormServer1");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetFormServer1 >> Exception >> " + ex.Message);
                return "";
            }
        }

        public static string GetFormServer2()
        {
            try
            {
                using (var norneniaKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(RegistryBase+ @"\Forms"))
                {
                    if (norneniaKey == null)
                    {
                        Trace.WriteLine("NORNENIA registry keys not found");
                        return "";
                    }
                    // Same lookup as GetFormServer1 for the second server value; a value that was
                    // never stored likewise comes back as null.
                    return (string)norneniaKey.GetValue("FormServer2");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetFormServer2 >> Exception >> " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Set Form server details to the registry
        /// </summary>
        /// <param name="txt">Server Path</param>
        /// <returns>Success (true/false)</returns>
        public static bool PutFormServer1(string txt)
        {
            try
            {
                using (var exchKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(RegistryBase + @"\Forms"))
                {
                    if (exchKey == null)
                    {
                        Trace.WriteLine("exchangeNORNENIA registry keys not found");
                        return false;
                    }
                    // Storing a string writes a REG_SZ value and replaces any earlier FormServer1
                    // entry; a null txt throws and returns false through the catch.
                    exchKey.SetValue("FormServer1", txt);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PutFormServer1 >> Exception >> " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Mirrors PutFormServer1 for the FormServer2 value in the same key.
        /// </summary>
        public static bool PutFormServer2(string txt)
        {
            try
            {
                using (var exchKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(RegistryBase + @"\Forms"))
                {
                    if (exchKey == null)
                    {
                        Trace.WriteLine("exchangeNORNENIA registry keys not found");
                        return false;
                    }
                    exchKey.SetValue("FormServer2", txt);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PutFormServer2 >> Exception >> " + ex.Message);
                return false;
            }
        }


        #endregion   
    }
}
