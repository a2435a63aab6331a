using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xaml;
using System.Xml;

namespace WindowsGame1
{
    /// <summary>
    /// DEBUG MODE ONLY!!!!  This class is not to be used when you actually want to record the frames for playback.  This
    /// class is a utility to help me debug certain types of hard to find bugs.  The problem with this class is it is written
    /// to be the lowest impact possible that way frames still come out without a massive chunk of havoc going along with it
    /// </summary>
    public class InputLogger
    {
        /// <summary>
        /// File name to save the output to.  If it is set, flush to file is enabled.  If not, it's disabled
        /// </summary>
        private string _fileName;
        private Thread writerThread;
        /// <summary>
        /// Setting any non-null value starts the writer thread unless it is still running, in which
        /// case it writes to the new name from its next pass. Setting null makes the writer stop
        /// after its current pass. The writer is a background thread, so it never keeps the
        /// process alive.
        /// </summary>
        public String FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                if (value != null && (writerThread == null || !writerThread.IsAlive))
                    (writerThread = new Thread(frameLogFileThread) { IsBackground = true }).Start();
            }
        }

        /// <summary>
        /// This accumulates frames async so they're always out of the way of the main loop
        /// </summary>
        private ConcurrentQueue<FrameDebugInfo> q = new ConcurrentQueue<FrameDebugInfo>();

        /// <summary>
        /// Only enqueues, so the caller pays no file I/O; frames logged while FileName is null are
        /// dropped.
        /// </summary>
        public void LogFrameIfEnabled(FrameDebugInfo frame)
        {
            if (FileName == null)
                return;

            q.Enqueue(frame);
        }

        /// <summary>
        /// Writes out all the frames to file, one XAML document per frame, followed by two blank lines.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="System.Exception"></exception>
        void frameLogFileThread()
        {
            var dequeued = false;
            FrameDebugInfo frame = null;

            // FileName is read again on each pass so that setting it to null stops the loop.
            while (FileName != null)
            {
                // Sleeps only after a pass that found nothing. While frames are queued the loop
                // drains them back to back.
                if (!dequeued)
                    Thread.Sleep(500);

                // Copied once so that this pass writes to a single file even if FileName changes
                // on another thread.
                var fileNameCache = FileName;

                dequeued = q.TryDequeue(out frame);
                if (dequeued && fileNameCache != null)
                {
                    try
                    {
                        // Each frame opens, writes and closes the file, so nothing stays open
                        // between frames.
                        var writer = File.AppendText(fileNameCache);
                        var settings = new XmlWriterSettings();
                        settings.Indent = true;
                        settings.NewLineChars = Environment.NewLine;
                        settings.NewLineHandling = NewLineHandling.Replace;
                        // One XAML document per frame; GetFrames relies on the indented layout to
                        // find where each document ends.
                        FilesHelper.SaveXaml(XmlTextWriter.Create(writer, settings), frame);
                        writer.Flush();
                        writer.Close();

                        // Two blank lines separate documents. GetFrames skips them, because an
                        // empty line adds no bytes.
                        File.AppendAllLines(fileNameCache, new string[] { "", "" });
                    }
                    catch (ArgumentNullException)
                    {
                        // All exceptions are rethrown, and nothing catches them on this thread, so
                        // a write failure ends the process.
                        throw;
                    }
                    catch (System.Security.SecurityException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The log file is a series of XAML documents written one after another.  This function reads
        /// the file line by line and returns each frame as soon as its document is complete.
        /// </summary>
        /// <param name="fileName">The log file to read</param>
        /// <returns>The frames stored in the file</returns>
        public IEnumerable<FrameDebugInfo> GetFrames(string fileName)
        {
            var en = new UTF8Encoding();

            using (var fileStream = File.OpenRead(fileName))
            using (var reader = new StreamReader(fileStream))
            {
                String line;

                var m = new MemoryStream();
                while ((line = reader.ReadLine()) != null)
                {
                    // The line goes back to UTF-8, as the writer wrote it. Line breaks are not
                    // written, which XAML treats as whitespace between elements.
                    m.Write(en.GetBytes(line), 0, en.GetByteCount(line));

                    // A document ends either at a closing root tag on its own line or at a
                    // self-closing root element. This depends on the indented layout that the
                    // writer produces.
                    if (line.Equals("</FrameDebugInfo>") || (line.StartsWith("<FrameDebugInfo ") && line.EndsWith(" />")))
                    {
                        m.Seek(0, SeekOrigin.Begin);

                        FrameDebugInfo frame = null;
                        // The reader wrapping m is not disposed, so m stays usable for the next
                        // frame.
                        var str = new StreamReader(m).ReadToEnd();
                        try
                        {
                            frame = (FrameDebugInfo)FilesHelper.LoadXaml(XmlReader.Create(new StringReader(str)));
                        }
                        catch (ArgumentNullException)
                        {
                            throw;
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                        // reset the buffer for the next frame
                        m.Seek(0, SeekOrigin.Begin);
                        // Truncating the stream matters: rewinding alone would leave the tail of a
                        // longer earlier frame behind.
                        m.SetLength(0);

                        // Frames are yielded lazily, so the file stays open until enumeration ends
                        // or the enumerator is disposed.
                        yield return frame;
                    }
                }
            }
        }
    }
}
