/*
 * Keeps everything written to it under one lock: the full text for WrittenText and the line not
 * yet ended. Write(string) and Write(char[], int, int) feed every character through Write(char).
 * So every write path updates both buffers, and each '\n' raises WriteLineOut with the finished
 * line.
 */
using System;
using System.IO;
using System.Text;

namespace FISCA.Internal
{
    /// <summary>
    /// 診斷模式下的主控台輸出：保留所有寫入的文字，並於每寫完一行時引發 WriteLineOut。
    /// </summary>
    public class RTOutWriter : TextWriter
    {
        private readonly object SyncRoot = new object();
        private readonly StringBuilder Written = new StringBuilder();
        /// <summary>
        /// Holds only the characters since the last '\n'; setting Length to 0 empties it for the
        /// next line.
        /// </summary>
        private readonly StringBuilder CurrentLine = new StringBuilder();

        public override Encoding Encoding
        {
            get { return Encoding.Unicode; }
        }

        /// <summary>
        /// 每寫完一行(遇到 \n)時引發，參數為該行文字(不含換行字元)。
        /// </summary>
        public event EventHandler<WriteLineOutEventArgs> WriteLineOut;

        public override void Write(char value)
        {
            string line = null;

            lock (SyncRoot)
            {
                Written.Append(value);

                if (value == '\n')
                {
                    // For "ab\r\n", Written gets all four characters; at '\n' CurrentLine is
                    // "ab\r", which is trimmed and raised as "ab". A lone '\r' with no '\n' raises
                    // nothing.
                    line = CurrentLine.ToString().TrimEnd('\r');
                    CurrentLine.Length = 0;
                }
                else
                    CurrentLine.Append(value);
            }

            // Raised outside the lock, so a handler that writes again cannot deadlock.
            if (line != null)
                WriteLineOut?.Invoke(this, new WriteLineOutEventArgs(line));
        }

        public override void Write(string value)
        {
            // A null string writes nothing and raises nothing.
            if (value == null) return;

            foreach (char c in value)
                Write(c);
        }

        public override void Write(char[] buffer, int index, int count)
        {
            for (int i = index; i < index + count; i++)
                Write(buffer[i]);
        }

        /// <summary>
        /// 到目前為止寫入的全部文字。
        /// </summary>
        public string WrittenText
        {
            get
            {
                // Taking the same lock means the snapshot never contains half of a Write(char).
                lock (SyncRoot)
                    return Written.ToString();
            }
        }
    }

    public class WriteLineOutEventArgs : EventArgs
    {
        public WriteLineOutEventArgs(string line)
        {
            Line = line;
        }

        /// <summary>
        /// 寫出的一行文字，不含換行字元。
        /// </summary>
        public string Line { get; private set; }
    }
}
