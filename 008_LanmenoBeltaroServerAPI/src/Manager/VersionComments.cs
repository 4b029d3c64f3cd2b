/*
 * Two comment records are kept as files in a solution folder: HistoryComments is written and read
 * with XmlSerializer as Comments.xml, and VersionComments is written and read with Json.NET as
 * Comments.json. VersionComments.Load reads the JSON file, but if only a Comments.xml is present
 * it first parses that file into a new Comments.json and deletes the XML. Copy and Load look for
 * Comments.json first and fall back to Comments.xml, so a folder may hold either format.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.Server.API.Manager
{
    /// <summary>
    /// One update or rollback: who made it, when, with what comments, and the version comments that
    /// go with it.
    /// </summary>
    public class HistoryComments
    {
        public enum ActionType { Update, Rollback }

        private const string FileName = "Comments.xml";

        public ActionType Action { get; set; }
        public string User { get; set; }
        public DateTime Date { get; set; }
        public string Comments { get; set; }
        public VersionComments Version { get; set; }

        public void Save(string path)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(HistoryComments));
            // File.CreateText overwrites an existing Comments.xml and fails if the folder does not
            // exist.
            using (StreamWriter sw = File.CreateText(Path.Combine(path, FileName)))
            {
                serializer.Serialize(sw, this);
            }
        }

        public static HistoryComments Load(string path)
        {
            string commentsPath = Path.Combine(path, FileName);
            // A missing file is an error here; Load never returns null.
            if (!File.Exists(commentsPath))
                throw new Exception(string.Format("Comments file [{0}] does not exist.", commentsPath));

            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(HistoryComments));
            using (FileStream sr = File.OpenRead(commentsPath))
            {
                return (HistoryComments)serializer.Deserialize(sr);
            }
        }
    }

    /// <summary>Information relevant to a file or the whole update.</summary>
    public class VersionComments : ISerializable
    {
        /// <summary>
        /// Who changed which file, and when; the ISerializable keys "fileName", "user" and "date"
        /// must be the same here and in GetObjectData.
        /// </summary>
        public class FileUpdateData : ISerializable
        {
            public string FileName { get; set; } = string.Empty;

            public string User { get; set; } = string.Empty;

            public DateTime Date { get; set; }

            /// <summary>Instantiate via VersionComments[.Save]</summary>
            internal FileUpdateData() { }

            /// <summary>
            /// Serialization constructor; it reads the same keys that GetObjectData writes.
            /// </summary>
            private FileUpdateData(SerializationInfo info, StreamingContext context)
            {
                FileName = info.GetString("fileName");
                User = info.GetString("user");
                Date = info.GetDateTime("date");
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("fileName", FileName);
                info.AddValue("user", User);
                info.AddValue("date", Date);
            }

            internal static FileUpdateData Create(string fileName, string user, DateTime created) =>
                new FileUpdateData { FileName = fileName, User = user, Date = created };
        }

        /// <summary>
        /// Same file name that HistoryComments uses, so a Comments.xml in a folder is parsed by the
        /// legacy path below.
        /// </summary>
        private const string LegacyXmlFileName = "Comments.xml";
        private const string FileName = "Comments.json";

        public string Comments { get; set; } = string.Empty;

        /// <summary>
        /// Starts as an empty object so the legacy parser can set its fields without a null check.
        /// </summary>
        public FileUpdateData SolutionFileData { get; set; } = new FileUpdateData();

        /// <summary>Instantiate via VersionComments[.Load]</summary>
        internal VersionComments() { }

        private VersionComments(SerializationInfo info, StreamingContext context)
        {
            Comments = info.GetString("comments");
            SolutionFileData = (FileUpdateData)info.GetValue("solutionFileData", typeof(FileUpdateData));
        }

        /// <summary>
        /// Overwrites any Comments.json in the folder, written indented.
        /// </summary>
        public void Save(string path)
        {
            using (StreamWriter sw = File.CreateText(Path.Combine(path, FileName)))
            {
                using (var writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Formatting.Indented;
                    JsonSerializer.Create().Serialize(writer, this);
                }
            }
        }

        /// <summary>
        /// The JSON file wins when present; otherwise the XML file is converted into it first, and
        /// the JSON file is then read the same way in both cases. If neither exists, the error
        /// names the XML path, not the JSON one.
        /// </summary>
        public static VersionComments Load(string path)
        {
            string filePath = Path.Combine(path, FileName);
            if (!File.Exists(filePath))
            {
                var xmlFilePath = Path.Combine(path, LegacyXmlFileName);

                if (!File.Exists(xmlFilePath))
                {
                    throw new FileNotFoundException(string.Format("Comments file [{0}] does not exist.", xmlFilePath));
                }

                UpdateFromLegacyXmlFile(xmlFilePath, path);
            }

            using (StreamReader sw = File.OpenText(filePath))
            {
                using (var reader = new JsonTextReader(sw))
                {
                    return JsonSerializer.Create().Deserialize<VersionComments>(reader);
                }
            }
        }

        /// <summary>
        /// Writes a JSON file whose Comments and SolutionFileData are null, so a later Load finds a
        /// file but hands back those nulls.
        /// </summary>
        public static void SaveEmpty(string path)
        {
            var emptyComments = new VersionComments
            {
                Comments = null,
                SolutionFileData = null
            };
            emptyComments.Save(path);
        }

        /// <summary>
        /// The destination keeps the source's format: a JSON source gives Comments.json, and an
        /// XML-only source gives Comments.xml. The source is checked before the destination folder,
        /// and an existing destination file is overwritten.
        /// </summary>
        public static void Copy(string sourcePath, string destinationPath)
        {
            string sourceFile = Path.Combine(sourcePath, FileName);
            string destinationFile = Path.Combine(destinationPath, FileName);

            if (!File.Exists(sourceFile))
            {
                sourceFile = Path.Combine(sourcePath, LegacyXmlFileName);
                destinationFile = Path.Combine(destinationPath, LegacyXmlFileName);

                if (!File.Exists(sourceFile))
                {
                    throw new FileNotFoundException(string.Format("Comments file [{0}] does not exist.", sourceFile));
                }
            }

            if (!Directory.Exists(destinationPath))
                throw new DirectoryNotFoundException(string.Format("Destination directory [{0}] does not exist.", destinationPath));

            File.Copy(sourceFile, destinationFile, true);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("comments", Comments);
            info.AddValue("solutionFileData", SolutionFileData);
        }

        /// <summary>
        /// Walks every node flatly and matches by element name alone, ignoring nesting. For a
        /// matched start tag, Read moves onto its text, ReadContentAsString or
        /// ReadContentAsDateTime takes the value, and the last Read steps past the closing tag. If
        /// a name occurs more than once, the later value wins: in a file holding a top-level User
        /// and a nested User, the nested one is kept.
        /// </summary>
        private static void UpdateFromLegacyXmlFile(string xmlFilePath, string updatedFilePath)
        {
            var comments = new VersionComments();
            using (FileStream sr = File.OpenRead(xmlFilePath))
            {
                using (var reader = System.Xml.XmlReader.Create(sr))
                {
                    reader.Read();
                    while (reader.ReadState != System.Xml.ReadState.EndOfFile)
                    {
                        switch (reader.Name)
                        {
                            case "Comments":
                                reader.Read();
                                comments.Comments = reader.ReadContentAsString();
                                reader.Read();
                                break;

                            case "FileName":
                                reader.Read();
                                comments.SolutionFileData.FileName = reader.ReadContentAsString();
                                reader.Read();
                                break;

                            case "User":
                                reader.Read();
                                comments.SolutionFileData.User = reader.ReadContentAsString();
                                reader.Read();
                                break;

                            case "Date":
                                reader.Read();
                                comments.SolutionFileData.Date = reader.ReadContentAsDateTime();
                                reader.Read();
                                break;

                            default:
                                reader.Read();
                                break;
                        }
                    }
                }
            }
            // The JSON file is saved before the XML file is deleted, so a failed save leaves the
            // legacy file in place.
            comments.Save(updatedFilePath);
            File.Delete(xmlFilePath);
        }
    }
}
