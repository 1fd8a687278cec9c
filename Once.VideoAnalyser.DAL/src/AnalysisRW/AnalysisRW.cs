/*
 * Reads and writes a video analysis as XML: the analysis header, its actions with players and
 * drawing elements, its playlists and its recent drawing elements. Save and Load handle one whole
 * document, and LoadDBDrawingElement turns one drawingelement node into a property bag, filling
 * fixed defaults and folding some type names into others. ShardAnalysis splits an analysis into a
 * reduced root.xml, whose actions list drawing Ids, plus one standalone document per drawing
 * element, each paired with an MD5 hash; LoadFromShards parses the drawings first and lets
 * root.xml look them up by Id. SaveSharded and LoadSharded move these pieces through a
 * StorageInterface in parallel, and a static hash cache, updated under a shared lock, lets a save
 * skip pieces unchanged since the last save or load of the same folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.Drawings;
using Once.VideoAnalyser.Drawings.DrawingSymbols.Animation;
using Once.VideoAnalyser.Infrastructure.Enums;
using Once.VideoAnalyser.Infrastructure.Tracking;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using StorageInterfaces;

namespace Once.VideoAnalyser.DAL.AnalysisRW;

/// <summary>
/// Static, so the lock and cache below are process-wide and shared by every caller of the sharded
/// methods.
/// </summary>
public static class AnalysisRW
{
	/// <summary>
	/// Guards the multi-key passes over ShardCache: the compare-and-remove pass of a save, the
	/// refresh after a save and the refresh after a load. ShardCache is thread-safe for single
	/// calls on its own; the lock keeps each whole pass from interleaving with another.
	/// </summary>
	private static readonly object Lock = new object();
	/// <summary>
	/// Maps a storage path to the (lowercase MD5 hex, bytes) pair last saved to or loaded from it.
	/// Shard entries use Path.Join(folder, shardName) as key, while a bare folder key holding
	/// (empty, null) only marks that the folder was checked or created. Entries are never removed,
	/// so the cached bytes stay in memory for the life of the process.
	/// </summary>
	private static readonly ConcurrentDictionary<string, (string, byte[])> ShardCache = new ConcurrentDictionary<string, (string, byte[])>();

	/// <summary>
	/// Parses a number written with either a comma or a dot as the decimal mark. Commas become dots
	/// first, and an en-US format with its group separator cleared is used, so "1,5" and "1.5" both
	/// give 1.5. The TryParse result flag is ignored: text that fails to parse yields 0 instead of
	/// an exception.
	/// </summary>
	public static double ConvertStringToDouble(string value)
	{
		value = value.Replace(",", ".");
		NumberFormatInfo numberFormatInfo = new CultureInfo("en-US").NumberFormat;
		numberFormatInfo.NumberGroupSeparator = "";
		numberFormatInfo.NumberDecimalSeparator = ".";
		double.TryParse(value, NumberStyles.Any, numberFormatInfo, out var result);
		return result;
	}

	/// <summary>
	/// Reads one analysis document. The root must be an analysis element with a dbVersion
	/// attribute, else null is returned; type and creationDate are parsed strictly and throw if
	/// missing or malformed. With loadAllData false only the header attributes are read. Otherwise
	/// actions, playlists and recent elements follow, and preloadedDrawingElements, when given,
	/// resolves the idlist attributes that a reduced save writes.
	/// </summary>
	public static DBVideoAnalysis? Load(Stream stream, bool loadAllData = false, Dictionary<string, DBDrawingElement>? preloadedDrawingElements = null)
	{
		// MoveToContent skips the XML declaration, whitespace and comments, so the root element's
		// name can be checked directly.
		XmlReader xmlReader = XmlReader.Create(stream);
		if (xmlReader.MoveToContent() != XmlNodeType.Element)
		{
			return null;
		}

		if (xmlReader.Name != "analysis" || xmlReader.NodeType != XmlNodeType.Element)
		{
			return null;
		}

		// creationDate uses the same pattern SaveToXmlWriter writes, and with AssumeUniversal plus
		// AdjustToUniversal the value comes back as UTC. FilePath is the file's name only when the
		// source is a FileStream, otherwise the fixed marker "<stream>".
		DBVideoAnalysis dbVideoAnalysis = new DBVideoAnalysis
		{
			Id = xmlReader.GetAttribute("id"),
			DbVersion = xmlReader.GetAttribute("dbVersion"),
			Title = xmlReader.GetAttribute("title"),
			Type = int.Parse(xmlReader.GetAttribute("type")),
			CreationDate = DateTime.ParseExact(xmlReader.GetAttribute("creationDate"), "yyyy-MM-ddTHH:mm:ss.FFFZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
			FilePath = (stream is FileStream) ? (stream as FileStream).Name : "<stream>",
			VideoFilePath = xmlReader.GetAttribute("videoFilepath"),
			ActionConfigurationId = xmlReader.GetAttribute("actionConfigurationId")
		};
		// dbVersion is the one attribute that decides validity; the other string attributes may be
		// absent and simply stay null.
		if (dbVideoAnalysis.DbVersion == null)
		{
			return null;
		}

		// The header-only result keeps its collections as the object was constructed; LoadSharded
		// relies on this when it fetches just root.xml.
		if (!loadAllData)
		{
			return dbVideoAnalysis;
		}

		// Walks the root's children. IsStartElement moves over whitespace and other non-content
		// nodes, plain Read is used only when the current node is not a start element, and the
		// loop ends when Read reports the end of input.
		bool flag = xmlReader.Read();
		while (flag)
		{
			if (xmlReader.IsStartElement())
			{
				if (xmlReader.Name == "actions")
				{
					// Top-level actions resolve their drawing Ids through preloadedDrawingElements
					// when an idlist is present; see LoadVideoActions.
					foreach (DBVideoAction videoAction in LoadVideoActions(xmlReader.ReadSubtree(), preloadedDrawingElements))
					{
						dbVideoAnalysis.VideoActions.Add(videoAction);
					}
				}

				if (xmlReader.Name == "playlists")
				{
					foreach (DBActionPlaylist actionPlaylist in LoadActionPlaylists(xmlReader.ReadSubtree(), preloadedDrawingElements))
					{
						dbVideoAnalysis.ActionPlaylists.Add(actionPlaylist);
					}
				}

				if (xmlReader.Name == "recentelements")
				{
					List<DBRecentElement> list = RecentElements.LoadRecentElementsFromXmlReader(xmlReader.ReadSubtree()).ToList();
					if (list != null)
					{
						foreach (DBRecentElement re2 in list)
						{
							if (re2 == null)
							{
								continue;
							}

							// Entries equal to one already kept are merged by adding their
							// InteractionCount to the kept entry instead of storing a second copy.
							// For example, two equal entries with counts 2 and 3 leave one entry
							// with 5; null entries are skipped.
							if (dbVideoAnalysis.RecentDrawingElements.Any((DBRecentElement s) => s.Equals(re2)))
							{
								dbVideoAnalysis.RecentDrawingElements.First((DBRecentElement s) => s.Equals(re2)).InteractionCount += re2.InteractionCount;
							}
							else
							{
								dbVideoAnalysis.RecentDrawingElements.Add(re2);
							}
						}
					}
				}

				// Steps past the element just handled, so the next pass starts at the following
				// node; children with other names, such as the empty info element, are skipped
				// whole this way.
				xmlReader.ReadOuterXml();
			}
			else
			{
				flag = xmlReader.Read();
			}
		}

		// XmlReader.Create over a stream leaves that stream open, so the caller still owns and
		// closes it.
		xmlReader.Dispose();
		return dbVideoAnalysis;
	}

	/// <summary>
	/// Builds the whole document in a MemoryStream and only then copies it to stream, from stream's
	/// current position; the target is neither rewound nor closed. reduced makes each action list
	/// its drawing elements by Id instead of embedding them, which is the form ShardAnalysis stores
	/// as root.xml. Attributes go on separate tab-indented lines.
	/// </summary>
	public static void Save(Stream stream, DBVideoAnalysis videoAnalysis, bool reduced = false)
	{
		MemoryStream memoryStream = new MemoryStream();
		XmlWriter xmlWriter = XmlWriter.Create(memoryStream, new XmlWriterSettings
		{
			Indent = true,
			IndentChars = "\t",
			NewLineOnAttributes = true
		});
		xmlWriter.WriteStartDocument();
		SaveToXmlWriter(xmlWriter, videoAnalysis, reduced);
		xmlWriter.WriteEndDocument();
		// Close flushes the writer's buffered output into memoryStream; rewinding before CopyTo
		// makes the copy start at the first byte.
		xmlWriter.Close();
		memoryStream.Position = 0L;
		memoryStream.CopyTo(stream);
	}

	/// <summary>
	/// Writes one action element per entry, in list order, into whatever element the caller has
	/// open; a null or empty list writes nothing. Every attribute that LoadVideoActions parses
	/// strictly is always written here, so adding or renaming an attribute needs the same change on
	/// the load side.
	/// </summary>
	private static void SaveVideoActionsToXmlWriter(ref XmlWriter xmlWriter, List<DBVideoAction> actions, bool reduced = false)
	{
		if (actions == null || actions.Count == 0)
		{
			return;
		}

		for (int i = 0; i < actions.Count; i++)
		{
			DBVideoAction dBVideoAction = actions.ElementAt(i);
			xmlWriter.WriteStartElement("action");
			xmlWriter.WriteAttributeString("id", dBVideoAction.Id.ToString());
			xmlWriter.WriteAttributeString("actionName", dBVideoAction.ActionName);
			// The action type is stored by enum member name, which Enum.Parse reads back, so
			// renaming a member makes files holding the old name fail to load.
			xmlWriter.WriteAttributeString("actionType", dBVideoAction.ActionType.ToString());
			xmlWriter.WriteAttributeString("isBad", dBVideoAction.IsBad.ToString());
			xmlWriter.WriteAttributeString("isFavorite", dBVideoAction.IsFavorite.ToString());
			xmlWriter.WriteAttributeString("isGood", dBVideoAction.IsGood.ToString());
			xmlWriter.WriteAttributeString("remark", dBVideoAction.Remark);
			xmlWriter.WriteAttributeString("videoFilepath", dBVideoAction.VideoFilepath);
			// Times are stored as TimeSpan text in the constant format, for example 75.5 seconds
			// becomes 00:01:15.5000000, and LoadVideoActions turns that back into seconds with
			// TimeSpan.Parse.
			xmlWriter.WriteAttributeString("startTime", TimeSpan.FromSeconds(dBVideoAction.StartTime).ToString());
			xmlWriter.WriteAttributeString("endTime", TimeSpan.FromSeconds(dBVideoAction.EndTime).ToString());
			// The labels attribute is left out when there are none; the loader treats its absence
			// as an empty list.
			if (dBVideoAction.ExtraLabelsToShow.Count > 0)
			{
				xmlWriter.WriteAttributeString("extraLabelsToShow", DatabaseContext.StringListToString(dBVideoAction.ExtraLabelsToShow));
			}

			// The field mapper is written even when its serialized form is empty; an empty value
			// makes the loader clear the temporal point mapper instead of parsing.
			string value = dBVideoAction.FieldMapper.Serialize();
			xmlWriter.WriteAttributeString("fieldMapper", value);

			// A players element is written for every action, even with no entries, because
			// LoadVideoActions locates it with ReadToFollowing before it looks for
			// drawingelements.
			xmlWriter.WriteStartElement("players");
			if (dBVideoAction.PlayersAndLabels.Count > 0)
			{
				for (int j = 0; j < dBVideoAction.PlayersAndLabels.Count; j++)
				{
					xmlWriter.WriteStartElement("player");
					// Each entry is stored through ToString in a name attribute, and on load every
					// entry comes back as a string.
					xmlWriter.WriteAttributeString("name", dBVideoAction.PlayersAndLabels[j].ToString());
					xmlWriter.WriteEndElement();
				}
			}

			xmlWriter.WriteEndElement();

			// Like players, drawingelements is always written, since the loader also reaches it
			// with ReadToFollowing.
			xmlWriter.WriteStartElement("drawingelements");
			if (reduced)
			{
				// Reduced mode writes only the Ids, comma-joined: elements with Ids a1 and b2 give
				// idlist="a1,b2". Because the loader splits on commas, an Id containing a comma
				// would come back as separate Ids.
				xmlWriter.WriteAttributeString("idlist", string.Join(",", dBVideoAction.DrawingElements.Select((DBDrawingElement e) => e.Id)));
			}
			else
			{
				for (int k = 0; k < dBVideoAction.DrawingElements.Count; k++)
				{
					SaveDBDrawingElementToXmlWriter(dBVideoAction.DrawingElements.ElementAt(k), xmlWriter);
				}
			}

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}
	}

	/// <summary>
	/// Writes one drawingelement element. Fixed attributes come first, then every property whose
	/// value is not a List&lt;&gt; as an attribute named by its key, then every List&lt;&gt;
	/// property as a child element, and last a camera child. Numeric values use space-separated
	/// text that LoadDBDrawingElement splits on single spaces, and property types not handled below
	/// are left out without error.
	/// </summary>
	private static void SaveDBDrawingElementToXmlWriter(DBDrawingElement drawingElement, XmlWriter xmlWriter)
	{
		xmlWriter.WriteStartElement("drawingelement");
		xmlWriter.WriteAttributeString("id", drawingElement.Id.ToString());
		xmlWriter.WriteAttributeString("type", drawingElement.Type.ToString());
		// Each time is written twice: as TimeSpan text and as a round-trip "R" double in the
		// invariant culture. The loader prefers the _seconds form, so the exact double survives;
		// the TimeSpan text is read only when the _seconds attribute is absent.
		xmlWriter.WriteAttributeString("drawingTimeStart", TimeSpan.FromSeconds(drawingElement.DrawingTimeStart).ToString());
		xmlWriter.WriteAttributeString("drawingTimeStart_seconds", drawingElement.DrawingTimeStart.ToString("R", CultureInfo.InvariantCulture));
		xmlWriter.WriteAttributeString("drawingTimeEnd", TimeSpan.FromSeconds(drawingElement.DrawingTimeEnd).ToString());
		xmlWriter.WriteAttributeString("drawingTimeEnd_seconds", drawingElement.DrawingTimeEnd.ToString("R", CultureInfo.InvariantCulture));
		xmlWriter.WriteAttributeString("isChromaKeyOn", drawingElement.IsChromaKeyOn.ToString());
		// The filter keeps values whose type is not generic or whose generic definition is not
		// List<>; List<T> values of any T are handled by the second loop instead.
		foreach (KeyValuePair<string, object> item in drawingElement.Properties.Where((KeyValuePair<string, object> a) => !a.Value.GetType().IsGenericType || !a.Value.GetType().GetGenericTypeDefinition()
			.IsAssignableFrom(typeof(List<>))))
		{
			if (item.Value is double)
			{
				// Doubles go through DatabaseContext.ConvertToString; the load side reads them
				// with ConvertStringToDouble, which accepts either decimal mark.
				xmlWriter.WriteAttributeString(item.Key, DatabaseContext.ConvertToString(item.Value as double?));
			}

			if (item.Value is string)
			{
				xmlWriter.WriteAttributeString(item.Key, item.Value.ToString());
			}

			// Colors and other byte arrays are written as decimal bytes joined by spaces, so {255,
			// 0, 0, 128} becomes "255 0 0 128", which the loader splits and parses back byte by
			// byte. An exception while writing this attribute is swallowed and the property is
			// left out.
			if (item.Value is byte[])
			{
				string value = string.Join(" ", item.Value as byte[]);
				try
				{
					xmlWriter.WriteAttributeString(item.Key, value);
					continue;
				}
				catch
				{
					continue;
				}
			}

			if (item.Value is double[])
			{
				xmlWriter.WriteAttributeString(item.Key, DatabaseContext.ConvertToString(item.Value as double[], " "));
				continue;
			}

			// An SKPoint is written as "x y", the same text form as a two-element double array.
			if (item.Value is SKPoint)
			{
				xmlWriter.WriteAttributeString(item.Key, DatabaseContext.ConvertToString(new double[2]
				{
					((SKPoint)item.Value).X,
					((SKPoint)item.Value).Y
				}, " "));
				continue;
			}

			// Booleans are written as True or False, which bool.Parse accepts on load regardless
			// of case.
			if (item.Value is bool)
			{
				xmlWriter.WriteAttributeString(item.Key, item.Value.ToString());
			}
		}

		// Second pass: List<> properties become child elements. Three shapes are handled,
		// TrackingInfo, KeyFrames and List<double[]>; a list of any other element type matches
		// none of the branches and is not written.
		foreach (KeyValuePair<string, object> item2 in drawingElement.Properties.Where((KeyValuePair<string, object> a) => a.Value.GetType().IsGenericType && a.Value.GetType().GetGenericTypeDefinition()
			.IsAssignableFrom(typeof(List<>))))
		{
			// Each tracking entry becomes a bbox child with offset "x y" and size "width height".
			// The count attribute is not used by LoadDBDrawingElement, which simply reads every
			// bbox it finds.
			if (item2.Key == "TrackingInfo")
			{
				List<TrackingInfo> list = item2.Value as List<TrackingInfo>;
				xmlWriter.WriteStartElement("trackinginfo");
				xmlWriter.WriteAttributeString("count", list.Count.ToString());
				foreach (TrackingInfo item3 in list)
				{
					xmlWriter.WriteStartElement("bbox");
					xmlWriter.WriteAttributeString("offset", DatabaseContext.ConvertToString(new double[2] { item3.BoundingBoxOffset.X, item3.BoundingBoxOffset.Y }, " "));
					xmlWriter.WriteAttributeString("size", DatabaseContext.ConvertToString(new double[2] { item3.BoundingBoxSize.Width, item3.BoundingBoxSize.Height }, " "));
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();
			}

			// Key frames are nested: animations holds one animation per inner list, each with a
			// keyframes wrapper and one keyframe per frame, time as a round-trip double and
			// position as "x y". The IsTrackingStatic value is carried on the animations element
			// and set back on load.
			if (item2.Key == "KeyFrames")
			{
				List<List<KeyFrame>> list2 = item2.Value as List<List<KeyFrame>>;
				xmlWriter.WriteStartElement("animations");
				xmlWriter.WriteAttributeString("count", list2.Count.ToString());
				xmlWriter.WriteAttributeString("isTrackingStatic", drawingElement.GetValueOrDefault<bool>("IsTrackingStatic").ToString());
				foreach (List<KeyFrame> item4 in list2)
				{
					xmlWriter.WriteStartElement("animation");
					xmlWriter.WriteStartElement("keyframes");
					xmlWriter.WriteAttributeString("count", item4.Count.ToString());
					foreach (KeyFrame item5 in item4)
					{
						xmlWriter.WriteStartElement("keyframe");
						xmlWriter.WriteAttributeString("time", item5.Time.ToString("R", CultureInfo.InvariantCulture));
						xmlWriter.WriteAttributeString("position", DatabaseContext.ConvertToString(new List<double> { item5.Position.X, item5.Position.Y }.ToArray(), " "));
						xmlWriter.WriteEndElement();
					}

					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();
			}

			// Any other List<double[]> is written under its own key, with one center child per
			// array holding its numbers space-joined. On load only the names Centers, Points,
			// PointVectors and AreaCenters are read back, and only arrays of two or four numbers
			// are kept.
			if (item2.Value is List<double[]> && item2.Key != "CenterSizes")
			{
				xmlWriter.WriteStartElement(item2.Key);
				xmlWriter.WriteAttributeString("count", (item2.Value as List<double[]>).Count.ToString());
				List<double[]> list3 = item2.Value as List<double[]>;
				for (int i = 0; i < list3.Count; i++)
				{
					double[] p = list3.ElementAt(i);
					xmlWriter.WriteStartElement("center");
					xmlWriter.WriteString(DatabaseContext.ConvertToString(p, " "));
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();
				continue;
			}

			// CenterSizes gets its own child name, centersize, which the loader reads separately
			// and keeps only for two-number entries.
			if (item2.Value is List<double[]> && item2.Key == "CenterSizes")
			{
				xmlWriter.WriteStartElement(item2.Key);
				xmlWriter.WriteAttributeString("count", (item2.Value as List<double[]>).Count.ToString());
				List<double[]> list4 = item2.Value as List<double[]>;
				for (int j = 0; j < list4.Count; j++)
				{
					double[] p2 = list4.ElementAt(j);
					xmlWriter.WriteStartElement("centersize");
					xmlWriter.WriteString(DatabaseContext.ConvertToString(p2, " "));
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();
			}
		}

		// A camera child is written for every element, so CameraInfo has to be set on each element
		// saved; its four values are read back on load.
		xmlWriter.WriteStartElement("camera");
		xmlWriter.WriteAttributeString("distance", DatabaseContext.ConvertToString(drawingElement.CameraInfo.Distance, " "));
		xmlWriter.WriteAttributeString("fov", DatabaseContext.ConvertToString(drawingElement.CameraInfo.FieldOfView, " "));
		xmlWriter.WriteAttributeString("height", DatabaseContext.ConvertToString(drawingElement.CameraInfo.Height, " "));
		xmlWriter.WriteAttributeString("tiltAngle", DatabaseContext.ConvertToString(drawingElement.CameraInfo.TiltAngle, " "));
		xmlWriter.WriteEndElement();

		xmlWriter.WriteEndElement();
	}

	/// <summary>
	/// Writes the analysis element and its children: info (always empty), actions, playlists and
	/// recentelements. Load finds children by name and skips info.
	/// </summary>
	private static void SaveToXmlWriter(XmlWriter xmlWriter, DBVideoAnalysis videoAnalysis, bool reduced = false)
	{
		xmlWriter.WriteStartElement("analysis");
		xmlWriter.WriteAttributeString("dbVersion", videoAnalysis.DbVersion);
		xmlWriter.WriteAttributeString("id", videoAnalysis.Id.ToString());
		xmlWriter.WriteAttributeString("title", videoAnalysis.Title);
		xmlWriter.WriteAttributeString("type", videoAnalysis.Type.ToString());
		// The creation time is converted to UTC before formatting; FFF drops trailing zero digits
		// of the fraction, and T and Z are literal characters, so Load's ParseExact with the same
		// pattern reads it back.
		xmlWriter.WriteAttributeString("creationDate", videoAnalysis.CreationDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.FFFZ", CultureInfo.InvariantCulture));
		xmlWriter.WriteAttributeString("videoFilepath", videoAnalysis.VideoFilePath);
		xmlWriter.WriteAttributeString("actionConfigurationId", videoAnalysis.ActionConfigurationId);
		xmlWriter.WriteStartElement("info");
		xmlWriter.WriteEndElement();
		xmlWriter.WriteStartElement("actions");
		// Collections are copied with ToList first, so writing works on a snapshot and the helper
		// can index by position.
		List<DBVideoAction> actions = videoAnalysis.VideoActions.ToList();
		SaveVideoActionsToXmlWriter(ref xmlWriter, actions, reduced);
		xmlWriter.WriteEndElement();
		// Each playlist repeats its actions in full, and in reduced mode their drawings are
		// written as idlists too. ShardAnalysis writes drawing shards only for the analysis's own
		// actions, so on a sharded load a playlist drawing is found only when one of those actions
		// lists the same Id.
		xmlWriter.WriteStartElement("playlists");
		List<DBActionPlaylist> list = videoAnalysis.ActionPlaylists.ToList();
		for (int i = 0; i < list.Count(); i++)
		{
			DBActionPlaylist dBActionPlaylist = list.ElementAt(i);
			xmlWriter.WriteStartElement("playlist");
			xmlWriter.WriteAttributeString("id", dBActionPlaylist.Id.ToString());
			xmlWriter.WriteAttributeString("playlistName", dBActionPlaylist.PlaylistName);
			xmlWriter.WriteStartElement("actions");
			actions = dBActionPlaylist.VideoActions.ToList();
			SaveVideoActionsToXmlWriter(ref xmlWriter, actions, reduced);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		xmlWriter.WriteEndElement();
		xmlWriter.WriteStartElement("recentelements");
		// Recent elements are written by RecentElements, whose reader Load calls on this same
		// element.
		RecentElements.SaveRecentElementsToXmlWriter(xmlWriter, videoAnalysis.RecentDrawingElements.ToList());
		xmlWriter.WriteEndElement();
		xmlWriter.WriteEndElement();
	}

	/// <summary>
	/// Iterator that yields one playlist per playlist element in the given subtree; Id and name may
	/// be absent and stay null. Nothing is read until the caller enumerates, and enumeration moves
	/// the shared reader, so it must be consumed fully before the parent reader is used again.
	/// </summary>
	private static IEnumerable<DBActionPlaylist> LoadActionPlaylists(XmlReader xmlReader, Dictionary<string, DBDrawingElement>? preloadedDrawingElements = null)
	{
		while (xmlReader.Read())
		{
			if (!(xmlReader.Name == "playlist") || xmlReader.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			DBActionPlaylist aPlaylist = new DBActionPlaylist();
			aPlaylist.Id = xmlReader.GetAttribute("id");
			aPlaylist.PlaylistName = xmlReader.GetAttribute("playlistName");
			// The playlist's actions are read from the next actions element after its start tag,
			// so each playlist must contain one, as SaveToXmlWriter always writes.
			xmlReader.ReadToFollowing("actions");
			foreach (DBVideoAction videoAction in LoadVideoActions(xmlReader.ReadSubtree(), preloadedDrawingElements))
			{
				aPlaylist.VideoActions.Add(videoAction);
			}

			yield return aPlaylist;
		}
	}

	/// <summary>
	/// Iterator that yields one action per action element in the subtree. isFavorite, isGood,
	/// isBad, startTime, endTime and actionType are required: a missing or malformed value throws
	/// out of the enumeration and so out of Load. Inside each action, players and then
	/// drawingelements are found with ReadToFollowing, so they must appear in that order.
	/// </summary>
	private static IEnumerable<DBVideoAction> LoadVideoActions(XmlReader xmlReader, Dictionary<string, DBDrawingElement>? preloadedDrawingElements = null)
	{
		while (xmlReader.Read())
		{
			if (!(xmlReader.Name == "action") || xmlReader.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			DBVideoAction va = new DBVideoAction();
			va.Id = xmlReader.GetAttribute("id");
			va.IsFavorite = bool.Parse(xmlReader.GetAttribute("isFavorite"));
			va.IsGood = bool.Parse(xmlReader.GetAttribute("isGood"));
			va.IsBad = bool.Parse(xmlReader.GetAttribute("isBad"));
			va.StartTime = TimeSpan.Parse(xmlReader.GetAttribute("startTime")).TotalSeconds;
			va.EndTime = TimeSpan.Parse(xmlReader.GetAttribute("endTime")).TotalSeconds;
			va.Remark = xmlReader.GetAttribute("remark");
			// Enum.Parse takes the member name written by the saver and is case-sensitive here; a
			// numeric string would parse too.
			va.ActionType = (ActionType)Enum.Parse(typeof(ActionType), xmlReader.GetAttribute("actionType"));
			va.ActionName = xmlReader.GetAttribute("actionName");
			va.VideoFilepath = xmlReader.GetAttribute("videoFilepath");
			string text = xmlReader.GetAttribute("extraLabelsToShow") ?? "";
			if (!string.IsNullOrEmpty(text))
			{
				va.ExtraLabelsToShow.AddRange(DatabaseContext.StringToStringList(text));
			}

			// An empty or missing fieldMapper clears the temporal point mapper the new action
			// starts with; any other text is handed to LoadFieldMapper.
			string fieldMapperStr = xmlReader.GetAttribute("fieldMapper") ?? "";
			if (string.IsNullOrEmpty(fieldMapperStr))
			{
				va.FieldMapper.TemporalPointMapper.RemoveAll();
			}
			else
			{
				va.LoadFieldMapper(fieldMapperStr);
			}

			// ReadToFollowing moves to the next players element in document order, and ReadSubtree
			// confines the reading of player names to it.
			xmlReader.ReadToFollowing("players");
			IEnumerable<string> collection = LoadVideoActionPlayersAndLabels(xmlReader.ReadSubtree());
			va.PlayersAndLabels.AddRange(collection);
			// Once the players subtree is consumed, this reaches the action's drawingelements
			// element; the subtree handed to LoadDrawings below again stops at that element's end
			// tag.
			xmlReader.ReadToFollowing("drawingelements");
			// The idlist path is taken only when preloaded elements are given. Otherwise any
			// inline drawingelement children are read. An action without drawings has an empty idlist.
			// An Id with no preloaded element (a shard skipped on load) is left out, as inline
			// drawings that fail to read are.
			if (xmlReader.HasAttributes && xmlReader.GetAttribute("idlist") != null && preloadedDrawingElements != null)
			{
				// RemoveEmptyEntries also drops stray commas, so ",a1,,b2" gives just a1 and b2.
				string[] array = xmlReader.GetAttribute("idlist").Split(',', StringSplitOptions.RemoveEmptyEntries);
				foreach (string key in array)
				{
					// The same preloaded instance is added to every action that lists its Id, so
					// actions sharing a drawing share one object after loading.
					if (preloadedDrawingElements.TryGetValue(key, out var preloaded))
						va.DrawingElements.Add(preloaded);
				}
			}
			else
			{
				foreach (DBDrawingElement item in LoadDrawings(xmlReader.ReadSubtree()))
				{
					if (item != null)
					{
						va.DrawingElements.Add(item);
					}
				}
			}

			yield return va;
		}
	}

	/// <summary>
	/// Yields the name attribute of each player element; a player without one yields null, which is
	/// added to PlayersAndLabels as it is.
	/// </summary>
	private static IEnumerable<string> LoadVideoActionPlayersAndLabels(XmlReader xmlReader)
	{
		while (xmlReader.Read())
		{
			if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "player")
			{
				string attribute = xmlReader.GetAttribute("name");
				yield return attribute;
			}
		}
	}

	/// <summary>
	/// Passes the reader, positioned on each drawingelement start tag, to LoadDBDrawingElement,
	/// which reads that element's subtree; elements that come back null are not yielded.
	/// </summary>
	private static IEnumerable<DBDrawingElement> LoadDrawings(XmlReader xmlReader)
	{
		while (xmlReader.Read())
		{
			if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "drawingelement")
			{
				DBDrawingElement dBDrawingElement = LoadDBDrawingElement(xmlReader);
				if (dBDrawingElement != null)
				{
					yield return dBDrawingElement;
				}
			}
		}
	}

	/// <summary>
	/// Builds one drawing element from the reader's current node, which must be a drawingelement
	/// start tag, else null. Common attributes come first, then a block per group of type names
	/// adds that group's properties with fixed defaults for some absent ones, then the child
	/// elements are read through a subtree reader. Null is also returned for ExportOverlay elements
	/// and when a tracking box fails to parse; other malformed required values throw, except in the
	/// PlayerGhost and Freehand2D blocks, whose errors are swallowed.
	/// </summary>
	private static DBDrawingElement? LoadDBDrawingElement(XmlReader xmlReader)
	{
		if (xmlReader.NodeType != XmlNodeType.Element || xmlReader.Name != "drawingelement")
		{
			return null;
		}

		DBDrawingElement elem = new DBDrawingElement
		{
			Id = xmlReader.GetAttribute("id"),
			Type = xmlReader.GetAttribute("type")
		};
		// The _seconds attributes hold exact round-trip doubles and win when present; otherwise
		// the TimeSpan text is parsed, which throws if that attribute is absent as well.
		if (xmlReader.GetAttribute("drawingTimeStart_seconds") != null)
		{
			elem.DrawingTimeStart = double.Parse(xmlReader.GetAttribute("drawingTimeStart_seconds"), CultureInfo.InvariantCulture);
		}
		else
		{
			elem.DrawingTimeStart = TimeSpan.Parse(xmlReader.GetAttribute("drawingTimeStart")).TotalSeconds;
		}

		if (xmlReader.GetAttribute("drawingTimeEnd_seconds") != null)
		{
			elem.DrawingTimeEnd = double.Parse(xmlReader.GetAttribute("drawingTimeEnd_seconds"), CultureInfo.InvariantCulture);
		}
		else
		{
			elem.DrawingTimeEnd = TimeSpan.Parse(xmlReader.GetAttribute("drawingTimeEnd")).TotalSeconds;
		}

		// isChromaKeyOn is required: bool.Parse throws on an absent or non-boolean value.
		elem.IsChromaKeyOn = bool.Parse(xmlReader.GetAttribute("isChromaKeyOn"));

		{
			// Trail settings apply to every type. HasTrailColor is stored only when its attribute
			// exists, and is forced to false when no TrailColor comes with it, so a true flag
			// never appears without a color.
			if (xmlReader.GetAttribute("HasTrailColor") != null)
			{
				bool hasTrailColor = bool.Parse(xmlReader.GetAttribute("HasTrailColor"));
				if (xmlReader.GetAttribute("TrailColor") != null)
				{
					string[] array = xmlReader.GetAttribute("TrailColor").Split(' ');
					// Every color in this method is four space-separated bytes; fewer than four
					// parts throws IndexOutOfRangeException and a part above 255 throws
					// OverflowException.
					elem.Properties.Add("TrailColor", new byte[4]
					{
						byte.Parse(array[0]),
						byte.Parse(array[1]),
						byte.Parse(array[2]),
						byte.Parse(array[3])
					});
				}
				else
				{
					hasTrailColor = false;
				}

				elem.Properties.Add("HasTrailColor", hasTrailColor);
			}
		}

		// The three plain text types share this block. Position is required and read with
		// ConvertStringToDouble, so "0,5 0,25" and "0.5 0.25" both give {0.5, 0.25}. Absent
		// styling falls back to FontSize 14, LineSpacing 1, left alignment, Arial, neither bold
		// nor italic, and Opacity 75.
		if (elem.Type == "SimpleText2D" || elem.Type == "SimpleText2DWithTriangle" || elem.Type == "SimpleText2DStaticTracking")
		{
			string[] array = xmlReader.GetAttribute("Position").Split(' ');
			elem.Properties.Add("Position", new double[2]
			{
				ConvertStringToDouble(array[0]),
				ConvertStringToDouble(array[1])
			});
			if (xmlReader.GetAttribute("Size") != null)
			{
				array = xmlReader.GetAttribute("Size").Split(' ');
				elem.Properties.Add("Size", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("Text") != null)
			{
				elem.Properties.Add("Text", xmlReader.GetAttribute("Text"));
			}

			if (xmlReader.GetAttribute("FontSize") != null)
			{
				elem.Properties.Add("FontSize", ConvertStringToDouble(xmlReader.GetAttribute("FontSize")));
			}
			else
			{
				elem.Properties.Add("FontSize", 14.0);
			}

			if (xmlReader.GetAttribute("LineSpacing") != null)
			{
				elem.Properties.Add("LineSpacing", ConvertStringToDouble(xmlReader.GetAttribute("LineSpacing")));
			}
			else
			{
				elem.Properties.Add("LineSpacing", 1.0);
			}

			if (xmlReader.GetAttribute("TextAlignment") != null)
			{
				elem.Properties.Add("TextAlignment", xmlReader.GetAttribute("TextAlignment"));
			}
			else
			{
				elem.Properties.Add("TextAlignment", "Left");
			}

			// FontFamilyName is checked with IsNullOrEmpty rather than for null, so an empty
			// attribute also falls back to Arial.
			if (!string.IsNullOrEmpty(xmlReader.GetAttribute("FontFamilyName")))
			{
				elem.Properties.Add("FontFamilyName", xmlReader.GetAttribute("FontFamilyName"));
			}
			else
			{
				elem.Properties.Add("FontFamilyName", "Arial");
			}

			if (xmlReader.GetAttribute("IsBold") != null)
			{
				elem.Properties.Add("IsBold", bool.Parse(xmlReader.GetAttribute("IsBold")));
			}
			else
			{
				elem.Properties.Add("IsBold", false);
			}

			if (xmlReader.GetAttribute("IsItalic") != null)
			{
				elem.Properties.Add("IsItalic", bool.Parse(xmlReader.GetAttribute("IsItalic")));
			}
			else
			{
				elem.Properties.Add("IsItalic", false);
			}

			if (xmlReader.GetAttribute("Color") != null)
			{
				array = xmlReader.GetAttribute("Color").Split(' ');
				elem.Properties.Add("Color", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("FillColor") != null)
			{
				array = xmlReader.GetAttribute("FillColor").Split(' ');
				elem.Properties.Add("FillColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("ShineColor") != null)
			{
				array = xmlReader.GetAttribute("ShineColor").Split(' ');
				elem.Properties.Add("ShineColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			// Only SimpleText2D reads the 3D flags and timer here; SimpleText2DStaticTracking
			// reads its own IsTimer in a later block.
			if (elem.Type == "SimpleText2D")
			{
				if (xmlReader.GetAttribute("Transform3DText") != null)
				{
					elem.Properties.Add("Transform3DText", bool.Parse(xmlReader.GetAttribute("Transform3DText")));
				}
				else
				{
					elem.Properties.Add("Transform3DText", false);
				}

				if (xmlReader.GetAttribute("Draw3DText") != null)
				{
					elem.Properties.Add("Draw3DText", bool.Parse(xmlReader.GetAttribute("Draw3DText")));
				}
				else
				{
					elem.Properties.Add("Draw3DText", false);
				}

				if (xmlReader.GetAttribute("IsTimer") != null)
				{
					bool isTimer = bool.Parse(xmlReader.GetAttribute("IsTimer"));
					elem.Properties.Add("IsTimer", isTimer);
					// The line decoration color is read only for timers; with IsTimer false it is
					// ignored even when present.
					if (isTimer && xmlReader.GetAttribute("LineDecorationColor") != null)
					{
						array = xmlReader.GetAttribute("LineDecorationColor").Split(' ');
						elem.Properties.Add("LineDecorationColor", new byte[4]
						{
							byte.Parse(array[0]),
							byte.Parse(array[1]),
							byte.Parse(array[2]),
							byte.Parse(array[3])
						});
					}
				}
				else
				{
					elem.Properties.Add("IsTimer", false);
				}
			}

			if (elem.Type == "SimpleText2DWithTriangle" && xmlReader.GetAttribute("DecorationColor") != null)
			{
				array = xmlReader.GetAttribute("DecorationColor").Split(' ');
				elem.Properties.Add("DecorationColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("Opacity") != null)
			{
				elem.Properties.Add("Opacity", ConvertStringToDouble(xmlReader.GetAttribute("Opacity")));
			}
			else
			{
				elem.Properties.Add("Opacity", 75.0);
			}
		}

		// Text-with-number elements center their text by default instead of aligning it left, and
		// keep separate colors and backgrounds for the text and the number.
		if (elem.Type == "SimpleText2DWithNumber")
		{
			string[] array = xmlReader.GetAttribute("Position").Split(' ');
			elem.Properties.Add("Position", new double[2]
			{
				ConvertStringToDouble(array[0]),
				ConvertStringToDouble(array[1])
			});
			if (xmlReader.GetAttribute("Size") != null)
			{
				array = xmlReader.GetAttribute("Size").Split(' ');
				elem.Properties.Add("Size", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("MainText") != null)
			{
				elem.Properties.Add("MainText", xmlReader.GetAttribute("MainText"));
			}

			if (xmlReader.GetAttribute("NumberAsText") != null)
			{
				elem.Properties.Add("NumberAsText", xmlReader.GetAttribute("NumberAsText"));
			}

			if (xmlReader.GetAttribute("FontSize") != null)
			{
				elem.Properties.Add("FontSize", ConvertStringToDouble(xmlReader.GetAttribute("FontSize")));
			}
			else
			{
				elem.Properties.Add("FontSize", 14.0);
			}

			if (xmlReader.GetAttribute("LineSpacing") != null)
			{
				elem.Properties.Add("LineSpacing", ConvertStringToDouble(xmlReader.GetAttribute("LineSpacing")));
			}
			else
			{
				elem.Properties.Add("LineSpacing", 1.0);
			}

			if (xmlReader.GetAttribute("TextAlignment") != null)
			{
				elem.Properties.Add("TextAlignment", xmlReader.GetAttribute("TextAlignment"));
			}
			else
			{
				elem.Properties.Add("TextAlignment", "Center");
			}

			if (!string.IsNullOrEmpty(xmlReader.GetAttribute("FontFamilyName")))
			{
				elem.Properties.Add("FontFamilyName", xmlReader.GetAttribute("FontFamilyName"));
			}
			else
			{
				elem.Properties.Add("FontFamilyName", "Arial");
			}

			if (xmlReader.GetAttribute("IsBold") != null)
			{
				elem.Properties.Add("IsBold", bool.Parse(xmlReader.GetAttribute("IsBold")));
			}
			else
			{
				elem.Properties.Add("IsBold", false);
			}

			if (xmlReader.GetAttribute("IsItalic") != null)
			{
				elem.Properties.Add("IsItalic", bool.Parse(xmlReader.GetAttribute("IsItalic")));
			}
			else
			{
				elem.Properties.Add("IsItalic", false);
			}

			if (xmlReader.GetAttribute("TextColor") != null)
			{
				array = xmlReader.GetAttribute("TextColor").Split(' ');
				elem.Properties.Add("TextColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("NumberColor") != null)
			{
				array = xmlReader.GetAttribute("NumberColor").Split(' ');
				elem.Properties.Add("NumberColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("TextBackground") != null)
			{
				array = xmlReader.GetAttribute("TextBackground").Split(' ');
				elem.Properties.Add("TextBackground", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("NumberBackground") != null)
			{
				array = xmlReader.GetAttribute("NumberBackground").Split(' ');
				elem.Properties.Add("NumberBackground", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("ShineColor") != null)
			{
				array = xmlReader.GetAttribute("ShineColor").Split(' ');
				elem.Properties.Add("ShineColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("Opacity") != null)
			{
				elem.Properties.Add("Opacity", ConvertStringToDouble(xmlReader.GetAttribute("Opacity")));
			}
			else
			{
				elem.Properties.Add("Opacity", 75.0);
			}
		}

		// Reads the same attributes with the same defaults as SimpleText2DWithNumber.
		if (elem.Type == "SimpleText2DAndNumber")
		{
			string[] array = xmlReader.GetAttribute("Position").Split(' ');
			elem.Properties.Add("Position", new double[2]
			{
				ConvertStringToDouble(array[0]),
				ConvertStringToDouble(array[1])
			});
			if (xmlReader.GetAttribute("Size") != null)
			{
				array = xmlReader.GetAttribute("Size").Split(' ');
				elem.Properties.Add("Size", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("MainText") != null)
			{
				elem.Properties.Add("MainText", xmlReader.GetAttribute("MainText"));
			}

			if (xmlReader.GetAttribute("NumberAsText") != null)
			{
				elem.Properties.Add("NumberAsText", xmlReader.GetAttribute("NumberAsText"));
			}

			if (xmlReader.GetAttribute("FontSize") != null)
			{
				elem.Properties.Add("FontSize", ConvertStringToDouble(xmlReader.GetAttribute("FontSize")));
			}
			else
			{
				elem.Properties.Add("FontSize", 14.0);
			}

			if (xmlReader.GetAttribute("LineSpacing") != null)
			{
				elem.Properties.Add("LineSpacing", ConvertStringToDouble(xmlReader.GetAttribute("LineSpacing")));
			}
			else
			{
				elem.Properties.Add("LineSpacing", 1.0);
			}

			if (xmlReader.GetAttribute("TextAlignment") != null)
			{
				elem.Properties.Add("TextAlignment", xmlReader.GetAttribute("TextAlignment"));
			}
			else
			{
				elem.Properties.Add("TextAlignment", "Center");
			}

			if (!string.IsNullOrEmpty(xmlReader.GetAttribute("FontFamilyName")))
			{
				elem.Properties.Add("FontFamilyName", xmlReader.GetAttribute("FontFamilyName"));
			}
			else
			{
				elem.Properties.Add("FontFamilyName", "Arial");
			}

			if (xmlReader.GetAttribute("IsBold") != null)
			{
				elem.Properties.Add("IsBold", bool.Parse(xmlReader.GetAttribute("IsBold")));
			}
			else
			{
				elem.Properties.Add("IsBold", false);
			}

			if (xmlReader.GetAttribute("IsItalic") != null)
			{
				elem.Properties.Add("IsItalic", bool.Parse(xmlReader.GetAttribute("IsItalic")));
			}
			else
			{
				elem.Properties.Add("IsItalic", false);
			}

			if (xmlReader.GetAttribute("TextColor") != null)
			{
				array = xmlReader.GetAttribute("TextColor").Split(' ');
				elem.Properties.Add("TextColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("NumberColor") != null)
			{
				array = xmlReader.GetAttribute("NumberColor").Split(' ');
				elem.Properties.Add("NumberColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("TextBackground") != null)
			{
				array = xmlReader.GetAttribute("TextBackground").Split(' ');
				elem.Properties.Add("TextBackground", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("NumberBackground") != null)
			{
				array = xmlReader.GetAttribute("NumberBackground").Split(' ');
				elem.Properties.Add("NumberBackground", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("ShineColor") != null)
			{
				array = xmlReader.GetAttribute("ShineColor").Split(' ');
				elem.Properties.Add("ShineColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("Opacity") != null)
			{
				elem.Properties.Add("Opacity", ConvertStringToDouble(xmlReader.GetAttribute("Opacity")));
			}
			else
			{
				elem.Properties.Add("Opacity", 75.0);
			}
		}

		// Export overlay fields are read with empty-string and false defaults, but the method
		// returns null for this type at its end, so LoadDrawings never yields one.
		if (elem.Type == "ExportOverlay")
		{
			if (xmlReader.GetAttribute("IncludeCategoryName") != null)
			{
				elem.Properties.Add("IncludeCategoryName", bool.Parse(xmlReader.GetAttribute("IncludeCategoryName")));
			}
			else
			{
				elem.Properties.Add("IncludeCategoryName", false);
			}

			if (xmlReader.GetAttribute("CategoryName") != null)
			{
				elem.Properties.Add("CategoryName", xmlReader.GetAttribute("CategoryName"));
			}
			else
			{
				elem.Properties.Add("CategoryName", "");
			}

			if (xmlReader.GetAttribute("IncludeActionName") != null)
			{
				elem.Properties.Add("IncludeActionName", bool.Parse(xmlReader.GetAttribute("IncludeActionName")));
			}
			else
			{
				elem.Properties.Add("IncludeActionName", false);
			}

			if (xmlReader.GetAttribute("ActionName") != null)
			{
				elem.Properties.Add("ActionName", xmlReader.GetAttribute("ActionName"));
			}
			else
			{
				elem.Properties.Add("ActionName", "");
			}

			if (xmlReader.GetAttribute("IncludeNote") != null)
			{
				elem.Properties.Add("IncludeNote", bool.Parse(xmlReader.GetAttribute("IncludeNote")));
			}
			else
			{
				elem.Properties.Add("IncludeNote", false);
			}

			if (xmlReader.GetAttribute("Note") != null)
			{
				elem.Properties.Add("Note", xmlReader.GetAttribute("Note"));
			}
			else
			{
				elem.Properties.Add("Note", "");
			}

			if (xmlReader.GetAttribute("IncludeLabels") != null)
			{
				elem.Properties.Add("IncludeLabels", bool.Parse(xmlReader.GetAttribute("IncludeLabels")));
			}
			else
			{
				elem.Properties.Add("IncludeLabels", false);
			}

			if (xmlReader.GetAttribute("Labels") != null)
			{
				elem.Properties.Add("Labels", xmlReader.GetAttribute("Labels"));
			}
			else
			{
				elem.Properties.Add("Labels", "");
			}
		}

		// Images have no required attributes: Position, Size and ImageFilepath are added only when
		// present, and AspectRatioLocked defaults to false.
		if (elem.Type == "Image")
		{
			if (xmlReader.GetAttribute("Position") != null)
			{
				string[] array = xmlReader.GetAttribute("Position").Split(' ');
				elem.Properties.Add("Position", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("Size") != null)
			{
				string[] array = xmlReader.GetAttribute("Size").Split(' ');
				elem.Properties.Add("Size", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("ImageFilepath") != null)
			{
				elem.Properties.Add("ImageFilepath", xmlReader.GetAttribute("ImageFilepath"));
			}

			if (xmlReader.GetAttribute("AspectRatioLocked") != null)
			{
				elem.Properties.Add("AspectRatioLocked", bool.Parse(xmlReader.GetAttribute("AspectRatioLocked")));
			}
			else
			{
				elem.Properties.Add("AspectRatioLocked", false);
			}
		}

		// Magnifier and Spotlight both require Position. The fallback color {255, 255, 255, 0} is
		// parsed only for Magnifier; Spotlight is also in the area block further down, which reads
		// its Color there.
		if (elem.Type == "Magnifier" || elem.Type == "Spotlight")
		{
			string[] array = xmlReader.GetAttribute("Position").Split(' ');
			string[] array2 = new string[4]
			{
				"255",
				"255",
				"255",
				"0"
			};
			if (xmlReader.GetAttribute("Color") != null)
			{
				array2 = xmlReader.GetAttribute("Color").Split(' ');
			}

			elem.Properties.Add("Position", new double[2]
			{
				ConvertStringToDouble(array[0]),
				ConvertStringToDouble(array[1])
			});
			if (xmlReader.GetAttribute("Size") != null)
			{
				array = xmlReader.GetAttribute("Size").Split(' ');
				elem.Properties.Add("Size", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (elem.Type == "Magnifier")
			{
				elem.Properties.Add("Color", new byte[4]
				{
					byte.Parse(array2[0]),
					byte.Parse(array2[1]),
					byte.Parse(array2[2]),
					byte.Parse(array2[3])
				});
				// ZoomSize defaults to 2 and IsRectangleShape to false when absent.
				if (xmlReader.GetAttribute("ZoomSize") != null)
				{
					elem.Properties.Add("ZoomSize", ConvertStringToDouble(xmlReader.GetAttribute("ZoomSize")));
				}
				else
				{
					elem.Properties.Add("ZoomSize", 2.0);
				}

				if (xmlReader.GetAttribute("IsRectangleShape") != null)
				{
					elem.Properties.Add("IsRectangleShape", bool.Parse(xmlReader.GetAttribute("IsRectangleShape")));
				}
				else
				{
					elem.Properties.Add("IsRectangleShape", false);
				}
			}
		}

		// Straight-line and pick-and-roll types. Every point and color attribute here is optional;
		// an absent one simply adds no key.
		if (new List<string> { "PlayerArrow", "PlayerDashedArrow", "FieldLine", "FieldDashedLine", "FieldCurvedLine", "PickAndRoll", "CurvedLineArrow", "DashedPickAndRoll", "DistanceArrow" }.IndexOf(elem.Type) > -1)
		{
			if (xmlReader.GetAttribute("StartPoint") != null)
			{
				string[] array = xmlReader.GetAttribute("StartPoint").Split(' ');
				elem.Properties.Add("StartPoint", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("EndPoint") != null)
			{
				string[] array = xmlReader.GetAttribute("EndPoint").Split(' ');
				elem.Properties.Add("EndPoint", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("LeftPoint") != null)
			{
				string[] array = xmlReader.GetAttribute("LeftPoint").Split(' ');
				elem.Properties.Add("LeftPoint", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("RightPoint") != null)
			{
				string[] array = xmlReader.GetAttribute("RightPoint").Split(' ');
				elem.Properties.Add("RightPoint", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("Color") != null)
			{
				string[] array = xmlReader.GetAttribute("Color").Split(' ');
				elem.Properties.Add("Color", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("ShineColor") != null)
			{
				string[] array = xmlReader.GetAttribute("ShineColor").Split(' ');
				elem.Properties.Add("ShineColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			// PlayerDashedArrow is stored as PlayerArrow with IsDashed true. This runs before the
			// IsDashed attribute is read, and that read is guarded by ContainsKey, so for this
			// type the true value wins over any IsDashed attribute it carries.
			if (elem.Type == "PlayerDashedArrow")
			{
				elem.Type = "PlayerArrow";
				if (!elem.Properties.ContainsKey("IsDashed"))
				{
					elem.Properties.Add("IsDashed", true);
				}
			}

			string attribute = xmlReader.GetAttribute("IsDashed");
			if (attribute != null && !elem.Properties.ContainsKey("IsDashed"))
			{
				elem.Properties.Add("IsDashed", bool.Parse(attribute));
			}

			string attribute2 = xmlReader.GetAttribute("UseForDistanceMeasure");
			if (attribute2 != null && !elem.Properties.ContainsKey("UseForDistanceMeasure"))
			{
				elem.Properties.Add("UseForDistanceMeasure", bool.Parse(attribute2));
			}

			string attribute3 = xmlReader.GetAttribute("TextColor");
			if (attribute3 != null)
			{
				string[] array = attribute3.Split(' ');
				elem.Properties.Add("TextColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			string attribute4 = xmlReader.GetAttribute("TextFillColor");
			if (attribute4 != null)
			{
				string[] array = attribute4.Split(' ');
				elem.Properties.Add("TextFillColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			// A pick-and-roll without either side point gets both derived: each lies 0.025 from
			// EndPoint, along the start-to-end direction turned by −1.57075 and +1.57075 radians.
			// For StartPoint (0,0) and EndPoint (1,0) the direction is 0, giving LeftPoint about
			// (1, −0.025) and RightPoint about (1, 0.025). If only one side point was read,
			// nothing is derived.
			if (elem.Type == "PickAndRoll" && !elem.Properties.ContainsKey("LeftPoint") && !elem.Properties.ContainsKey("RightPoint"))
			{
				SKPoint startPoint = elem.GetPointOrDefault("StartPoint");
				SKPoint endPoint = elem.GetPointOrDefault("EndPoint");
				double leftAngle = Math.Atan2(endPoint.Y - startPoint.Y, endPoint.X - startPoint.X) - 1.57075;
				double rightAngle = Math.Atan2(endPoint.Y - startPoint.Y, endPoint.X - startPoint.X) + 1.57075;
				float sideOffset = 0.025f;
				SKPoint leftPoint = new SKPoint((float)(endPoint.X + Math.Cos(leftAngle) * sideOffset), (float)(endPoint.Y + Math.Sin(leftAngle) * sideOffset));
				SKPoint rightPoint = new SKPoint((float)(endPoint.X + Math.Cos(rightAngle) * sideOffset), (float)(endPoint.Y + Math.Sin(rightAngle) * sideOffset));
				elem.SetPoint("LeftPoint", leftPoint);
				elem.SetPoint("RightPoint", rightPoint);
			}
		}

		// Parabolic arrow types. Here IsDashed is read first and without a ContainsKey guard, so
		// an explicit attribute wins over the dashed value set for ParabolicDashedArrow below.
		if (new List<string> { "ParabolicArrow", "ParabolicArrow2", "ParabolicDashedArrow", "ParabolicPickAndRoll" }.IndexOf(elem.Type) > -1)
		{
			if (xmlReader.GetAttribute("StartPoint") != null)
			{
				string[] array = xmlReader.GetAttribute("StartPoint").Split(' ');
				elem.Properties.Add("StartPoint", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("EndPoint") != null)
			{
				string[] array = xmlReader.GetAttribute("EndPoint").Split(' ');
				elem.Properties.Add("EndPoint", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("CenterPoint") != null)
			{
				string[] array = xmlReader.GetAttribute("CenterPoint").Split(' ');
				elem.Properties.Add("CenterPoint", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("LeftPoint") != null)
			{
				string[] array = xmlReader.GetAttribute("LeftPoint").Split(' ');
				elem.Properties.Add("LeftPoint", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("RightPoint") != null)
			{
				string[] array = xmlReader.GetAttribute("RightPoint").Split(' ');
				elem.Properties.Add("RightPoint", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("Color") != null)
			{
				string[] array = xmlReader.GetAttribute("Color").Split(' ');
				elem.Properties.Add("Color", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			string attribute5 = xmlReader.GetAttribute("IsDashed");
			if (attribute5 != null)
			{
				elem.Properties.Add("IsDashed", bool.Parse(attribute5));
			}

			string attribute6 = xmlReader.GetAttribute("HasShadow");
			if (attribute6 != null && !elem.Properties.ContainsKey("HasShadow"))
			{
				elem.Properties.Add("HasShadow", bool.Parse(attribute6));
			}

			// ParabolicArrow and ParabolicDashedArrow are folded into ParabolicArrow2, and the
			// order of these checks matters: the renamed types get HasShadow false when absent,
			// and only afterwards does an element read as ParabolicArrow2 get true. So a
			// ParabolicArrow without HasShadow loads without a shadow, while a ParabolicArrow2
			// without it loads with one.
			if (elem.Type == "ParabolicArrow")
			{
				elem.Type = "ParabolicArrow2";
				if (!elem.Properties.ContainsKey("HasShadow"))
				{
					elem.Properties.Add("HasShadow", false);
				}
			}

			if (elem.Type == "ParabolicDashedArrow")
			{
				elem.Type = "ParabolicArrow2";
				if (!elem.Properties.ContainsKey("HasShadow"))
				{
					elem.Properties.Add("HasShadow", false);
				}

				if (!elem.Properties.ContainsKey("IsDashed"))
				{
					elem.Properties.Add("IsDashed", true);
				}
			}

			if (elem.Type == "ParabolicArrow2" && !elem.Properties.ContainsKey("HasShadow"))
			{
				elem.Properties.Add("HasShadow", true);
			}

			// Derives the side points from StartPoint and EndPoint the same way as for
			// PickAndRoll, again only when both are absent.
			if (elem.Type == "ParabolicPickAndRoll" && !elem.Properties.ContainsKey("LeftPoint") && !elem.Properties.ContainsKey("RightPoint"))
			{
				SKPoint startPoint = elem.GetPointOrDefault("StartPoint");
				SKPoint endPoint = elem.GetPointOrDefault("EndPoint");
				double leftAngle = Math.Atan2(endPoint.Y - startPoint.Y, endPoint.X - startPoint.X) - 1.57075;
				double rightAngle = Math.Atan2(endPoint.Y - startPoint.Y, endPoint.X - startPoint.X) + 1.57075;
				float sideOffset = 0.025f;
				SKPoint leftPoint = new SKPoint((float)(endPoint.X + Math.Cos(leftAngle) * sideOffset), (float)(endPoint.Y + Math.Sin(leftAngle) * sideOffset));
				SKPoint rightPoint = new SKPoint((float)(endPoint.X + Math.Cos(rightAngle) * sideOffset), (float)(endPoint.Y + Math.Sin(rightAngle) * sideOffset));
				elem.SetPoint("LeftPoint", leftPoint);
				elem.SetPoint("RightPoint", rightPoint);
			}

			string attribute7 = xmlReader.GetAttribute("UseForDistanceMeasure");
			if (attribute7 != null && !elem.Properties.ContainsKey("UseForDistanceMeasure"))
			{
				elem.Properties.Add("UseForDistanceMeasure", bool.Parse(attribute7));
			}

			string attribute8 = xmlReader.GetAttribute("TextColor");
			if (attribute8 != null)
			{
				string[] array = attribute8.Split(' ');
				elem.Properties.Add("TextColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			string attribute9 = xmlReader.GetAttribute("TextFillColor");
			if (attribute9 != null)
			{
				string[] array = attribute9.Split(' ');
				elem.Properties.Add("TextFillColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}
		}

		// Circle and target types. Every color and geometry attribute here is optional, and Radius
		// is a single number rather than a pair.
		if (new List<string>
		{
			"PlayerCircle", "PlayerCircle2", "PlayerCross", "RadarAndDashedCircle", "CircleWithRadar", "DashedCircleAndRadar", "Spotlight3D", "TargetObject"
		}.IndexOf(elem.Type) > -1)
		{
			if (xmlReader.GetAttribute("Color") != null)
			{
				string[] array = xmlReader.GetAttribute("Color").Split(' ');
				elem.Properties.Add("Color", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("RimColor") != null)
			{
				string[] array = xmlReader.GetAttribute("RimColor").Split(' ');
				elem.Properties.Add("RimColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("FillColor") != null)
			{
				string[] array = xmlReader.GetAttribute("FillColor").Split(' ');
				elem.Properties.Add("FillColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("RaysColor") != null)
			{
				string[] array = xmlReader.GetAttribute("RaysColor").Split(' ');
				elem.Properties.Add("RaysColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("RadarColor") != null)
			{
				string[] array = xmlReader.GetAttribute("RadarColor").Split(' ');
				elem.Properties.Add("RadarColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("InnerColor") != null)
			{
				string[] array = xmlReader.GetAttribute("InnerColor").Split(' ');
				elem.Properties.Add("InnerColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("OuterColor") != null)
			{
				string[] array = xmlReader.GetAttribute("OuterColor").Split(' ');
				elem.Properties.Add("OuterColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("DotColor") != null)
			{
				string[] array = xmlReader.GetAttribute("DotColor").Split(' ');
				elem.Properties.Add("DotColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("Radius") != null)
			{
				string attribute10 = xmlReader.GetAttribute("Radius");
				elem.Properties.Add("Radius", ConvertStringToDouble(attribute10));
			}

			if (xmlReader.GetAttribute("Size") != null)
			{
				string[] array = xmlReader.GetAttribute("Size").Split(' ');
				elem.Properties.Add("Size", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			if (xmlReader.GetAttribute("Position") != null)
			{
				string[] array = xmlReader.GetAttribute("Position").Split(' ');
				elem.Properties.Add("Position", new double[2]
				{
					ConvertStringToDouble(array[0]),
					ConvertStringToDouble(array[1])
				});
			}

			// For Spotlight3D, when an IsFullHeight attribute is present and no RaysColor was read
			// above, RaysColor defaults to {255, 255, 0, 0}; files without IsFullHeight get
			// neither key. IsNewSpotlight defaults to false.
			if (elem.Type == "Spotlight3D")
			{
				string attribute11 = xmlReader.GetAttribute("IsFullHeight");
				if (attribute11 != null)
				{
					if (!elem.Properties.ContainsKey("IsFullHeight"))
					{
						elem.Properties.Add("IsFullHeight", bool.Parse(attribute11));
					}

					if (!elem.Properties.ContainsKey("RaysColor"))
					{
						elem.Properties.Add("RaysColor", new byte[4]
						{
							255,
							255,
							0,
							0
						});
					}
				}

				if (xmlReader.GetAttribute("IsNewSpotlight") != null)
				{
					elem.Properties.Add("IsNewSpotlight", bool.Parse(xmlReader.GetAttribute("IsNewSpotlight")));
				}
				else
				{
					elem.Properties.Add("IsNewSpotlight", false);
				}
			}
		}

		// The statically tracked text reads its timer settings here, by the same rules as
		// SimpleText2D.
		if (elem.Type == "SimpleText2DStaticTracking")
		{
			if (xmlReader.GetAttribute("IsTimer") != null)
			{
				bool isTimer = bool.Parse(xmlReader.GetAttribute("IsTimer"));
				elem.Properties.Add("IsTimer", isTimer);
				if (isTimer && xmlReader.GetAttribute("LineDecorationColor") != null)
				{
					string[] array = xmlReader.GetAttribute("LineDecorationColor").Split(' ');
					elem.Properties.Add("LineDecorationColor", new byte[4]
					{
						byte.Parse(array[0]),
						byte.Parse(array[1]),
						byte.Parse(array[2]),
						byte.Parse(array[3])
					});
				}
			}
			else
			{
				elem.Properties.Add("IsTimer", false);
			}
		}

		// For the listed trackable types, tracking box attributes are read only when both size and
		// position are non-empty, and are stored as SKPoint values, not double arrays. Any failure
		// while parsing them drops the whole element: a message goes to the console and null is
		// returned.
		if (elem.Type == "Spotlight3D" || elem.Type == "TargetObject" || elem.Type == "Magnifier" || elem.Type == "SimpleText2DWithNumber" || elem.Type == "SimpleText2DStaticTracking" || elem.Type == "Image" || elem.Type == "PlayerCircle2" || elem.Type == "SimpleText2D" || elem.Type == "SimpleText2DWithTriangle" || elem.Type == "PlayerCircle" || elem.Type == "RadarAndDashedCircle" || elem.Type == "PlayerCross")
		{
			try
			{
				string attribute12 = xmlReader.GetAttribute("TrackingBoundingBoxSize");
				string attribute13 = xmlReader.GetAttribute("TrackingBoundingBoxPosition");
				if (!string.IsNullOrEmpty(attribute12) && !string.IsNullOrEmpty(attribute13))
				{
					string[] array = attribute12.Split(' ');
					string[] array2 = attribute13.Split(' ');
					elem.Properties.Add("TrackingBoundingBoxSize", new SKPoint((float)ConvertStringToDouble(array[0]), (float)ConvertStringToDouble(array[1])));
					elem.Properties.Add("TrackingBoundingBoxPosition", new SKPoint((float)ConvertStringToDouble(array2[0]), (float)ConvertStringToDouble(array2[1])));
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("de.Type == \"Spotlight3D\" or de.Type == \"TargetObject\" or de.Type == \"Spotlight\" or de.Type == \"PlayerCircle2\" read error: " + ex.ToString());
				return null;
			}
		}

		// PlayerGhost attributes are all optional. A parse failure is swallowed, so the element
		// keeps whatever properties were added before the failing one.
		if (elem.Type == "PlayerGhost")
		{
			try
			{
				if (xmlReader.GetAttribute("Size") != null)
				{
					string[] array = xmlReader.GetAttribute("Size").Split(' ');
					elem.Properties.Add("Size", new double[2]
					{
						ConvertStringToDouble(array[0]),
						ConvertStringToDouble(array[1])
					});
				}

				if (xmlReader.GetAttribute("EndPoint") != null)
				{
					string[] array = xmlReader.GetAttribute("EndPoint").Split(' ');
					elem.Properties.Add("EndPoint", new double[2]
					{
						ConvertStringToDouble(array[0]),
						ConvertStringToDouble(array[1])
					});
				}

				if (xmlReader.GetAttribute("Origin") != null)
				{
					string[] array = xmlReader.GetAttribute("Origin").Split(' ');
					elem.Properties.Add("Origin", new double[2]
					{
						ConvertStringToDouble(array[0]),
						ConvertStringToDouble(array[1])
					});
				}

				if (xmlReader.GetAttribute("GhostPlayerSize") != null)
				{
					string[] array = xmlReader.GetAttribute("GhostPlayerSize").Split(' ');
					elem.Properties.Add("GhostPlayerSize", new double[2]
					{
						ConvertStringToDouble(array[0]),
						ConvertStringToDouble(array[1])
					});
				}

				if (xmlReader.GetAttribute("ShineColor") != null)
				{
					string[] array = xmlReader.GetAttribute("ShineColor").Split(' ');
					elem.Properties.Add("ShineColor", new byte[4]
					{
						byte.Parse(array[0]),
						byte.Parse(array[1]),
						byte.Parse(array[2]),
						byte.Parse(array[3])
					});
				}

				if (xmlReader.GetAttribute("LineColor") != null)
				{
					string[] array = xmlReader.GetAttribute("LineColor").Split(' ');
					elem.Properties.Add("LineColor", new byte[4]
					{
						byte.Parse(array[0]),
						byte.Parse(array[1]),
						byte.Parse(array[2]),
						byte.Parse(array[3])
					});
				}
			}
			catch
			{
			}
		}

		// Area, formation, trajectory, freehand and vision types. Freehand2D requires Position,
		// but a failure there is swallowed like PlayerGhost's; the colors below are optional for
		// every type in the list.
		if (elem.Type == "PlayerFormation" || elem.Type == "PlayerTrajectory" || elem.Type == "PlayerDashedTrajectory" || elem.Type == "PlayerArea" || elem.Type == "FieldArea" || elem.Type == "Freehand2D" || elem.Type == "PlayerVision" || elem.Type == "Spotlight" || elem.Type == "AreaWithTexture" || elem.Type == "PlayerAreaWithTexture" || elem.Type == "PlayerFormationWithDashedCircleAndRadar" || elem.Type == "PlayerFormationWithFilledCircleAndRadar" || elem.Type == "PlayerFormationWithRadarAndDashedCircle" || elem.Type == "PlayerAreaWithTextureRadarAndDashedCircle" || elem.Type == "PlayerAreaWithTextureDashedCircleAndRadar" || elem.Type == "PlayerAreaWithTextureFilledCircleAndRadar" || elem.Type == "PlayerAreaWithRadarAndDashedCircle" || elem.Type == "PlayerAreaWithFilledCircleAndRadar" || elem.Type == "PlayerAreaWithDashedCircleAndRadar" || elem.Type == "PlayerFormationWithPlayerCircle2" || elem.Type == "PlayerAreaWithTextureAndPlayerCircle2" || elem.Type == "AreaWithTextureAndDynamicLines" || elem.Type == "PlayerFormationWithSpotlight" || elem.Type == "PlayerAreaWithTextureAndSpotlight" || elem.Type == "FieldAreaWithDynamicLines")
		{
			if (elem.Type == "PlayerVision")
			{
				if (xmlReader.GetAttribute("VisionColor") != null)
				{
					string[] array = xmlReader.GetAttribute("VisionColor").Split(' ');
					elem.Properties.Add("VisionColor", new byte[4]
					{
						byte.Parse(array[0]),
						byte.Parse(array[1]),
						byte.Parse(array[2]),
						byte.Parse(array[3])
					});
				}

				string attribute14 = xmlReader.GetAttribute("WaveColor");
				if (attribute14 != null)
				{
					string[] array = attribute14.Split(' ');
					elem.Properties.Add("WaveColor", new byte[4]
					{
						byte.Parse(array[0]),
						byte.Parse(array[1]),
						byte.Parse(array[2]),
						byte.Parse(array[3])
					});
				}
			}

			if (elem.Type == "Freehand2D")
			{
				try
				{
					string[] array = xmlReader.GetAttribute("Position").Split(' ');
					elem.Properties.Add("Position", new double[2]
					{
						ConvertStringToDouble(array[0]),
						ConvertStringToDouble(array[1])
					});
					if (xmlReader.GetAttribute("Size") != null)
					{
						array = xmlReader.GetAttribute("Size").Split(' ');
						elem.Properties.Add("Size", new double[2]
						{
							ConvertStringToDouble(array[0]),
							ConvertStringToDouble(array[1])
						});
					}
				}
				catch
				{
				}
			}

			if (xmlReader.GetAttribute("Color") != null)
			{
				string[] array = xmlReader.GetAttribute("Color").Split(' ');
				elem.Properties.Add("Color", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("CircleColor") != null)
			{
				string[] array = xmlReader.GetAttribute("CircleColor").Split(' ');
				elem.Properties.Add("CircleColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("RadarColor") != null)
			{
				string[] array = xmlReader.GetAttribute("RadarColor").Split(' ');
				elem.Properties.Add("RadarColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("RimColor") != null)
			{
				string[] array = xmlReader.GetAttribute("RimColor").Split(' ');
				elem.Properties.Add("RimColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("FillColor") != null)
			{
				string[] array = xmlReader.GetAttribute("FillColor").Split(' ');
				elem.Properties.Add("FillColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("FillColor1") != null)
			{
				string[] array = xmlReader.GetAttribute("FillColor1").Split(' ');
				elem.Properties.Add("FillColor1", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("FillColor2") != null)
			{
				string[] array = xmlReader.GetAttribute("FillColor2").Split(' ');
				elem.Properties.Add("FillColor2", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("LineColor") != null)
			{
				string[] array = xmlReader.GetAttribute("LineColor").Split(' ');
				elem.Properties.Add("LineColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("InnerColor") != null)
			{
				string[] array = xmlReader.GetAttribute("InnerColor").Split(' ');
				elem.Properties.Add("InnerColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("OuterColor") != null)
			{
				string[] array = xmlReader.GetAttribute("OuterColor").Split(' ');
				elem.Properties.Add("OuterColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("DotColor") != null)
			{
				string[] array = xmlReader.GetAttribute("DotColor").Split(' ');
				elem.Properties.Add("DotColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("ShineColor") != null)
			{
				string[] array = xmlReader.GetAttribute("ShineColor").Split(' ');
				elem.Properties.Add("ShineColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			if (xmlReader.GetAttribute("RaysColor") != null)
			{
				string[] array = xmlReader.GetAttribute("RaysColor").Split(' ');
				elem.Properties.Add("RaysColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			string attribute15 = xmlReader.GetAttribute("UseForDistanceMeasure");
			if (attribute15 != null && !elem.Properties.ContainsKey("UseForDistanceMeasure"))
			{
				elem.Properties.Add("UseForDistanceMeasure", bool.Parse(attribute15));
			}

			string attribute16 = xmlReader.GetAttribute("TextColor");
			if (attribute16 != null)
			{
				string[] array = attribute16.Split(' ');
				elem.Properties.Add("TextColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}

			string attribute17 = xmlReader.GetAttribute("TextFillColor");
			if (attribute17 != null)
			{
				string[] array = attribute17.Split(' ');
				elem.Properties.Add("TextFillColor", new byte[4]
				{
					byte.Parse(array[0]),
					byte.Parse(array[1]),
					byte.Parse(array[2]),
					byte.Parse(array[3])
				});
			}
		}

		// The subtree reader keeps this loop from running past the drawingelement's end tag into a
		// following sibling.
		XmlReader xmlReader2 = xmlReader.ReadSubtree();
		while (xmlReader2.Read())
		{
			// Each bbox becomes one TrackingInfo, appended in document order to the TrackingInfo
			// list, which is created and stored on first use.
			if (xmlReader2.NodeType == XmlNodeType.Element && xmlReader2.Name == "trackinginfo")
			{
				XmlReader xmlReader3 = xmlReader2.ReadSubtree();
				while (xmlReader3.Read())
				{
					if (xmlReader3.NodeType != XmlNodeType.Element || !(xmlReader3.Name == "bbox"))
					{
						continue;
					}

					string[] array = xmlReader.GetAttribute("offset").Split(' ');
					SKPoint boundingBoxOffset = new SKPoint((float)ConvertStringToDouble(array[0]), (float)ConvertStringToDouble(array[1]));
					array = xmlReader.GetAttribute("size").Split(' ');
					SKSize boundingBoxSize = new SKSize((float)ConvertStringToDouble(array[0]), (float)ConvertStringToDouble(array[1]));
					TrackingInfo trackingInfo = new TrackingInfo
					{
						BoundingBoxSize = boundingBoxSize,
						BoundingBoxOffset = boundingBoxOffset
					};
					List<TrackingInfo> list = elem.GetValueOrDefault<List<TrackingInfo>>("TrackingInfo");
					if (list == null)
					{
						list = new List<TrackingInfo>();
					}

					elem.SetValue("TrackingInfo", list);
					list.Add(trackingInfo);
				}
			}

			// AreaCenters is stored under the name Centers. Each center must hold two or four
			// numbers; "1 2" gives {1, 2}, while an entry such as "1 2 3" is dropped.
			if (xmlReader2.NodeType == XmlNodeType.Element && (xmlReader2.Name == "Centers" || xmlReader2.Name == "Points" || xmlReader2.Name == "PointVectors" || xmlReader2.Name == "AreaCenters"))
			{
				string name = xmlReader2.Name;
				if (name == "AreaCenters")
				{
					name = "Centers";
				}

				List<double[]> list2 = new List<double[]>();
				XmlReader xmlReader4 = xmlReader2.ReadSubtree();
				while (xmlReader4.Read())
				{
					if (xmlReader4.NodeType != XmlNodeType.Element || !(xmlReader4.Name == "center"))
					{
						continue;
					}

					string[] array = xmlReader4.ReadInnerXml().Split(' ');
					if (array.Count() == 2)
					{
						double num = ConvertStringToDouble(array[0]);
						double num2 = ConvertStringToDouble(array[1]);
						list2.Add(new double[2]
						{
							num,
							num2
						});
					}

					if (array.Count() == 4)
					{
						double num3 = ConvertStringToDouble(array[0]);
						double num4 = ConvertStringToDouble(array[1]);
						double num5 = ConvertStringToDouble(array[2]);
						double num6 = ConvertStringToDouble(array[3]);
						list2.Add(new double[4]
						{
							num3,
							num4,
							num5,
							num6
						});
					}
				}

				elem.Properties.Add(name, list2);
			}

			// centersize entries are kept only when they hold exactly two numbers.
			if (xmlReader2.NodeType == XmlNodeType.Element && xmlReader2.Name == "CenterSizes")
			{
				string name2 = xmlReader2.Name;
				List<double[]> list3 = new List<double[]>();
				XmlReader xmlReader5 = xmlReader2.ReadSubtree();
				while (xmlReader5.Read())
				{
					if (xmlReader5.NodeType != XmlNodeType.Element || !(xmlReader5.Name == "centersize"))
					{
						continue;
					}

					string[] array = xmlReader5.ReadInnerXml().Split(' ');
					if (array.Count() == 2)
					{
						double num7 = ConvertStringToDouble(array[0]);
						double num8 = ConvertStringToDouble(array[1]);
						list3.Add(new double[2]
						{
							num7,
							num8
						});
					}
				}

				elem.Properties.Add(name2, list3);
			}

			// isTrackingStatic goes through TryParse, so a malformed value becomes false instead
			// of throwing. Each animation start tag opens a new inner list and every keyframe goes
			// into the last list opened, so an element saved with two animations of three and one
			// frames loads as lists of 3 and 1.
			if (xmlReader2.NodeType == XmlNodeType.Element && xmlReader2.Name == "animations")
			{
				DBDrawingElement dBDrawingElement = elem;
				if (xmlReader2.GetAttribute("isTrackingStatic") != null)
				{
					bool result;
					bool.TryParse(xmlReader2.GetAttribute("isTrackingStatic"), out result);
					dBDrawingElement.SetValue("IsTrackingStatic", result);
				}

				List<List<KeyFrame>> list4 = dBDrawingElement.GetValueOrDefault<List<List<KeyFrame>>>("KeyFrames");
				if (list4 == null)
				{
					dBDrawingElement.SetValue("KeyFrames", new List<List<KeyFrame>>());
					list4 = dBDrawingElement.GetValueOrDefault<List<List<KeyFrame>>>("KeyFrames");
				}

				XmlReader xmlReader6 = xmlReader2.ReadSubtree();
				while (xmlReader6.Read())
				{
					if (xmlReader6.NodeType == XmlNodeType.Element && xmlReader6.Name == "animation")
					{
						list4.Add(new List<KeyFrame>());
					}

					if (xmlReader6.NodeType == XmlNodeType.Element && xmlReader6.Name == "keyframe")
					{
						double time = ConvertStringToDouble(xmlReader.GetAttribute("time"));
						string[] array = xmlReader.GetAttribute("position").Split(' ');
						SKPoint position = new SKPoint((float)ConvertStringToDouble(array[0]), (float)ConvertStringToDouble(array[1]));
						KeyFrame keyFrame = new KeyFrame
						{
							Time = time,
							Position = position
						};
						dBDrawingElement.GetValueOrDefault<List<List<KeyFrame>>>("KeyFrames").Last().Add(keyFrame);
					}
				}
			}

			// Camera values are parsed with ConvertStringToDouble; an element without a camera
			// child keeps the CameraInfo it was constructed with.
			if (xmlReader2.NodeType == XmlNodeType.Element && xmlReader2.Name == "camera")
			{
				double distance = ConvertStringToDouble(xmlReader.GetAttribute("distance"));
				double height = ConvertStringToDouble(xmlReader.GetAttribute("height"));
				double fieldOfView = ConvertStringToDouble(xmlReader.GetAttribute("fov"));
				double tiltAngle = ConvertStringToDouble(xmlReader.GetAttribute("tiltAngle"));
				elem.CameraInfo = new DBCameraInfo(0, distance, height, fieldOfView, tiltAngle);
			}
		}

		if (elem.Type == "ExportOverlay")
		{
			return null;
		}

		return elem;
	}

	/// <summary>
	/// Splits an analysis into storage pieces keyed by name: root.xml holds the reduced analysis,
	/// and each drawing element of the analysis's own actions gets a standalone document keyed by
	/// its Id. Each value pairs the lowercase hex MD5 of the bytes, 32 characters after the dashes
	/// of BitConverter's form are removed, with the bytes. A drawing shared by several actions is
	/// written once per occurrence under the same key, the later write replacing the earlier.
	/// </summary>
	public static Dictionary<string, (string, byte[])> ShardAnalysis(DBVideoAnalysis videoAnalysis)
	{
		Dictionary<string, (string, byte[])> dictionary = new Dictionary<string, (string, byte[])>();
		using MemoryStream memoryStream = new MemoryStream();
		Save(memoryStream, videoAnalysis, reduced: true);
		byte[] array = memoryStream.ToArray();
		dictionary["root.xml"] = (BitConverter.ToString(MD5.HashData(array)).Replace("-", "").ToLowerInvariant(), array);
		foreach (DBVideoAction videoAction in videoAnalysis.VideoActions)
		{
			foreach (DBDrawingElement drawingElement in videoAction.DrawingElements)
			{
				// Each drawing document is written with the same settings as Save, so an element
				// whose properties serialize the same way produces the same bytes and the same
				// hash, which is what lets SaveSharded skip it.
				MemoryStream memoryStream2 = new MemoryStream();
				XmlWriter xmlWriter = XmlWriter.Create(memoryStream2, new XmlWriterSettings
				{
					Indent = true,
					IndentChars = "\t",
					NewLineOnAttributes = true
				});
				xmlWriter.WriteStartDocument();
				SaveDBDrawingElementToXmlWriter(drawingElement, xmlWriter);
				xmlWriter.WriteEndDocument();
				xmlWriter.Close();
				array = memoryStream2.ToArray();
				dictionary[drawingElement.Id] = (BitConverter.ToString(MD5.HashData(array)).Replace("-", "").ToLowerInvariant(), array);
				memoryStream2.Dispose();
			}
		}

		return dictionary;
	}

	/// <summary>
	/// root.xml must be present: the indexer throws KeyNotFoundException otherwise. The hash half
	/// of each entry is not used here.
	/// </summary>
	public static DBVideoAnalysis LoadFromShards(Dictionary<string, (string, byte[])> shards, bool loadAllData = false)
	{
		Dictionary<string, DBDrawingElement> preloadedDrawingElements = new Dictionary<string, DBDrawingElement>();
		foreach (KeyValuePair<string, (string, byte[])> shard in shards)
		{
			// Every entry except root.xml is parsed as a single drawing element. It is stored
			// under the Id read from inside the XML, not under the shard's name. Root's idlist
			// attributes look elements up by that Id; an element that reads as null (an export
			// overlay or a malformed tracking box) is skipped, as in an unsharded load.
			if (string.Compare(shard.Key, "root.xml") != 0)
			{
				using MemoryStream stream = new MemoryStream(shard.Value.Item2);
				// MoveToContent skips the declaration, leaving the reader on the drawingelement
				// root that LoadDBDrawingElement expects.
				XmlReader xmlReader = XmlReader.Create(stream);
				if (xmlReader.MoveToContent() == XmlNodeType.Element)
				{
					DBDrawingElement dBDrawingElement = LoadDBDrawingElement(xmlReader);
					if (dBDrawingElement != null)
						preloadedDrawingElements[dBDrawingElement.Id] = dBDrawingElement;
				}
			}
		}

		DBVideoAnalysis result;
		// With loadAllData false, Load returns just the header and the preloaded drawings go
		// unused.
		using (MemoryStream stream2 = new MemoryStream(shards["root.xml"].Item2))
		{
			result = Load(stream2, loadAllData, preloadedDrawingElements);
		}

		return result;
	}

	/// <summary>
	/// Saves an analysis under folder as separate pieces and returns null on success or an error
	/// text. The folder is checked, and created if needed, only the first time this process sees
	/// it, which a bare folder entry in ShardCache records. Unchanged pieces are skipped by hash
	/// and the rest are copied in parallel. Progress is reported as 0 before the upload and 1 only
	/// after a fully successful one.
	/// </summary>
	public static async Task<string> SaveSharded(DBVideoAnalysis videoAnalysis, StorageInterface storageInterface, string folder, Action<double> onProgress, CancellationToken ct = default(CancellationToken))
	{
		string err = string.Empty;
		if (!ShardCache.ContainsKey(folder))
		{
			// Exists gives a pair: whether the folder exists and an error text, null when the
			// check itself worked.
			var exStatus = await storageInterface.Exists(folder, ct);
			if ((err = exStatus.Item2) != null)
			{
				return err;
			}

			if (!exStatus.Item1)
			{
				string text = await storageInterface.CreateDirectory(folder, ct);
				if ((err = text) != null)
				{
					return err;
				}
			}

			ShardCache[folder] = (string.Empty, null);
		}

		// Sharding happens before the first progress report and outside the lock, since it reads
		// only the analysis.
		Dictionary<string, (string, byte[])> shards = ShardAnalysis(videoAnalysis);
		onProgress(0.0);
		try
		{
			// Shards whose hash matches the cached hash under the same folder and key were already
			// uploaded unchanged. They are dropped, so only new or changed pieces are copied.
			lock (Lock)
			{
				foreach (KeyValuePair<string, (string, byte[])> item in shards)
				{
					if (ShardCache.TryGetValue(Path.Join(folder, item.Key), out var value) && value.Item1 == item.Value.Item1)
					{
						shards.Remove(item.Key);
					}
				}
			}

			// One task per remaining piece, each copying from its own MemoryStream to folder/name.
			// A failing copy's text is stored in err, which all tasks share, so with several
			// failures the last one written is returned; an exception from a task is rethrown by
			// WhenAll into the catch below.
			List<Task> list = new List<Task>();
			foreach (KeyValuePair<string, (string, byte[])> shard in shards)
			{
				list.Add(Task.Run(async delegate
				{
					MemoryStream stream = new MemoryStream(shard.Value.Item2);
					try
					{
						string text2 = await storageInterface.Copy(stream, Path.Join(folder, shard.Key), delegate
						{
						}, ct);
						if (text2 != null)
						{
							err = text2;
						}
					}
					finally
					{
						stream.Dispose();
					}
				}, ct));
			}

			await Task.WhenAll(list);
			// The cache is refreshed only after every copy task has finished, and only when none
			// failed. It then holds the hashes of what was just sent, so the next save can skip
			// the shards that did not change, and sends again what a failed save left out.
			if (string.IsNullOrEmpty(err))
			{
				lock (Lock)
				{
					foreach (KeyValuePair<string, (string, byte[])> item2 in shards)
					{
						if (!ShardCache.TryGetValue(Path.Join(folder, item2.Key), out var value2) || item2.Value.Item1 != value2.Item1)
						{
							ShardCache[Path.Join(folder, item2.Key)] = item2.Value;
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Exceptions, including those from storage calls or a cancelled ct, end the save with
			// a message and no final progress report.
			return $"Error in SaveSharded.foreach: {ex}";
		}

		if (!string.IsNullOrEmpty(err))
		{
			return err;
		}

		onProgress(1.0);
		return null;
	}

	/// <summary>
	/// Downloads the pieces under folder and rebuilds the analysis, returning it with a null error,
	/// or null with an error text. With loadAllData false only root.xml is fetched, giving a
	/// header-only analysis. Every fetched piece is recorded in ShardCache with its hash, so a
	/// later SaveSharded to the same folder skips pieces that are still equal.
	/// </summary>
	public static async Task<(DBVideoAnalysis?, string? err)> LoadSharded(StorageInterface storageInterface, string folder, Action<double> onProgress, bool loadAllData = false, CancellationToken ct = default(CancellationToken))
	{
		// Each listed entry's second field is the name used both to fetch the piece and as its
		// shard key.
		var (list, err) = await storageInterface.List(folder, ct);
		if (err != null)
		{
			return (null, err);
		}

		onProgress(0.0);
		ConcurrentDictionary<string, (string, byte[])> shards = new ConcurrentDictionary<string, (string, byte[])>();
		try
		{
			List<Task> list2 = new List<Task>();
			foreach (var item in list)
			{
				list2.Add(Task.Run(async delegate
				{
					// Entries whose first field is not 0 are not fetched.
					if (item.Item1 != 0)
					{
						return;
					}

					if (!loadAllData && item.Item2 != "root.xml")
					{
						return;
					}

					MemoryStream ms = new MemoryStream();
					try
					{
						// A non-null Copy result becomes an exception, so WhenAll rethrows it and
						// the catch below reports it.
						string text = await storageInterface.Copy(Path.Join(folder, item.Item2), ms, delegate
						{
						}, ct);
						if (text != null)
						{
							throw new Exception(text);
						}

						byte[] array = ms.ToArray();
						// Tasks write here concurrently, hence the ConcurrentDictionary.
						shards[item.Item2] = (BitConverter.ToString(MD5.HashData(array)).Replace("-", "").ToLowerInvariant(), array);
					}
					finally
					{
						ms.Dispose();
					}
				}, ct));
			}

			await Task.WhenAll(list2);
		}
		catch (Exception ex)
		{
			return (null, $"Error in LoadSharded.foreach: {ex}");
		}

		onProgress(1.0);
		// The cache is refreshed before parsing, so it records the downloaded pieces even if
		// LoadFromShards then fails. After a header-only load it holds just root.xml, so the next
		// save uploads every drawing piece again.
		lock (Lock)
		{
			foreach (KeyValuePair<string, (string, byte[])> item2 in shards)
			{
				ShardCache[Path.Join(folder, item2.Key)] = item2.Value;
			}
		}

		try
		{
			// The concurrent dictionary is copied into a plain one for LoadFromShards; a parse
			// failure, including an absent root.xml, is returned as an error text.
			return (LoadFromShards(new Dictionary<string, (string, byte[])>(shards), loadAllData), null);
		}
		catch (Exception ex)
		{
			return (null, $"Error in LoadSharded.LoadFromShards: {ex}");
		}
	}
}
