/*
 * Turns a log file holding one JSON object per line into one indented JSON array, for people to
 * read. The array is written beside the source file under the same name with 'formatted_' in
 * front. Paths come from IApplicationPath under the logs folder, and all file access goes through
 * an IFileSystem abstraction.
 */
using System.Collections.Generic;
using System.IO;
using SelviZa.Stelvio.Core.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelviZa.Stelvio.Logging
{
    public static class LogJsonFileUtility
    {
        private const string LOG_DIRECTORY_PATH = "logs";
        private const string TARGET_FILE_PREFIX = "formatted_";

        public static void FormatFileForViewing(System.IO.Abstractions.IFileSystem fileSystem,
            IApplicationPath applicationPath, string logFileName)
        {
            var source = fileSystem.FileInfo.FromFileName(applicationPath.GetFile(LOG_DIRECTORY_PATH, logFileName));

            // The logs folder is created even when the source file then turns out to be missing.
            if (!source.Directory.Exists) source.Directory.Create();

            if (fileSystem.File.Exists(source.FullName))
            {
                var fileArray = fileSystem.File.ReadAllLines(source.FullName);

                var json = new List<JObject>();

                // Every line is parsed on its own. A line that is not valid JSON throws, and
                // nothing is written.
                foreach (var item in fileArray) json.Add(JsonConvert.DeserializeObject<JObject>(item));

                var destinationFileContents =
                    JsonConvert.SerializeObject(json, Formatting.Indented);

                // For example, app.json is written out as formatted_app.json.
                var destinationFileName = TARGET_FILE_PREFIX + logFileName;

                var finalDestination =
                    fileSystem.FileInfo.FromFileName(applicationPath.GetFile(LOG_DIRECTORY_PATH,
                        destinationFileName));

                // WriteAllText replaces any earlier formatted file of the same name.
                fileSystem.File.WriteAllText(finalDestination.FullName, destinationFileContents);
            }
            else
            {
                throw new FileNotFoundException("Source log file was not found: " + source.FullName);
            }
        }
    }
}
