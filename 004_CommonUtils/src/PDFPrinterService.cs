/*
 * Writes the given PDF bytes to a temporary file with a .pdf extension, hands that file to a
 * separate process for printing, waits for that process to end and then deletes the file. When an
 * executable name was given to the constructor, that program is started from the executing
 * assembly's directory with a print-to-default argument. Otherwise the shell "print" verb picks
 * whatever handler is registered for PDFs. Failures while starting or waiting for the process come
 * back through the error out-parameter instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Common.Utils
{
    public class PDFPrinterService : IPrinterService
    {
        private readonly string PDFPrinterExecutable;

        /// <summary>
        /// Null, the default, selects the shell print verb; a relative name is combined with the
        /// assembly directory below.
        /// </summary>
        public PDFPrinterService(string externalPDFExecutable = null)
        {
            PDFPrinterExecutable = externalPDFExecutable;
        }

        #region IPrinterService Members

        public void Print(out string error, byte[] file, string filename)
        {
            // An empty array returns before any temp file exists.
            if (file.Length == 0)
            {
                error = "PDF file is required.";
                return;
            }

            //Get a temp file name
            string fileName = Path.GetTempFileName();

            // Set here so every path past this point leaves error assigned; only the catch below
            // overwrites it.
            error = string.Empty;

            // output to a temp file with PDF extention
            File.Move(fileName, fileName + ".pdf");
            fileName += ".pdf";

            using (FileStream fs = File.Create(fileName, file.Length
                , FileOptions.None))
            {
                fs.Write(file, 0, file.Length);

                // Flush(true) pushes the bytes to disk before another process opens the file.
                fs.Flush(true);

            }

            //Start a process to print the file
            Process process = new Process();

            if (PDFPrinterExecutable != null)
                process.StartInfo = new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), PDFPrinterExecutable)
                };
      
            // The first block sets StartInfo only for the external executable, which then needs
            // the file argument; otherwise StartInfo is replaced with the shell-verb settings.
            if (PDFPrinterExecutable != null)
                process.StartInfo.Arguments = "-print-to-default \"" + fileName + "\"";
            else
                process.StartInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    Verb = "print",
                    UseShellExecute = true,
                    FileName = fileName
                };

            try
            {
                process.Start();
                // Waiting keeps the temp file in place until printing is done, because finally
                // deletes it.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                // delete the temp file created
                File.Delete(fileName);
            }
        }

        #endregion
    }
}
