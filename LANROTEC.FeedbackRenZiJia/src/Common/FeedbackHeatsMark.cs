/*
 * Saves an integer array of heat values to an XML file and reads it back with XmlSerializer. Load
 * and Save build the serializer from the same type, so a file written by Save can be read by Load.
 */
using System.IO;
using System.Xml.Serialization;

namespace LANROTEC.FeedbackRenZiJia.Common
{
    public class FeedbackHeatsMark
    {
        public int[] heats;

        /// <summary>
        /// Returns null instead of throwing when the file cannot be opened or its XML does not
        /// deserialize, so callers must check the result for null.
        /// </summary>
        public static FeedbackHeatsMark Load(string path)
        {
            try
            {
                using (Stream stream = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    XmlSerializer s = new XmlSerializer(typeof(FeedbackHeatsMark));
                    FeedbackHeatsMark data = (FeedbackHeatsMark)s.Deserialize(stream);
                    stream.Dispose();
                    return data;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. Unlike Load, errors from opening or
        /// serializing reach the caller.
        /// </summary>
        public void Save(string path)
        {
            using (Stream stream = new FileStream(path, System.IO.FileMode.Create))
            {
                XmlSerializer s = new XmlSerializer(typeof(FeedbackHeatsMark));
                s.Serialize(stream, this);
                stream.Dispose();
            }
        }
    }
}
