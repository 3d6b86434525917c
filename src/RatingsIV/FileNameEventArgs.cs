/*
 * Event data that carries a target file name, an ExportType and the separator character in Commas.
 * All three are set by the constructor and cannot be changed from outside.
 */
using System;

namespace RatingsIV
{
    public class FileNameEventArgs: EventArgs
    {
        public string Filename { get; private set; }
        public ExportType ExportType { get; private set; }
        public char Commas { get; private set; }

        public FileNameEventArgs(string filename, ExportType exportType, char commas)
        {
            this.Filename = filename;
            this.ExportType = exportType;
            this.Commas = commas;
        }
    }
}
