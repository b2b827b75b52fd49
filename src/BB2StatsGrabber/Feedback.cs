/*
 * FeedbackMessage holds a typed message and optional details. Its constructor also appends one
 * tab-separated line with timestamp, type, message and details to Log.txt in a BB2Stats folder
 * under the common application data directory. Any logging error is swallowed, so creating a
 * message never fails because of the file.
 */
using System;
using System.IO;

namespace BB2StatsGrabber
{
    public class FeedbackMessage
    {
        public string Message
        {
            get;
            set;
        }

        public string Details
        {
            get;
            set;
        }

        public FeedbackMessageType MessageType
        {
            get; set;
        }

        public FeedbackMessage(FeedbackMessageType aType, string aMessage, string aDetailedMessage = "")
        {
            MessageType = aType;
            Message = aMessage;
            Details = aDetailedMessage;

            // log this for text file as well
            // Log that this thing happened
            try
            {
                string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BB2Stats");
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }

                logPath = Path.Combine(logPath, "Log.txt");
                File.AppendAllText(logPath,
                    String.Format("{0}\t[{1}]\t{2}\t{3}" + Environment.NewLine,
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        aType.ToString(),
                        aMessage,
                        aDetailedMessage));

                // Rotate the file
                FileInfo fi = new FileInfo(logPath);
                // Rotation runs after the append. Once the log exceeds 1,024,000 bytes it is
                // renamed to Log.txt.bak, replacing any older backup, and the next message starts
                // a new Log.txt.
                if (fi.Length > 1024 * 1000)
                {
                    if (File.Exists(logPath + ".bak"))
                    {
                        File.Delete(logPath + ".bak");
                    }
                    File.Move(logPath, logPath + ".bak");
                }
            }
            catch
            {
            }
        }
    }

}
