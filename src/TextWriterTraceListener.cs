#define DEBUG
using System;
using System.Diagnostics;
using System.IO;

namespace ticker_app
{
    /// <summary>
    /// Trace listener that writes stqlog.txt into the first STQ directory that exists, or else into
    /// \Windows. Each start overwrites the file. Every write reaches the file at once, so a
    /// program that ends without disposing the listener loses no line.
    /// </summary>
    public class TextWriterTraceListener : TraceListener
    {
        public StreamWriter sw;

        public TextWriterTraceListener()
        {
            if (Directory.Exists("\\Program Files\\STQ"))
            {
                try
                {
                    sw = new StreamWriter("\\Program Files\\STQ\\stqlog.txt");
                }
                catch
                {
                    // A failed open leaves sw null, and every later write then does nothing.
                    sw = null;
                }
            }
            else if (Directory.Exists("\\Storage Card\\Program Files\\STQ"))
            {
                try
                {
                    sw = new StreamWriter("\\Storage Card\\Program Files\\STQ\\stqlog.txt");
                }
                catch
                {
                    sw = null;
                }
            }
            else
            {
                try
                {
                    sw = new StreamWriter("\\Windows\\stqlog.txt");
                }
                catch
                {
                    sw = null;
                }
            }
            if (sw != null)
            {
                sw.AutoFlush = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (sw != null)
            {
                sw.Close();
            }
        }

        public override void Write(string message)
        {
            if (sw != null)
            {
                sw.Write(message);
            }
        }

        /// <summary>
        /// Each line gets a local timestamp prefix. Write errors are swallowed here, unlike in
        /// Write.
        /// </summary>
        public override void WriteLine(string message)
        {
            try
            {
            if (sw != null)
            {
                sw.Write(DateTime.Now.ToString());
                sw.Write(" ");
                sw.WriteLine(message);
            }
            }
            catch
            {
            }
        }
    }
}
