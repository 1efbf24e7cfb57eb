/*
 * Locates the profiler executable by reading a package's registered code base from the registry
 * and adding an x86 or x64 subfolder chosen from the active solution platform. It also resolves
 * the program registered to open CSV files, so result files can be launched in it. The other
 * helpers are stateless text and file routines: telling kernels from memory operations, trimming
 * paths and numbers, quoting command-line arguments, normalising slashes and deleting result files
 * with a status message. GetProfilerServer depends on GetInstallDirectory and Is64BitApp, while
 * LaunchCSV and IsCSVAppExist both rest on GetPathToCSVApp, which uses GetFirstSubString to keep
 * only the executable part of the command. The only shared state is the lazily built
 * application-data path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

using EnvDTE80;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// All members are static; the only field is the cached application-data path.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Prefix that RemoveAFile puts before the failure reason when a delete throws.
        /// </summary>
        public const string UNABLEDELETEMSG = "Unable to delete";
        /// <summary>
        /// Suffix that RemoveAFile puts after the path when a file or directory was removed.
        /// </summary>
        public const string DELETEMSG = "Deleted";
        
        /// <summary>
        /// Stays null until ProfilerAppDataDir is first read, then holds the built path.
        /// </summary>
        private static string profilerAppDataDir;
        public static string ProfilerAppDataDir
        {
            get
            {
                if (string.IsNullOrEmpty(profilerAppDataDir))
                {
                    // The value is built once, under the roaming application-data folder, and ends
                    // with a backslash so callers can append a file name directly.
                    profilerAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ExampleVendor\\ExampleVendor APP Profiler\\";
                }
                return profilerAppDataDir;
            }
        }    

        /// <summary>
        /// The result is the install directory, then a platform subfolder, then the executable
        /// name. When GetInstallDirectory finds no registry key it returns empty, so the result
        /// becomes a relative path such as "x86\sprofile.exe".
        /// </summary>
        public static string GetProfilerServer( DTE2 dte )
        {
            string strServer = GetInstallDirectory();

            // IsInternalBuild always returns false, so only the plain executable names below are
            // reached.
            if (IsInternalBuild())
            {
                if (Is64BitApp(dte))
                {
                    strServer += "x64\\sprofile-Internal.exe";
                }
                else
                {
                    strServer += "x86\\sprofile-Internal.exe";
                }
            }
            else if (Is64BitApp(dte))
            {
                strServer += "x64\\sprofile.exe";
            }
            else
            {
                strServer += "x86\\sprofile.exe";
            }
            return strServer;
        }

        public static bool IsInternalBuild()
        {
            return false;
        }

        /// <summary>
        /// Returns true only when the active platform name is exactly "x64" in the same case; a
        /// failed lookup, "x86", "Win32" or "Any CPU" all give false, which selects the 32-bit
        /// profiler.
        /// </summary>
        public static bool Is64BitApp( DTE2 dte )
        {
            string strPlatformName;
            if ( SolutionUtil.GetActivePlatformName( dte, out strPlatformName ) ) 
            {
                if( "x64" == strPlatformName )
                {
                    return true;
                }
            }
            return false;
        }

        public static string GetInstallDirectory()
        {
            // The key defined is actually 'CodeBase' but this value is the entire path including executable
            // and thus will break when opened with a ProcessStartInfo.WorkingDirectory.  Instead we get the 
            // dirname of the 'CodeBase'.
            string Subkey = @"Software\Microsoft\VisualStudio\9.0\Packages\{" + GuidList.GuidCLProfilerPkgString + "}";
            string strCodeBase;
            
            // The machine-wide registration is checked first and the per-user hive is the
            // fallback; an empty string comes back when neither has the key.
            RegistryKey Key = Registry.LocalMachine.OpenSubKey( Subkey );
            if (Key == null)
            {
                Key = Registry.CurrentUser.OpenSubKey(Subkey);
                if (Key == null)
                {
                    return string.Empty;
                }
                strCodeBase = Key.GetValue("CodeBase").ToString();
                Key.Close();
            }
            else
            {
                strCodeBase = Key.GetValue("CodeBase").ToString();
                Key.Close();
            }

            // Keeps only the folder of the registered code base and adds a trailing backslash. For
            // example, C:\Tools\Prof\Package.dll gives C:\Tools\Prof\, which lets
            // GetProfilerServer append "x64\..." directly.
            return Path.GetDirectoryName( strCodeBase ) + "\\";
        }
        
        /// <summary>
        /// Only the top level of the directory is searched. The directory text is cut out of each
        /// full name, so strDirectory must end with a backslash: for "C:\out\" the file
        /// "C:\out\run1.csv" is tested as "run1.csv", but without the slash it would be "\run1.csv"
        /// and a non-empty prefix would not match.
        /// </summary>
        public static void DeleteAllFilesInDirectory( string strDirectory, string strFilePrefix, string strFileExtension )
        {
            string[] rfilenames = Directory.GetFiles( strDirectory );
            
            foreach( string strFileName in rfilenames )
            {
                string strSubFileName = strFileName.Replace( strDirectory, string.Empty );
                if( strSubFileName.StartsWith( strFilePrefix ) && strSubFileName.EndsWith( strFileExtension ) )
                {
                    File.Delete( strFileName );
                }
            }
        }

        /// <summary>
        /// Names are trimmed first. The two Create prefixes match any suffix, and every other
        /// memory-operation name must match exactly and in the same case. Anything not listed
        /// counts as a kernel, including empty or blank text.
        /// </summary>
        public static bool IsKernelName( string strText )
        {
            string strTrimmedText = strText.Trim();

            if (strTrimmedText.StartsWith("CreateBuffer") ||
                strTrimmedText.StartsWith("CreateImage") ||
                 strTrimmedText == "ReadBuffer" ||
                 strTrimmedText == "ReadBufferAsynch" ||
                 strTrimmedText == "WriteBuffer" ||
                 strTrimmedText == "WriteBufferAsynch" ||
                 strTrimmedText == "ReadImage2D" ||
                 strTrimmedText == "ReadImage2DAsynch" ||
                 strTrimmedText == "ReadImage3D" ||
                 strTrimmedText == "ReadImage3DAsynch" ||
                 strTrimmedText == "WriteImage2D" ||
                 strTrimmedText == "WriteImage2DAsynch" ||
                 strTrimmedText == "WriteImage3D" ||
                 strTrimmedText == "WriteImage3DAsynch" ||
                 strTrimmedText == "MapBuffer" ||
                 strTrimmedText == "MapBufferAsynch" ||
                 strTrimmedText == "MapImage2D" ||
                 strTrimmedText == "MapImage2DAsynch" ||
                 strTrimmedText == "MapImage3D" ||
                 strTrimmedText == "MapImage3DAsynch" ||
                 strTrimmedText == "UnmapMemBuffer" ||
                 strTrimmedText == "UnmapMemImage2D" ||
                 strTrimmedText == "UnmapMemImage3D" ||
                 strTrimmedText == "CopyBuffer" ||
                 strTrimmedText == "CopyImage2D" ||
                 strTrimmedText == "CopyImage3D" ||
                 strTrimmedText == "CopyImage2DToBuffer" ||
                 strTrimmedText == "CopyImage3DToBuffer" ||
                 strTrimmedText == "CopyBufferToImage2D" ||
                 strTrimmedText == "CopyBufferToImage3D" ||
                 strTrimmedText == "D3D11_MAP_READ" ||
                 strTrimmedText == "D3D11_MAP_WRITE" ||
                 strTrimmedText == "D3D11_MAP_READ_WRITE")
            {
                return false;
            }
            return true;
        }

        // Delete the last slash then strip to parent directory
        // Example: c:\test\project\
        //          --> c:\test\project
        //          --> c:\test\
        public static string GetProjectDirectoryFromProfilerOutput( string strDirectory)
        {
            //  should not do anything in this case
            if (string.IsNullOrEmpty(strDirectory) || strDirectory.Length < 2) return string.Empty;
            // first remove the last slash
            string StrDirectoryTemp = strDirectory.Remove(strDirectory.Length - 1);
            // The last character is dropped whatever it is, so "c:\a\b" also gives "c:\a\". Text
            // with no backslash, such as "project\", or whose only backslash is at index 0, gives
            // an empty string.
            int iLastBackSlashIndex =  StrDirectoryTemp.LastIndexOf("\\");
            // second remove the string after the last slash
            if (iLastBackSlashIndex <= 0) return string.Empty;
            return StrDirectoryTemp.Remove(iLastBackSlashIndex + 1);
        }
        /// <summary>
        /// Everything from the last underscore onward is removed, so "addVec_Dev" becomes "addVec";
        /// any name with an underscore loses its final segment, and a name without one comes back
        /// unchanged.
        /// </summary>
        public static string StripDeviceNameFromKernelName( string strKernelName )
        {
            int iLastUnderscore = strKernelName.LastIndexOf( '_' );
            if( -1 != iLastUnderscore )
            {
                strKernelName = strKernelName.Remove( iLastUnderscore );
            }
            return strKernelName;
        }

        /// <summary>
        /// Returns the first token of a command line: unquoted text up to the first space, or a
        /// quoted part including both quotes. For example, "C:\App Dir\app.exe" "%1" gives "C:\App
        /// Dir\app.exe" with its quotes. With no space, or no closing quote, the original untrimmed
        /// string is returned.
        /// </summary>
        public static string GetFirstSubString(string str)
        {
            string strActualText = str.Trim();
            // Check if the leading char is "
            int iFirstBlank;
            if ('"' != strActualText[0])
            {

                iFirstBlank = strActualText.IndexOf(' ');
                if (iFirstBlank < 0)
                {
                    return str;
                }
                
                return strActualText.Substring( 0, iFirstBlank);
            }
            else
            {
                // The search starts at index 1 so the opening quote is not found again; a missing
                // closing quote gives -1, which the test below catches.
                int iClosingDoubleQuotes = strActualText.IndexOf('"', 1);
                if (iClosingDoubleQuotes < 1)
                {
                    return str;
                }

                return strActualText.Substring(0, iClosingDoubleQuotes+1);
            }
        }

        /// <summary>
        /// Follows three steps in the classes root: .csv, then its default value naming the file
        /// type, then that type's shell\open\command default value. GetFirstSubString trims the
        /// command to its executable, which may keep its quotes. Any exception gives an empty
        /// string.
        /// </summary>
        public static string GetPathToCSVApp()
        {
            // the csv file association lives under HKCR; can't get those 
            // from windows vista without special rights
            try
            {
                RegistryKey key = Registry.ClassesRoot.OpenSubKey( ".csv" );
                if( null != key )
                {
                    // The empty value name reads the key's default value.
                    string strFileType = key.GetValue( string.Empty ).ToString();
                    key.Close();
                    RegistryKey CommandKey = Registry.ClassesRoot.OpenSubKey( strFileType + @"\shell\open\command" );
                    if( null != CommandKey )
                    {
                        string strCmdLine = CommandKey.GetValue( string.Empty ).ToString();
                        CommandKey.Close();
                        return GetFirstSubString( strCmdLine );
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
            
            return string.Empty;
        }
        
        /// <summary>
        /// True only means an open command was found; the executable itself is not checked on disk.
        /// </summary>
        public static bool IsCSVAppExist()
        {
            string strPath = GetPathToCSVApp();
            if( string.IsNullOrEmpty(strPath) )
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// The result file name is passed as the whole argument string. When no CSV program was
        /// found the path is empty, Process.Start throws, and the method returns false instead.
        /// </summary>
        public static bool LaunchCSV(string strFileName)
        {
            string strPath = GetPathToCSVApp();

            ProcessStartInfo psiLaunchCSV = new ProcessStartInfo( strPath, strFileName );

            try
            {
                Process.Start( psiLaunchCSV );  // Run the application with the specified arguments
            }
            catch
            {
                return false;
            }

            return true;

        }

        // Is input string decimal 0.00
        public static bool IsZeroValue(string strValue)
        {
            float fNum = 0.0f;
            try
            {
                // Convert.ToSingle parses with the current culture and returns 0 for null, so null
                // counts as zero, while text that is not a number gives false.
                fNum = Convert.ToSingle(strValue);
            }
            catch
            {
                return false;
            }

            // treat a small number as zero to get around float point percision
            float epsilon = 0.00000001f;
            // "0.00" and "-0.0" are zero here, but "0.0000001" (1e-7) is not below 1e-8 and counts
            // as non-zero.
            if (Math.Abs( fNum ) < epsilon)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // 6.00 to 6, 6.12 - No change
        public static string RemoveTrailingZero(string strValue)
        {
            // Only an exact ".00" ending is removed, so "6.10" and "6.0" stay unchanged.
            if (strValue.EndsWith(".00"))
            {
                return strValue.Remove(strValue.Length - 3);
            }

            return strValue;
        }

        /// <summary>
        /// Wraps the whole argument string in quotes and turns each quoted pair into an escaped
        /// \"...\" pair, so it can travel as one argument. For example, -o "C:\my dir\out" becomes
        /// "-o \"C:\my dir\out\"".
        /// </summary>
        public static string ProcessCmdLineArgsStr( string strArgs )
        {
            bool bInsideQuotes = false;
            int iPreQuote = -1;
            int iLastIndex = 0;

            StringBuilder sb = new StringBuilder();
            for(int i=0;i<strArgs.Length;i++)
            {
                if( '"' == strArgs[i] )
                {
                    if( bInsideQuotes )
                    {   // process the last one
                        // A zero iLastIndex means no pair has closed yet, so the copy starts at
                        // index 0; after that, the +1 skips the previous closing quote.
                        if( 0 == iLastIndex )
                        {
                            sb.Append(strArgs.Substring(iLastIndex, iPreQuote - iLastIndex));
                        }
                        else
                        {
                            sb.Append(strArgs.Substring(iLastIndex + 1, iPreQuote - 1 - iLastIndex));
                        }
                        string strQuotedArgs = "\\\"" + strArgs.Substring(iPreQuote+1, i-iPreQuote-1) + "\\\"";
                        sb.Append( strQuotedArgs );

                        // The closing quote's index marks where the next copied segment begins.
                        iLastIndex = i;
                        bInsideQuotes = false;
                        
                    }
                    else // record the pos of the first quotes
                    {
                        bInsideQuotes = true;
                        iPreQuote = i;
                    }
                }
            }

            // With no closed pair (no quote at all, or an unmatched one) the loop appended
            // nothing, so the whole input is copied.
            if( 0 == iLastIndex )
            {
                sb.Append(strArgs);
            }
            else
            {   // the text after the last closing quote, an unmatched quote included
                sb.Append(strArgs.Substring(iLastIndex + 1));
            }

            return "\"" + sb + "\"";

        }

        /// <summary>
        /// Returns the text after the last backslash, so "C:\dir\a.csv" gives "a.csv". Forward
        /// slashes are not separators here, and no backslash, one only at index 0, or a trailing
        /// backslash all give an empty string.
        /// </summary>
        public static string GetFileNameFromPath( string path )
        {
            int lastslashIndex = path.LastIndexOf("\\");
            if (lastslashIndex <= 0)
            {
                return string.Empty;
            }
            return path.Remove(0, lastslashIndex + 1);

        }
        public static string RemoveDupSlash( string path )
        {
            bool metSlash = false;
            StringBuilder sb = new StringBuilder();
            for(int i=0;i<path.Length;i++)
            {
                if( path[i] == '/' )
                {
                    if( !metSlash )
                    {
                        metSlash = true;
                        sb.Append( path[i] );
                    }
                }
                else
                {
                    // Both branches append the character; only the flag reset differs.
                    if( metSlash ) 
                    {
                        metSlash = false;
                        sb.Append( path[i] );
                    }
                    else
                    {
                        sb.Append( path[i] );
                    }

                }
            }
            return sb.ToString();
        }

        // given a file name, return its URL format
        // e.g. c:\testa\testb.c => c:/testa/testb.c
        //      c:/testa/testb.c => c:/testa/testb.c
        public static string GetURLFromFileName( string fileName )
        {
            // Doubled backslashes become "//" here and are then collapsed, so "c:\\a\b" also gives
            // "c:/a/b".
            return RemoveDupSlash( fileName.Replace( '\\', '/' ) );            
        }

        /// <summary>
        /// Returns a message instead of throwing: "path: Deleted" plus a newline on success, or
        /// "Unable to delete: " with the reason when a delete throws. A path that is neither a file
        /// nor a directory gives an empty string. Directory.Delete is not recursive, so a non-empty
        /// directory fails.
        /// </summary>
        public static string RemoveAFile(string path)
        {
            bool bIsFile = true;
            string strMsg = string.Empty;
            // Try to remove a file or directory, catch the exception and return it as the message
            try
            {
                bool bNeedPrintMsg = false;
                if (File.Exists(path) && (!Directory.Exists(path)))  //is a file
                {
                    File.Delete(path);
                    // Doubled backslashes are collapsed for display.
                    strMsg = path.Replace("\\\\", "\\");
                    bNeedPrintMsg = true;
                }
                else if (!File.Exists(path) && Directory.Exists(path))       // is a directory
                {
                    bIsFile = false;
                    Directory.Delete(path);
                    strMsg = path.Replace("\\\\", "\\");
                    bNeedPrintMsg = true;
                }

                if( bNeedPrintMsg )
                {
                    strMsg = strMsg + ": " + Util.DELETEMSG + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                strMsg = Util.UNABLEDELETEMSG + ": ";
                // Only directory failures quote the path; file failures rely on the exception
                // message.
                if (!bIsFile)
                {
                    strMsg = strMsg + "'";
                    strMsg = strMsg + path.Replace("\\\\", "\\");
                    strMsg = strMsg + "'";
                    strMsg = strMsg + ": ";
                }
                strMsg =  strMsg + ex.Message;
                // A newline is added only when the message lacks one, so every result ends as a
                // single terminated line.
                if (!ex.Message.EndsWith("\n")) { strMsg = strMsg + Environment.NewLine; }
            }

            return strMsg;
        }

        // / => \ etc.
        public static string ToBackSlash(string path)
        {
            // One pass of Replace handles pairs left to right: "c:/a//b" gives "c:\a\b", but a run
            // of three slashes still leaves two backslashes.
            return path.Replace('/', '\\').Replace("\\\\", "\\");
        }

    }
}
