/*
 * Keeps one XML file of recently used drawing elements in a subfolder of the database directory,
 * shared by all video analyses. Loading waits briefly while the file is locked, parses each
 * recentelement with its property children, drops some element types and folds equal entries
 * together. It returns null instead of throwing when anything fails. Saving reads the current file
 * through the same loader, merges in the analysis's elements, puts pinned ones first and keeps at
 * most twenty. It then builds the XML in memory and overwrites the file while holding
 * DatabaseContext.Lock.
 */
using Once.VideoAnalyser.Database.db;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace Once.VideoAnalyser.DAL
{
    public static class RecentElements
    {
        /// <summary>
        /// The subfolder is fixed under the default database directory. SaveRecentElementsToFile
        /// creates it if needed before writing.
        /// </summary>
        public static string GetRecentElementsDirectoryPath()
        {
            return Path.Combine(DatabaseContext.GetDefaultDatabaseDirectoryPath(), "recentelements");
        }

        /// <summary>
        /// A fixed file name that LoadRecentElementsGlobal and SaveRecentElementsGlobal both join
        /// to GetRecentElementsDirectoryPath.
        /// </summary>
        public static string RecentElementsFilenameGlobal
        {
            get
            {
                return "drawViewRecentElementsGlobal.xml";
            }
        }

        /// <summary>
        /// Returns null for a null or empty path or when parsing throws, and a possibly empty list
        /// otherwise, so callers must tell null apart from no elements. A missing file is not an
        /// error here: __LoadRecentElements then returns an empty list.
        /// </summary>
        public static IEnumerable<DBRecentElement> LoadRecentElementsFromFile(string filepath)
        {
            IEnumerable<DBRecentElement> recentElements = null;

            DatabaseContext.Log?.Invoke($"Load global recent drawing elements");

            int counter = 0;
            if (string.IsNullOrEmpty(filepath))
            {
                return null;
            }

            // Polls at most ten times with 100 ms pauses, about one second in all. If the file is
            // still locked after that, the read is attempted anyway and any failure is caught
            // below.
            while (DatabaseContext.IsFileLocked(new FileInfo(filepath)) && counter < 10)
            {
                ++counter;
                DatabaseContext.Log?.Invoke($"file is locked: {filepath}");

                //Wait for unlock
                Task.Delay(100).Wait();
            }

            // Malformed XML or a missing or non-numeric interactionCount makes the parse throw.
            // The error is logged and null is returned, and elements already read are discarded.
            try
            {
                recentElements = __LoadRecentElements(filepath);
            }
            catch (Exception e)
            {
                DatabaseContext.Log?.Invoke($"Problem loading global xml elements: {e.ToString()}");
            }
            return recentElements;
        }

        /// <summary>
        /// Reads each recentelement below the first recentelements node and merges entries that
        /// compare equal by adding their counts. For example, two equal entries with counts 3 and 4
        /// become one with 7. The first occurrence is kept, so its IsPinned and properties win.
        /// </summary>
        public static IEnumerable<DBRecentElement> __LoadRecentElements(string filepath)
        {
            List<DBRecentElement> dbRecentElements = new List<DBRecentElement>();

            if (!string.IsNullOrEmpty(filepath) && File.Exists(filepath))
            {
                using (var reader = XmlReader.Create(filepath))
                {
                    if (reader.ReadToFollowing("recentelements"))
                    {
                        while (reader.ReadToFollowing("recentelement"))
                        {
                            // ReadSubtree limits the inner parse to this one element. Disposing it
                            // leaves the outer reader at the element's end, so the next
                            // ReadToFollowing finds the following sibling.
                            using (var elementReader = reader.ReadSubtree())
                            {
                                foreach (var element in LoadRecentElementsFromXmlReader(elementReader))
                                {
                                    // These types are never returned from the file.
                                    // SaveRecentElementsToFile filters out only the first two, so
                                    // ExportOverlay entries from an analysis can be written but
                                    // are dropped again on the next load.
                                    if (element.Type == "Text2DStaticTracking" ||
                                        element.Type == "Text2DWithNumber" ||
                                        element.Type == "ExportOverlay")
                                    {
                                        continue;
                                    }

                                    if (dbRecentElements.Any(s => s.Equals(element)))
                                    {
                                        dbRecentElements.First(s => s.Equals(element)).InteractionCount += element.InteractionCount;
                                    }
                                    else
                                    {
                                        dbRecentElements.Add(element);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return dbRecentElements;
        }

        /// <summary>
        /// Yields one element per recentelement start tag. With a subtree from
        /// __LoadRecentElements, the first Read lands on that subtree's root, so exactly that
        /// element is yielded. Results are produced lazily, so the reader must stay open until
        /// enumeration ends.
        /// </summary>
        public static IEnumerable<DBRecentElement> LoadRecentElementsFromXmlReader(XmlReader xmlReader)
        {
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "recentelement")
                {
                    DBRecentElement recentElement = new DBRecentElement();
                    recentElement.Type = xmlReader.GetAttribute("type");
                    // int.Parse throws when the attribute is missing or not a number. ispinned is
                    // optional and defaults to false.
                    recentElement.InteractionCount = int.Parse(xmlReader.GetAttribute("interactionCount"));
                    recentElement.IsPinned = xmlReader.GetAttribute("ispinned") != null ? bool.Parse(xmlReader.GetAttribute("ispinned")) : false;

                    recentElement.Properties = new List<DBDrawingSymbolProperty>();

                    // Properties come from the next properties element.
                    // SaveRecentElementsToXmlWriter always writes one, even when it is empty.
                    xmlReader.ReadToFollowing("properties");
                    foreach (var property in LoadRecentElementPropertiesFromXmlReader(xmlReader.ReadSubtree()))
                    {
                        recentElement.Properties.Add(property);
                    }

                    yield return recentElement;
                }
            }
        }

        /// <summary>
        /// Yields one property per property element in the given subtree, copying name, value and
        /// dataType as strings. An absent attribute gives null.
        /// </summary>
        public static IEnumerable<DBDrawingSymbolProperty> LoadRecentElementPropertiesFromXmlReader(XmlReader xmlReader)
        {
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "property")
                {
                    DBDrawingSymbolProperty property = new DBDrawingSymbolProperty()
                    {
                        Name = xmlReader.GetAttribute("name"),
                        Value = xmlReader.GetAttribute("value"),
                        DataType = xmlReader.GetAttribute("dataType"),
                    };
                    yield return property;
                }
            }
        }

        public static IEnumerable<DBRecentElement> LoadRecentElementsGlobal()
        {
            return LoadRecentElementsFromFile(Path.Combine(GetRecentElementsDirectoryPath(), RecentElementsFilenameGlobal));
        }

        /// <summary>
        /// Returns false without touching the file when the path is empty or the analysis has no
        /// recent elements. videoAnalysis itself must not be null. File entries enter the merge
        /// before analysis entries, so on equal counts they keep their earlier place after sorting.
        /// </summary>
        public static bool SaveRecentElementsToFile(string filePath, DBVideoAnalysis videoAnalysis)
        {
            bool isSaved = false;
            DatabaseContext.Log?.Invoke($"ExportRecentElementsGlobal");
            DatabaseContext.Log?.Invoke($"-filepath: {filePath}");

            if (!string.IsNullOrEmpty(filePath) && videoAnalysis.RecentDrawingElements != null && videoAnalysis.RecentDrawingElements.Count > 0)
            {
                // If the read fails this is null, and the save goes on with only the analysis's
                // elements, replacing the file.
                var globalRecentElements = LoadRecentElementsFromFile(filePath)?.ToList();

                List<DBRecentElement> newDBRecentElements = new List<DBRecentElement>();
                if (globalRecentElements != null && globalRecentElements.Any())
                {
                    foreach (var globalElement in globalRecentElements)
                    {
                        if (globalElement.Type == "Text2DStaticTracking" ||
                            globalElement.Type == "Text2DWithNumber")
                        {
                            continue;
                        }

                        // Equal entries keep the larger count rather than the sum, so saving the
                        // same analysis twice does not inflate counts.
                        if (!newDBRecentElements.Any(a => a.Equals(globalElement)))
                        {
                            newDBRecentElements.Add(globalElement);
                        }
                        else
                        {
                            var recentSymbolAnalysis = newDBRecentElements.First(a => a.Equals(globalElement));
                            if (recentSymbolAnalysis != null && recentSymbolAnalysis.InteractionCount != globalElement.InteractionCount)
                            {
                                recentSymbolAnalysis.InteractionCount = Math.Max(recentSymbolAnalysis.InteractionCount, globalElement.InteractionCount);
                            }
                        }
                    }
                }

                if (videoAnalysis.RecentDrawingElements.Any())
                {
                    foreach (var recentSymbolAnalysis in videoAnalysis.RecentDrawingElements.ToList())
                    {
                        if (recentSymbolAnalysis.Type == "Text2DStaticTracking" ||
                            recentSymbolAnalysis.Type == "Text2DWithNumber")
                        {
                            continue;
                        }

                        // Analysis objects are added by reference, so a later equal analysis entry
                        // changes the count on that same object.
                        if (!newDBRecentElements.Any(a => a.Equals(recentSymbolAnalysis)))
                        {
                            newDBRecentElements.Add(recentSymbolAnalysis);
                        }
                        else
                        {
                            DBRecentElement newDBRecentElement = newDBRecentElements.First(a => a.Equals(recentSymbolAnalysis));
                            if (newDBRecentElement != null && newDBRecentElement.InteractionCount != recentSymbolAnalysis.InteractionCount)
                            {
                                newDBRecentElement.InteractionCount = Math.Max(newDBRecentElement.InteractionCount, recentSymbolAnalysis.InteractionCount);
                            }

                            // The analysis's pinned state overrides the file's, so unpinning in
                            // the analysis is saved too.
                            if (newDBRecentElement.IsPinned != recentSymbolAnalysis.IsPinned)
                            {
                                newDBRecentElement.IsPinned = recentSymbolAnalysis.IsPinned;
                            }
                        }
                    }
                }

                if (newDBRecentElements.Any())
                {
                    // Pinned elements come before unpinned ones, each group sorted by descending
                    // count, before the list is cut to twenty. With 3 pinned and 25 unpinned
                    // elements, the 3 pinned stay and the 17 most used unpinned follow.
                    var pinned = newDBRecentElements.Where(a => a.IsPinned == true).OrderByDescending(a => a.InteractionCount).ToList();
                    var notpinned = newDBRecentElements.Where(a => a.IsPinned == false).OrderByDescending(a => a.InteractionCount).ToList();

                    newDBRecentElements = pinned.Concat(notpinned).Take(20).ToList();
                }

                if (newDBRecentElements.Any())
                {
                    // Only the write runs under the shared lock. The finally block releases it
                    // even when writing throws.
                    DatabaseContext.Lock.Wait();
                    try
                    {
                        XmlWriterSettings settings = new XmlWriterSettings()
                        {
                            Indent = true,
                            IndentChars = "\t",
                            NewLineOnAttributes = true,
                        };

                        // The whole document is built in memory first, so the file is opened and
                        // truncated only after serialization has finished.
                        using (var memstream = new MemoryStream())
                        {
                            using (var writer = XmlWriter.Create(memstream, settings))
                            {
                                writer.WriteStartDocument();
                                writer.WriteStartElement("recentelements");

                                SaveRecentElementsToXmlWriter(writer, newDBRecentElements.ToList());

                                writer.WriteEndElement();
                                writer.WriteEndDocument();
                                // Flush pushes the writer's buffered output into the memory
                                // stream. Without it the copy could miss the end of the document.
                                writer.Flush();
                                if (!Directory.Exists(GetRecentElementsDirectoryPath()))
                                {
                                    Directory.CreateDirectory(GetRecentElementsDirectoryPath());
                                }
                                // FileMode.Create truncates an existing file, so the new list
                                // fully replaces the old one. The position is reset because
                                // writing left it at the end.
                                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                                {
                                    memstream.Position = 0;
                                    memstream.CopyTo(fileStream);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DatabaseContext.Log?.Invoke($"Export recent elements failed: {e.ToString()}");
                    }
                    finally
                    {
                        DatabaseContext.Lock.Release();
                    }
                    isSaved = true;
                }
                else
                {
                    DatabaseContext.Log?.Invoke($"ExportRecentElementsGlobal: No elements to export");
                }
            }

            return isSaved;
        }

        /// <summary>
        /// Writes one recentelement per entry with type, interactionCount and ispinned attributes,
        /// plus a properties child that is always present. IsPinned is written as True or False,
        /// which bool.Parse reads back.
        /// </summary>
        public static void SaveRecentElementsToXmlWriter(XmlWriter xmlWriter, List<DBRecentElement> recentElements)
        {
            if (recentElements == null || recentElements.Count == 0)
            {
                return;
            }

            for (int i = 0; i < recentElements.Count; i++)
            {
                var recentElement = recentElements.ElementAt(i);

                xmlWriter.WriteStartElement("recentelement");

                xmlWriter.WriteAttributeString("type", recentElement.Type.ToString());
                xmlWriter.WriteAttributeString("interactionCount", recentElement.InteractionCount.ToString());
                xmlWriter.WriteAttributeString("ispinned", recentElement.IsPinned.ToString());

                xmlWriter.WriteStartElement("properties");

                if (recentElement.Properties != null && recentElement.Properties.Count > 0)
                {
                    foreach (var property in recentElement.Properties)
                    {
                        xmlWriter.WriteStartElement("property");

                        xmlWriter.WriteAttributeString("name", property.Name);
                        xmlWriter.WriteAttributeString("dataType", property.DataType);
                        xmlWriter.WriteAttributeString("value", property.Value.ToString());

                        xmlWriter.WriteEndElement();
                    }
                }

                xmlWriter.WriteEndElement();//properties
                xmlWriter.WriteEndElement();//recentelement
            }
        }


        /// <summary>
        /// Does nothing for a null analysis or one without recent drawing elements. The save's
        /// boolean result is discarded.
        /// </summary>
        public static void SaveRecentElementsGlobal(DBVideoAnalysis videoAnalysis)
        {
            if(videoAnalysis != null && videoAnalysis.RecentDrawingElements.Any())
            {
                SaveRecentElementsToFile(Path.Combine(GetRecentElementsDirectoryPath(), RecentElementsFilenameGlobal), videoAnalysis);
            }
        }
    }
}
