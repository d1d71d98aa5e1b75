/*
 * Loads digital pattern files in order, resolving relative names against the test program
 * directory, and rethrows any failure as one exception naming the whole list.
 */
using System;
using System.IO;

namespace App.Template
{
    public static class TemplateDigital
    {
        public static void LoadPatterns(string[] patternFiles, bool isFullPath = false)
        {
            try
            {
                if (patternFiles == null)
                {
                    throw new Exception($"Wrong : Pattern file list is null");
                }
                foreach (string patFile in patternFiles)
                {
                    string patFilePath = "";
                    // With isFullPath each entry is used as given.
                    if (isFullPath)
                        patFilePath = patFile;
                    else
                        patFilePath = Path.Combine(Current.Customerdata.TestProgramDirectory, patFile);
                    // A missing file ends the loop; earlier files stay loaded, later ones are
                    // skipped.
                    if (File.Exists(patFilePath))
                    {
                        Ins.IO.Digital.Patterns(patFilePath).Load();
                    }
                    else
                    {
                        throw new Exception($"Wrong : Pattern file {patFile} don't exist.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Also wraps the null-list and missing-file errors, so their text is nested inside
                // this message.
                throw new Exception($"Wrong : Load Pattern file '" + (patternFiles == null ? "" : string.Join(",", patternFiles)) + "' occurred exception, exception message is " + ex.Message + ".");
            }
        }

    }
}
