/*
 * Specializes Session for performance counter output by widening the set of side files collected
 * with the session. The SearchForAdditionalFiles override runs from the base constructor and adds
 * a counter file. IsAdditionalFile accepts files that start with the session manager's prefix and
 * end in .asm, .il, .cl or .isa, then falls back to the base rules.
 */
#pragma warning disable 1591		// disable Missing XML comments warning (in generated code)
namespace LorbeVan.CLProfiler
{
    using System;
    using System.IO;

    public class PerformanceCounterSession : Session
    {
        public PerformanceCounterSession(string strName, string strWorkingDirectory, string strOutputDirectory, string strOutputFile, string strProjName)
            : base(strName, strWorkingDirectory, strOutputDirectory, strOutputFile, strProjName, ProfileType.ptPerformance)
        {
        }

        public override void SearchForAdditionalFiles()
        {
            base.SearchForAdditionalFiles();
            try
            {
                // The suffix is appended straight to OutputDirectory, with no separator and no
                // base name; any failure in this check is ignored.
                string counterFile = OutputDirectory + ".CounterFile.csl";
                if (File.Exists(counterFile))
                {
                    AddAdditionalFile(counterFile);
                }
            }
            catch
            {
            }
        }

        protected override bool IsAdditionalFile(string fileName)
        {
            string strFile = Path.GetFileName(fileName);
            // Both the prefix test and the extension test are case-sensitive and look at the file
            // name alone, not its directory.
            if (strFile.StartsWith(SessionManager.Instance.FilePrefix) && strFile.EndsWith(".asm"))
            {
                return true;
            }

            if (strFile.StartsWith(SessionManager.Instance.FilePrefix) && strFile.EndsWith(".il"))
            {
                return true;
            }

            if (strFile.StartsWith(SessionManager.Instance.FilePrefix) && strFile.EndsWith(".cl"))
            {
                return true;
            }
            if (strFile.StartsWith(SessionManager.Instance.FilePrefix) && strFile.EndsWith(".isa"))
            {
                return true;
            }

            return base.IsAdditionalFile(fileName);
        }
    }
}
