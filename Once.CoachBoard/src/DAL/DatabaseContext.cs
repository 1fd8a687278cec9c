/*
 * Serializes training projects to and from XML: a training root whose attributes hold metadata and
 * field settings, containing tactical boards whose drawing elements store their properties as
 * attributes or nested lists. LoadFromStream reads the root, then passes each tacticalBoards
 * subtree to LoadTacticalBoards, which passes each drawingelements subtree to LoadDrawings. Both
 * of those are lazy iterators, drained while the reader is still open. SaveToXmlWriter writes the
 * same layout, and numbers on both sides use the shared dot-decimal format. Coordinates in files
 * without the coordinateFormat marker may be repaired while reading, and non-finite positions and
 * sizes are patched after loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SkiaSharp;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.DAL;
/// <summary>
/// The only fields are the log callback and the number format, so one instance can load and save
/// several trainings in turn. The load and save methods must agree on attribute names, property
/// keys and number layout. If a key is renamed on only one side, that property is dropped on a
/// round trip without any error.
/// </summary>
public class DatabaseContext
{
	/// <summary>
	/// When no callback is passed, the log callback falls back to console output. The number format
	/// starts from the en-US culture, then has its group separator emptied and its decimal
	/// separator pinned to a dot. As a result numbers are written as 1234.5, not in a locale style
	/// such as 1234,5.
	/// </summary>
	public DatabaseContext(Action<string> writeToLog = null!) 
    {
		writeToLog ??= (x => Console.WriteLine(x));
		this.log = writeToLog!;
		this.NumberFormatInfo = new CultureInfo("en-US").NumberFormat;
		this.NumberFormatInfo.NumberGroupSeparator = "";
		this.NumberFormatInfo.NumberDecimalSeparator = ".";
    }
    /// <summary>
    /// Several methods take their own writeToLog parameter, but messages from nested calls are
    /// routed here instead. This covers LoadDrawings called from LoadTacticalBoards and the
    /// Base64ToImage calls in LoadTeam and LoadFieldPerspective.
    /// </summary>
    private readonly Action<string> log;
    /// <summary>
    /// Shared by ConvertToString and ConvertStringToDouble, so writing and reading use the same
    /// dot-separated, ungrouped layout. It is built once in the constructor and not changed
    /// afterwards.
    /// </summary>
    private readonly System.Globalization.NumberFormatInfo NumberFormatInfo;

    /// <summary>
    /// Name of the root attribute that marks a file as holding valid coordinates. SaveToXmlWriter
    /// always writes it. LoadFromStream only checks that it is non-empty and does not compare it
    /// with CoordinateFormatVersion.
    /// </summary>
    private const string CoordinateFormatAttribute = "coordinateFormat";
    /// <summary>
    /// Value written for the coordinate format marker. On load any non-empty value is treated the
    /// same way, so this string is not parsed.
    /// </summary>
    private const string CoordinateFormatVersion = "1";

    #region Convert Methods

    /// <summary>
    /// Converts the double array to a string (in invariant culture).
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <param name="delimiter">The delimiter to use (defaults to a space character).</param>
    /// <returns>Returns value with spaces.</returns>
    public string ConvertToString(double[] value, string delimiter = " ")
    {
        // Each element is formatted with the shared number format and joined with the delimiter,
        // so {0.25, 0.5} becomes "0.25 0.5". LoadDrawings splits Position, Size and the center
        // lists on a single space, which is why the default delimiter matters. An empty array
        // yields an empty string.
        return string.Join(delimiter, value.Select(a => a.ToString(this.NumberFormatInfo)));
    }

    /// <summary>
    /// Converts the double to a string (in invariant culture).
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>Returns the string.</returns>
    public string ConvertToString(double value)
    {
        // Used for single numeric attributes such as the board duration and the camera values,
        // which read back through ConvertStringToDouble.
        return value.ToString(this.NumberFormatInfo);
    }

    /// <summary>
    /// Converts the nullable double to a string (in invariant culture).
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>Returns the string.</returns>
    public string? ConvertToString(double? value)
    {
        // A missing value stays null instead of becoming "0", so callers can tell absence apart
        // from zero.
        if (value == null) return null;

        return value.GetValueOrDefault().ToString(this.NumberFormatInfo);
    }

    #endregion

    #region Load methods
    /// <summary>
    /// Fallback width and height that LoadDrawings applies when a player's loaded Size is wider
    /// than it is tall. Both are turned into invariant-culture strings and parsed back by
    /// ConvertStringToDouble, so they end up as doubles in the Size property.
    /// </summary>
    private const double defaultPlayerSizeWidth = 0.035f;
    private const double defaultPlayerSizeHeight = 0.0622f;

    /// <summary>
    /// Lazily yields one DBDrawingElement per drawingelement element, so nothing is parsed until
    /// the caller enumerates. The reader must stay open and must not be moved by anyone else until
    /// enumeration ends. The type attribute decides which attributes are read and under which keys
    /// they go into Properties. A type matching no group gets only Id, Type and the nested lists.
    /// When fileIsMarked is false, each element's coordinates are checked and repaired if all of
    /// them look damaged.
    /// </summary>
    public IEnumerable<DBDrawingElement> LoadDrawings(XmlReader drawingsReader, Action<string> writeToLog = null!, bool fileIsMarked = false)
    {
		// Nodes other than drawingelement start tags are passed over, including text and end tags.
		// Both branches below consume the element's subtree, so after an element is handled the
		// reader may already sit beyond it.
		while (drawingsReader.Read())
        {
            if (drawingsReader.NodeType == XmlNodeType.Element && drawingsReader.Name == "drawingelement")
            {
				// Replaces a missing log callback with console output before any message can be
				// written for this element.
				writeToLog ??= (x => Console.WriteLine(x));
				// For marked files the element is read straight from the outer reader. Attributes
				// are taken while it sits on the start tag; the nested lists are then read from
				// its subtree, which advances the outer reader past the element.
				XmlReader drawingelementReader = drawingsReader;
				// Stays false for marked files, so every coordinate repair call below returns its
				// input unchanged.
				bool repairCoordinates = false;

				if (!fileIsMarked)
				{
					XElement drawingNode;
					try
					{
						// Buffers the whole element into an XElement so its attributes and nested
						// centers can be inspected before anything is parsed. This consumes the
						// element from the outer reader.
						drawingNode = XElement.Load(drawingsReader.ReadSubtree());
					}
					catch (Exception ex)
					{
						// An element that cannot be loaded is logged and skipped entirely. Unlike
						// failures further down, nothing is yielded for it, and the outer loop
						// resumes with the next node.
						writeToLog($"Failed to load drawing elements. Error: " + ex.Message);
						continue;
					}

					// Files without the coordinate format marker may hold coordinates that lost their
					// decimal separator when saved. If all coordinates look like that, they are repaired
					// while reading (see FixDoubleAsStringCorruptedByFaultyDatabaseContext).
					repairCoordinates = HasOnlyDamagedCoordinates(drawingNode);
                    // A new reader over the buffered element replaces the outer one for the rest
                    // of this iteration. MoveToContent places it on the drawingelement start tag,
                    // so GetAttribute and ReadSubtree below work as they do in the marked path.
                    drawingelementReader = drawingNode.CreateReader();
                    drawingelementReader.MoveToContent();
                }

                // Created before the try block so that whatever was filled in before an exception
                // is still yielded at the end of the iteration.
                DBDrawingElement drawing = new();

                try
                {
                    // The null-forgiving operator only silences the compiler. A missing id or type
                    // stays null, and a null Type matches none of the groups below.
                    drawing.Id = drawingelementReader.GetAttribute("id")!;
                    drawing.Type = drawingelementReader.GetAttribute("type")!;

                    #region LineSymbold, ArrowSymbol, RoundedArrowSymbol etc.
                    // Line-like symbols carry start, end and center points as "x y" pairs, plus
                    // optional colors and numeric flags. Only the first two parts of each pair are
                    // used. A pair with fewer than two parts throws an index error, which the
                    // catch below logs; parsing of this element stops there.
                    if (drawing.Type == "LineSymbol" || 
                        drawing.Type == "DashedLineSymbol" ||
                        drawing.Type == "LineArrowSymbol" ||
                        drawing.Type == "DashedLineArrowSymbol" ||
                        drawing.Type == "PickAndRollSymbol" ||
                        drawing.Type == "DashedPickAndRollSymbol" || 
                        drawing.Type == "CurvedLineArrowSymbol" ||
                        drawing.Type == "DoubleLineArrowSymbol" || 
                        drawing.Type == "DoubleDashedLineArrowSymbol" || 
                        drawing.Type == "SemicircleLineSymbol" ||
                        drawing.Type == "PolygonSymbol" || 
                        drawing.Type == "RoundedLineArrowSymbol" ||
                        drawing.Type == "DashedRoundedLineArrowSymbol" || 
                        drawing.Type == "PolylineSymbol" || 
                        drawing.Type == "DashedRoundedLineSymbol")
                    {
                        if (drawingelementReader.GetAttribute("StartPoint") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("StartPoint")!.Split(' ');
                            
							// With repair off the strings pass through unchanged. With repair on,
							// a saved "35" becomes "0.35" before parsing.
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates);
							drawing.Properties.Add("StartPoint", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("EndPoint") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("EndPoint")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates);
							drawing.Properties.Add("EndPoint", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("CenterPoint") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("CenterPoint")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates);
							drawing.Properties.Add("CenterPoint", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Color") != null)
                        {
                            var values = drawingelementReader.GetAttribute("Color")!.Split(' ');
                            // Colors are four space-separated byte values, the layout
                            // SaveToXmlWriter writes for Byte[] properties. Fewer than four parts,
                            // or a value outside 0 to 255, throws and ends parsing of the element
                            // at this point.
                            drawing.Properties.Add("Color", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("FillColor") != null)
                        {
                            var values = drawingelementReader.GetAttribute("FillColor")!.Split(' ');
                            drawing.Properties.Add("FillColor", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("Layer") != null)
                        {
                            // Layer is stored as a double. An unparsable value becomes 0 through
                            // ConvertStringToDouble instead of throwing.
                            drawing.Properties.Add("Layer", ConvertStringToDouble(drawingelementReader.GetAttribute("Layer")!));
                        }
                        if (drawingelementReader.GetAttribute("IsDashed") != null)
                        {
                            // IsDashed and PolylineType are also converted to doubles, so a value
                            // that is not a number is stored as 0.
                            drawing.Properties.Add("IsDashed", ConvertStringToDouble(drawingelementReader.GetAttribute("IsDashed")!));
                        }
                        if (drawingelementReader.GetAttribute("PolylineType") != null)
                        {
                            drawing.Properties.Add("PolylineType", ConvertStringToDouble(drawingelementReader.GetAttribute("PolylineType")!));
                        }
                    }
                    #endregion

                    #region PlayerSymbols
                    else if (drawing.Type == "PlayerWithNumberAndTextSymbol" || 
                             drawing.Type == "PlayerWithNumberAndTextWithoutTextBackgroundSymbol" || 
                             drawing.Type == "PlayerWithOnlyTextSymbol" ||
                             drawing.Type == "PlayerWithOnlyNumberSymbol" ||
                             drawing.Type == "PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol" ||
                             drawing.Type == "PlayerWithOnlyNumberAndCircleShineSymbol" ||
                             drawing.Type == "PlayerWithJerseySymbol" ||
                             drawing.Type == "PlayerWithJerseyAndTextSymbol" ||
                             drawing.Type == "PlayerCircleAnimationSymbol" ||
                             drawing.Type == "PlayerWithOnlyNumberAndArrowSymbol" ||
                             drawing.Type == "PlayerWithSleevesSymbol" ||
                             drawing.Type == "PlayerWithOnlyNumberWithinSquareSymbol" ||
                             drawing.Type == "PlayerWithOnlyNumberWithinTriangleSymbol")
                    {
                        // Player symbols share the position and size handling of the other groups
                        // and add text, numbers, pulsation and several colors.
                        if (drawingelementReader.GetAttribute("Position") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("Position")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates);
							drawing.Properties.Add("Position", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Size") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("Size")!.Split(' ');
							// Sizes use prefix 1, so during repair a damaged "35" becomes "0.035"
							// instead of the "0.35" a position would get.
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates, 1);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates, 1);

							// sometimes players are way too big after fixing "invalid drawingelements" (see method for more context). Typical value for width is about 0.02, height about 0.04.
                            // Fix it.
                            if (ConvertStringToDouble(fixed1) > ConvertStringToDouble(fixed2) && drawing.Type != "PlayerWithOnlyTextSymbol")
                            {
                                // Example: a Size of "0.05 0.04" is wider than tall, so both
                                // values are replaced by the defaults; "0.02 0.04" is kept.
                                // PlayerWithOnlyTextSymbol is exempt, so a text-only player may
                                // stay wider than tall.
                                fixed1 = defaultPlayerSizeWidth.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                fixed2 = defaultPlayerSizeHeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }

							drawing.Properties.Add("Size", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Text") != null)
                        {
                            // Text, PlayerNumber and Pulsate are kept as raw strings with no
                            // parsing, so any attribute value is accepted.
                            drawing.Properties.Add("Text", drawingelementReader.GetAttribute("Text")!);
                        }
                        if (drawingelementReader.GetAttribute("FontSize") != null)
                        {
                            drawing.Properties.Add("FontSize", ConvertStringToDouble(drawingelementReader.GetAttribute("FontSize")!));
                        }
                        else
                        {
                            // A missing FontSize is filled with 14, so every element of this group
                            // has a font size after loading. The PlayerSymbol group further down
                            // sets FontSize only when the attribute is present.
                            drawing.Properties.Add("FontSize", 14.0);
                        }
                        if (drawingelementReader.GetAttribute("Color") != null)
                        {
                            var values = drawingelementReader.GetAttribute("Color")!.Split(' ');
                            drawing.Properties.Add("Color", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("BackgroundColor") != null)
                        {
                            var values = drawingelementReader.GetAttribute("BackgroundColor")!.Split(' ');
                            drawing.Properties.Add("BackgroundColor", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("FillColor") != null)
                        {
                            var values = drawingelementReader.GetAttribute("FillColor")!.Split(' ');
                            drawing.Properties.Add("FillColor", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("PlayerNumber") != null)
                        {
                            drawing.Properties.Add("PlayerNumber", drawingelementReader.GetAttribute("PlayerNumber")!);
                        }
                        if (drawingelementReader.GetAttribute("Pulsate") != null)
                        {
                            drawing.Properties.Add("Pulsate", drawingelementReader.GetAttribute("Pulsate")!);
                        }
                        if (drawingelementReader.GetAttribute("Layer") != null)
                        {
                            drawing.Properties.Add("Layer", ConvertStringToDouble(drawingelementReader.GetAttribute("Layer")!));
                        }
                    }
                    #endregion

                    #region Text
                    // A separate if, not an else-if, so this check runs after the groups above;
                    // the TextSymbol type name matches none of them.
                    if (drawing.Type == "TextSymbol")
                    {
                        if (drawingelementReader.GetAttribute("Position") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("Position")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates);
							drawing.Properties.Add("Position", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Size") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("Size")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates, 1);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates, 1);
							drawing.Properties.Add("Size", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Text") != null)
                        {
                            drawing.Properties.Add("Text", drawingelementReader.GetAttribute("Text")!);
                        }
                        if (drawingelementReader.GetAttribute("FontSize") != null)
                        {
                            drawing.Properties.Add("FontSize", ConvertStringToDouble(drawingelementReader.GetAttribute("FontSize")!));
                        }
                        else
                        {
                            drawing.Properties.Add("FontSize", 14.0);
                        }
                        if (drawingelementReader.GetAttribute("Color") != null)
                        {
                            var values = drawingelementReader.GetAttribute("Color")!.Split(' ');
                            drawing.Properties.Add("Color", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("BackgroundColor") != null)
                        {
                            var values = drawingelementReader.GetAttribute("BackgroundColor")!.Split(' ');
                            drawing.Properties.Add("BackgroundColor", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("FillColor") != null)
                        {
                            var values = drawingelementReader.GetAttribute("FillColor")!.Split(' ');
                            drawing.Properties.Add("FillColor", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("LineSpacing") != null)
                        {
                            drawing.Properties.Add("LineSpacing", ConvertStringToDouble(drawingelementReader.GetAttribute("LineSpacing")!));
                        }
                        else
                        {
                            // Missing text styling is filled with defaults: line spacing 1, left
                            // alignment, Arial, not bold, not italic and opacity 75. An empty
                            // FontFamilyName is treated like a missing one.
                            drawing.Properties.Add("LineSpacing", 1.0);
                        }
                        if (drawingelementReader.GetAttribute("TextAlignment") != null)
                        {
                            drawing.Properties.Add("TextAlignment", drawingelementReader.GetAttribute("TextAlignment")!);
                        }
                        else
                        {
                            drawing.Properties.Add("TextAlignment", "Left");
                        }
                        if (drawingelementReader.GetAttribute("FontFamilyName") != null && drawingelementReader.GetAttribute("FontFamilyName") != "")
                        {
                            drawing.Properties.Add("FontFamilyName", drawingelementReader.GetAttribute("FontFamilyName")!);
                        }
                        else
                        {
                            drawing.Properties.Add("FontFamilyName", "Arial");
                        }
                        if (drawingelementReader.GetAttribute("IsBold") != null)
                        {
                            // Boolean.Parse accepts "True" and "False" in any letter case, which
                            // covers the Boolean.ToString output SaveToXmlWriter writes. Any other
                            // text throws and ends this element's parsing.
                            drawing.Properties.Add("IsBold", Boolean.Parse(drawingelementReader.GetAttribute("IsBold")!));
                        }
                        else
                        {
                            drawing.Properties.Add("IsBold", false);
                        }
                        if (drawingelementReader.GetAttribute("IsItalic") != null)
                        {
                            drawing.Properties.Add("IsItalic", Boolean.Parse(drawingelementReader.GetAttribute("IsItalic")!));
                        }
                        else
                        {
                            drawing.Properties.Add("IsItalic", false);
                        }
                        if (drawingelementReader.GetAttribute("ShineColor") != null)
                        {
                            var values = drawingelementReader.GetAttribute("ShineColor")!.Split(' ');
                            drawing.Properties.Add("ShineColor", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("Opacity") != null)
                        {
                            drawing.Properties.Add("Opacity", ConvertStringToDouble(drawingelementReader.GetAttribute("Opacity")!));
                        }
                        else
                        {
                            drawing.Properties.Add("Opacity", 75.0);
                        }
                        if (drawingelementReader.GetAttribute("Layer") != null)
                        {
                            drawing.Properties.Add("Layer", ConvertStringToDouble(drawingelementReader.GetAttribute("Layer")!));
                        }
                    }
                    #endregion

                    #region Freehand
                    // Freehand symbols keep only position, size, color and layer as attributes.
                    // Any drawn path comes from the nested Points or Centers lists read further
                    // down.
                    if (drawing.Type == "FreehandSymbol")
                    {
                        if (drawingelementReader.GetAttribute("Position") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("Position")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates);
							drawing.Properties.Add("Position", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Size") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("Size")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates, 1);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates, 1);
							drawing.Properties.Add("Size", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Color") != null)
                        {
                            var values = drawingelementReader.GetAttribute("Color")!.Split(' ');
                            drawing.Properties.Add("Color", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("Layer") != null)
                        {
                            drawing.Properties.Add("Layer", ConvertStringToDouble(drawingelementReader.GetAttribute("Layer")!));
                        }
                    }
					#endregion

					#region ImageSymbol

					// Images keep their file path and, when present, the embedded Base64Content as
					// a string; the content is not decoded here. Aspect ratio locking defaults to
					// unlocked with a ratio of 1.
					if (drawing.Type == "ImageSymbol")
					{
						if (drawingelementReader.GetAttribute("Position") != null)
						{
							var coords = drawingelementReader.GetAttribute("Position")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates);
							drawing.Properties.Add("Position", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
						}
						if (drawingelementReader.GetAttribute("Size") != null)
						{
							var coords = drawingelementReader.GetAttribute("Size")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates, 1);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates, 1);
							drawing.Properties.Add("Size", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
						}
						if (drawingelementReader.GetAttribute("ImageFilepath") != null)
						{
							drawing.Properties.Add("ImageFilepath", drawingelementReader.GetAttribute("ImageFilepath")!);
						}

						// Read the image's bytes for backwards compatibility with older versions.
						if (drawingelementReader.GetAttribute("Base64Content") != null)
						{
							drawing.Properties.Add("Base64Content", drawingelementReader.GetAttribute("Base64Content")!);
						}

						if (drawingelementReader.GetAttribute("AspectRatioLocked") != null)
						{
							drawing.Properties.Add("AspectRatioLocked", bool.Parse(drawingelementReader.GetAttribute("AspectRatioLocked")!));
						} else {
							drawing.Properties.Add("AspectRatioLocked", false);
						}

						if (drawingelementReader.GetAttribute("LockedAspectRatio") != null)
						{
							drawing.Properties.Add("LockedAspectRatio", ConvertStringToDouble(drawingelementReader.GetAttribute("LockedAspectRatio")!));
						} else {
							drawing.Properties.Add("LockedAspectRatio", 1.0);
						}

						if (drawingelementReader.GetAttribute("Layer") != null)
						{
							drawing.Properties.Add("Layer", ConvertStringToDouble(drawingelementReader.GetAttribute("Layer")!));
						}
					}
					
					#endregion

					#region Equipment
					// Shapes, balls, goals and other equipment share one attribute set: position,
					// size, colors, rotation, equipment name and layer. Their sizes are not
					// checked against the width-over-height rule that players get.
					if (drawing.Type == "CircleSymbol" || 
                        drawing.Type == "DashedCircleSymbol" || 
                        drawing.Type == "EllipseSymbol" || 
                        drawing.Type == "DashedEllipseSymbol" || 
                        drawing.Type == "RectangleSymbol" || 
                        drawing.Type == "DashedRectangleSymbol" || 
                        drawing.Type == "EquipmentSymbol" || 
                        drawing.Type == "SoccerBallBlackSymbol" ||
                        drawing.Type == "SoccerBallBlueSymbol" ||
                        drawing.Type == "SoccerBallRedSymbol" ||
                        drawing.Type == "ConeSymbol" ||
                        drawing.Type == "RedObstacleCompleteSymbol" ||
                        drawing.Type == "RedFlagSymbol" ||
                        drawing.Type == "BlueObstacleSymbol" ||
                        drawing.Type == "RedObstacleSymbol" ||
                        drawing.Type == "YellowObstacleSymbol" ||
                        drawing.Type == "BlueEllipseSymbol" ||
                        drawing.Type == "RedEllipseSymbol" ||
                        drawing.Type == "YellowEllipseSymbol" ||
                        drawing.Type == "BigGoalSymbol" ||
                        drawing.Type == "SmallGoalSymbol" ||
                        drawing.Type == "YellowManSymbol" ||
                        drawing.Type == "WhiteGoalTopViewSymbol" ||
                        drawing.Type == "WhiteGoalLeftToRightViewSymbol" ||
                        drawing.Type == "WhiteGoalRightToLeftViewSymbol" ||
                        drawing.Type == "CIconBlackSymbol" ||
                        drawing.Type == "CIconBrownSymbol" ||
                        drawing.Type == "CIconYellowSymbol" ||
                        drawing.Type == "StairsVerticalSymbol" ||
                        drawing.Type == "StairsHorizontalSymbol" ||
                        drawing.Type == "MatSymbol" ||
                        drawing.Type == "BrownObstacleHorizontalSymbol" ||
                        drawing.Type == "BrownObstacleVerticalSymbol" ||
                        drawing.Type == "YellowGoalSymbol" ||
                        drawing.Type == "ObstacleHorizontalSymbol" ||
                        drawing.Type == "ObstacleVerticalSymbol" ||
                        drawing.Type == "TrampolinSymbol" ||
                        drawing.Type == "BlackGridSymbol" ||
                        drawing.Type == "WeightSymbol" ||
                        drawing.Type == "BrownObstacleSymbol" ||
                        drawing.Type == "TennisBallSymbol" ||
                        drawing.Type == "VolleyballBallSymbol" ||
                        drawing.Type == "PlayerOnTheBoardSymbol" ||
                        drawing.Type == "BlueConeSymbol" ||
                        drawing.Type == "RedConeSymbol" ||
                        drawing.Type == "YellowConeSymbol" ||
                        drawing.Type == "YellowObstacleCompleteSymbol" ||
                        drawing.Type == "YellowFlagSymbol" ||
                        drawing.Type == "YellowStickSymbol" ||
                        drawing.Type == "RedStickSymbol" ||
                        drawing.Type == "BlackRedLadderSymbol" ||
                        drawing.Type == "BlackYellowLadderSymbol" ||
                        drawing.Type == "RedLadderSymbol" ||
                        drawing.Type == "YellowLadderSymbol" ||
                        drawing.Type == "WhiteObstacleSymbol" ||
                        drawing.Type == "WhiteCircleSymbol" ||
                        drawing.Type == "WhiteObstacleCompleteSymbol" ||
                        drawing.Type == "WhiteFlagSymbol" ||
                        drawing.Type == "WhiteGoalSymbol" ||
                        drawing.Type == "WhiteSmallGoalSymbol" ||
                        drawing.Type == "AmericanFootballBallSymbol" ||
                        drawing.Type == "RugbyBallSymbol" ||
                        drawing.Type == "WhiteStickSymbol" ||
                        drawing.Type == "BasketballBallSymbol" ||
                        drawing.Type == "HandballBall1Symbol" ||
                        drawing.Type == "HandballBall2Symbol" ||
                        drawing.Type == "HockeyPackSymbol" ||
                        drawing.Type == "HockeyBallSymbol" ||
                        drawing.Type == "WhiteGoalVerticalViewSymbol" ||
                        drawing.Type == "LeftGoalSymbol" ||
                        drawing.Type == "RightGoalSymbol" ||
                        drawing.Type == "BlackGoalSymbol" ||
                        drawing.Type == "BlackLeftGoalSymbol" ||
                        drawing.Type == "BlackRightGoalSymbol" ||
                        drawing.Type == "BlackGoalLeftToRightViewSymbol" ||
                        drawing.Type == "BlackGoalRightToLeftViewSymbol" ||
                        drawing.Type == "BlackGoalVerticalViewSymbol")
                    {
                        if (drawingelementReader.GetAttribute("Position") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("Position")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates);
							drawing.Properties.Add("Position", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Size") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("Size")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates, 1);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates, 1);
							drawing.Properties.Add("Size", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Color") != null)
                        {
                            var values = drawingelementReader.GetAttribute("Color")!.Split(' ');
                            drawing.Properties.Add("Color", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("FillColor") != null)
                        {
                            var values = drawingelementReader.GetAttribute("FillColor")!.Split(' ');
                            drawing.Properties.Add("FillColor", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("Rotation") != null)
                        {
                            drawing.Properties.Add("Rotation", ConvertStringToDouble(drawingelementReader.GetAttribute("Rotation")!));
                        }
                        if (drawingelementReader.GetAttribute("EquipmentName") != null)
                        {
                            drawing.Properties.Add("EquipmentName", drawingelementReader.GetAttribute("EquipmentName")!);
                        }
                        if (drawingelementReader.GetAttribute("Layer") != null)
                        {
                            drawing.Properties.Add("Layer", ConvertStringToDouble(drawingelementReader.GetAttribute("Layer")!));
                        }
                    }
                    #endregion

                    #region PlayerSymbol
                    // Numbered team players, areas and formation symbols. Their PlayerDesign
                    // attribute decides whether the width-over-height size check applies.
                    if (drawing.Type == "PlayerCrossSymbol" ||
                        drawing.Type == "DashedPlayerCrossSymbol" ||
                        drawing.Type == "PlayerAreaSymbol" ||
                        drawing.Type == "PlayerFormationSymbol" ||
                        drawing.Type == "PlayerSymbol" ||
                        drawing.Type == "Player1Team1Symbol" ||
                        drawing.Type == "Player2Team1Symbol" ||
                        drawing.Type == "Player3Team1Symbol" ||
                        drawing.Type == "Player4Team1Symbol" ||
                        drawing.Type == "Player5Team1Symbol" ||
                        drawing.Type == "Player6Team1Symbol" ||
                        drawing.Type == "Player7Team1Symbol" ||
                        drawing.Type == "Player8Team1Symbol" ||
                        drawing.Type == "Player9Team1Symbol" ||
                        drawing.Type == "Player10Team1Symbol" ||
                        drawing.Type == "Player11Team1Symbol" ||
                        drawing.Type == "Player1Team2Symbol" ||
                        drawing.Type == "Player2Team2Symbol" ||
                        drawing.Type == "Player3Team2Symbol" ||
                        drawing.Type == "Player4Team2Symbol" ||
                        drawing.Type == "Player5Team2Symbol" ||
                        drawing.Type == "Player6Team2Symbol" ||
                        drawing.Type == "Player7Team2Symbol" ||
                        drawing.Type == "Player8Team2Symbol" ||
                        drawing.Type == "Player9Team2Symbol" ||
                        drawing.Type == "Player10Team2Symbol" ||
                        drawing.Type == "Player11Team2Symbol" ||
                        drawing.Type == "EmptyCircleTeam1Symbol" ||
                        drawing.Type == "EmptyCircleTeam2Symbol"
                        )
                    {
                        if (drawingelementReader.GetAttribute("Position") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("Position")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates);
							drawing.Properties.Add("Position", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Size") != null)
                        {
                            var coords = drawingelementReader.GetAttribute("Size")!.Split(' ');
							var fixed1 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[0], repairCoordinates, 1);
							var fixed2 = FixDoubleAsStringCorruptedByFaultyDatabaseContext(coords[1], repairCoordinates, 1);

                            // sometimes RegularPlayer(s) are way too big after fixing "invalid drawingelements" (see method for more context). Typical value for width is about 0.02, height about 0.04.
                            // Fix it.
                            if (ConvertStringToDouble(fixed1) > ConvertStringToDouble(fixed2) && drawingelementReader.GetAttribute("PlayerDesign") != null && drawingelementReader.GetAttribute("PlayerDesign") != "PlayerWithOnlyTextSymbol")
                            {
                                // This check keys on the PlayerDesign attribute instead of the
                                // type. It applies only when PlayerDesign is present and is not
                                // PlayerWithOnlyTextSymbol, so an element without PlayerDesign
                                // keeps its size even if it is wider than tall.
                                fixed1 = defaultPlayerSizeWidth.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                fixed2 = defaultPlayerSizeHeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }

							drawing.Properties.Add("Size", new Double[] { ConvertStringToDouble(fixed1), ConvertStringToDouble(fixed2) });
                        }
                        if (drawingelementReader.GetAttribute("Color") != null)
                        {
                            var values = drawingelementReader.GetAttribute("Color")!.Split(' ');
                            drawing.Properties.Add("Color", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("Number") != null)
                        {
                            // Number is parsed as a double while PlayerNumber stays a string; both
                            // can be present on the same element.
                            drawing.Properties.Add("Number", ConvertStringToDouble(drawingelementReader.GetAttribute("Number")!));
                        }
                        if (drawingelementReader.GetAttribute("PlayerNumber") != null)
                        {
                            drawing.Properties.Add("PlayerNumber",  drawingelementReader.GetAttribute("PlayerNumber")!);
                        }
                        if (drawingelementReader.GetAttribute("Text") != null)
                        {
                            drawing.Properties.Add("Text", drawingelementReader.GetAttribute("Text")!);
                        }
                        if (drawingelementReader.GetAttribute("PlayerDesign") != null)
                        {
                            drawing.Properties.Add("PlayerDesign", drawingelementReader.GetAttribute("PlayerDesign")!);
                        }
                        if (drawingelementReader.GetAttribute("Pulsate") != null)
                        {
                            drawing.Properties.Add("Pulsate", drawingelementReader.GetAttribute("Pulsate")!);
                        }
                        if (drawingelementReader.GetAttribute("FontSize") != null)
                        {
                            // FontSize has no default in this group, unlike the player and text
                            // groups above.
                            drawing.Properties.Add("FontSize", ConvertStringToDouble(drawingelementReader.GetAttribute("FontSize")!));
                        }
                        if (drawingelementReader.GetAttribute("BackgroundColor") != null)
                        {
                            var values = drawingelementReader.GetAttribute("BackgroundColor")!.Split(' ');
                            drawing.Properties.Add("BackgroundColor", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("FillColor") != null)
                        {
                            var values = drawingelementReader.GetAttribute("FillColor")!.Split(' ');
                            drawing.Properties.Add("FillColor", new Byte[] { Byte.Parse(values[0]), Byte.Parse(values[1]), Byte.Parse(values[2]), Byte.Parse(values[3]) });
                        }
                        if (drawingelementReader.GetAttribute("Rotation") != null)
                        {
                            drawing.Properties.Add("Rotation", ConvertStringToDouble(drawingelementReader.GetAttribute("Rotation")!));
                        }
                        if (drawingelementReader.GetAttribute("Layer") != null)
                        {
                            drawing.Properties.Add("Layer", ConvertStringToDouble(drawingelementReader.GetAttribute("Layer")!));
                        }
                    }
                    #endregion

                    //
                    // attributes done, resume with the inner XML fragments that contain the coordinate lists, usually "center.."
                    //

                    var innerXmlReader = drawingelementReader.ReadSubtree();
					// Reads the element's nested content once its attributes are done. For marked
					// files this subtree comes from the outer reader; for unmarked files it comes
					// from the reader over the buffered XElement. Each list kind below becomes one
					// property keyed by its container element's name.
					while (innerXmlReader.Read())
                    {
                        if (innerXmlReader.NodeType == XmlNodeType.Element)
                        {
                            // These five lists share one layout: a container element with center
                            // children, each holding either "x y" or "x y z angle".
                            if (innerXmlReader.Name == "Centers" || 
                                innerXmlReader.Name == "Points" ||
                                innerXmlReader.Name == "PointVectors" ||
                                innerXmlReader.Name == "AreaCenters" ||
                                innerXmlReader.Name == "EntryPath")
                            {
                                string key = innerXmlReader.Name;
                                // EntryPath keeps at most 41 centers; later center elements are
                                // read past but dropped. The other lists have no limit.
                                int maxUnits = innerXmlReader.Name == "EntryPath" ? 41 : int.MaxValue;
                                var list = new List<double[]>();
								System.Xml.XmlReader centerReader = innerXmlReader.ReadSubtree();
								while (centerReader.Read())
								{
									if (centerReader.NodeType == XmlNodeType.Element && centerReader.Name == "center" && list.Count < maxUnits)
									{
										// ReadInnerXml returns the element's text and moves the
										// reader past the center element.
										var center = centerReader.ReadInnerXml().Split(' ');
										if (center.Count() == 2)
										{
											// Two-part centers use the position prefix, so during
											// repair "35 50" becomes 0.35 and 0.5.
											var x = ConvertStringToDouble(FixDoubleAsStringCorruptedByFaultyDatabaseContext(center[0], repairCoordinates));
											var y = ConvertStringToDouble(FixDoubleAsStringCorruptedByFaultyDatabaseContext(center[1], repairCoordinates));
											list.Add(new double[] { x, y });
										}
										if (center.Count() == 4)
										{
											// Four-part centers are parsed as stored, without
											// repair. Any other part count is skipped, so a center
											// like "1 2 3" adds nothing to the list.
											var x = ConvertStringToDouble(center[0]);
											var y = ConvertStringToDouble(center[1]);
											var z = ConvertStringToDouble(center[2]);
											var angle = ConvertStringToDouble(center[3]);
											list.Add(new double[] { x, y, z, angle });
										}
									}
								}
								// The list is added even when it is empty, so a container without
								// any usable center still produces the key.
								drawing.Properties.Add(key, list);
                            }
                        }

                        if (innerXmlReader.NodeType == XmlNodeType.Element && innerXmlReader.Name == "PlayerNumbers")
                        {
                            string key = innerXmlReader.Name;
                            // Player numbers and names are kept in document order as strings in an
                            // ObservableCollection. That is the type SaveToXmlWriter checks for
                            // when writing them back.
                            var list = new ObservableCollection<String>();
                            var playerNumberReader = innerXmlReader.ReadSubtree();
                            while (playerNumberReader.Read())
                            {
                                if (playerNumberReader.NodeType == XmlNodeType.Element && playerNumberReader.Name == "playernumber")
                                {
                                    var playerNumber = playerNumberReader.ReadInnerXml();
                                    list.Add(playerNumber);
                                }
                            }
                            drawing.Properties.Add(key, list);
                        }

                        if (innerXmlReader.NodeType == XmlNodeType.Element && innerXmlReader.Name == "PlayerNames")
                        {
                            string key = innerXmlReader.Name;
                            var list = new ObservableCollection<String>();

                            var playerNameReader = innerXmlReader.ReadSubtree();
                            while (playerNameReader.Read())
                            {
                                if (playerNameReader.NodeType == XmlNodeType.Element && playerNameReader.Name == "playername")
                                {
                                    var playerName = playerNameReader.ReadInnerXml();
                                    list.Add(playerName);
                                }
                            }
                            drawing.Properties.Add(key, list);
                        }

                        // Center sizes use prefix 1, the same repair as Size attributes: "35"
                        // becomes "0.035".
                        if (innerXmlReader.NodeType == XmlNodeType.Element && innerXmlReader.Name == "CenterSizes")
                        {
                            string key = innerXmlReader.Name;
                            var list = new List<double[]>();

                            var centerReader = innerXmlReader.ReadSubtree();
                            while (centerReader.Read())
                            {
                                if (centerReader.NodeType == XmlNodeType.Element && centerReader.Name == "centersize")
                                {
                                    var center = centerReader.ReadInnerXml().Split(' ');
                                    if (center.Count() == 2)
                                    {
                                        var x = ConvertStringToDouble(FixDoubleAsStringCorruptedByFaultyDatabaseContext(center[0], repairCoordinates, 1));
                                        var y = ConvertStringToDouble(FixDoubleAsStringCorruptedByFaultyDatabaseContext(center[1], repairCoordinates, 1));
                                        list.Add(new double[] { x, y });
                                    }
                                }
                            }
                            drawing.Properties.Add(key, list);
                        }

                        // When no distance attribute is found, the camera uses distance 25, height
                        // 200, field of view 50 and tilt 0; rotation becomes 0 when its own
                        // attribute is missing. These match the values SaveToXmlWriter writes for
                        // an element without CameraInfo. The first constructor argument is always
                        // 0.
                        if (innerXmlReader.NodeType == XmlNodeType.Element && innerXmlReader.Name == "camera")
                        {
                            var cameraDistance = drawingelementReader.GetAttribute("distance") == null ? 25 : ConvertStringToDouble(drawingelementReader.GetAttribute("distance")!);
                            var cameraHeight = drawingelementReader.GetAttribute("distance") == null ? 200 : ConvertStringToDouble(drawingelementReader.GetAttribute("height")!);
                            var cameraFov = drawingelementReader.GetAttribute("distance") == null ? 50 : ConvertStringToDouble(drawingelementReader.GetAttribute("fov")!);
                            var cameraTiltAngle = drawingelementReader.GetAttribute("distance") == null ? 0 : ConvertStringToDouble(drawingelementReader.GetAttribute("tiltAngle")!);
                            var cameraRotation = drawingelementReader.GetAttribute("rotation") == null ? 0 : ConvertStringToDouble(drawingelementReader.GetAttribute("rotation")!);
                            drawing.CameraInfo = new DBCameraInfo(0, cameraDistance, cameraHeight, cameraFov, cameraTiltAngle, cameraRotation);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // The catch covers both the attributes and the nested lists. An error inside
                    // one list leaves the lists after it unread.
                    writeToLog($"Failed to load drawing elements. Error: " + ex.Message);
                }

                // Yielded whether or not an exception occurred above.
                yield return drawing;
            }
        }
    }

	// Coordinate attributes whose values may have lost their decimal separator in older files.
	private static readonly string[] RepairableCoordinateAttributes =
	[
		"StartPoint", "EndPoint", "CenterPoint", "Position", "Size"
	];

	/// <summary>
	/// When repair is true, turns a coordinate saved without its decimal point back into a fraction
	/// by prefixing zeros. prefixToAdd 0 adds "0." (positions: "35" becomes "0.35"); prefixToAdd 1
	/// adds "0.0" (sizes: "35" becomes "0.035"). Blank, unparsable or non-finite values come back
	/// unchanged, as do values of at most 1, such as "0.5" or "1". Any other prefixToAdd throws,
	/// but only once a value above 1 is reached.
	/// </summary>
	private static string FixDoubleAsStringCorruptedByFaultyDatabaseContext(
		string value,
		bool repair,
		int prefixToAdd = 0)
	{
		if (!repair || string.IsNullOrWhiteSpace(value)) return value;
		if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var doubleVal)) return value;
		if (!double.IsFinite(doubleVal)) return value;
		// The prefix is put in front of the original text, not the parsed number. When repair is
		// true, HasOnlyDamagedCoordinates has already confirmed that every part handed in here is
		// a plain integer above 1, so the result is always a valid number.
		if (doubleVal > 1)
		{
			if (prefixToAdd == 0) return "0." + value;
			if (prefixToAdd == 1) return "0.0" + value;
			throw new Exception("invalid prefixToAdd (should be 0 or 1)");
		}
		return value;
	}

	// True when every coordinate part, in the attributes and in the nested coordinate lists,
	// is a plain integer greater than 1.
	private static bool HasOnlyDamagedCoordinates(XElement element)
		=> (
		from value in RepairableCoordinateAttributes.Select(name => (string?)element.Attribute(name))
			.Concat(
				from child in element.Descendants()
				where child.Name == "center" || child.Name == "centersize"
				select child.Value)
		where value is not null
		from part in value.Split(' ')
		select part
		).ToList() is { Count: > 0 } parts &&
		parts.All(part =>
			part.Length > 0
			&& part.All(char.IsAsciiDigit)
			&& double.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out var savedDouble)
			&& savedDouble > 1);

	#region ReadDates
	/// <summary>
	/// Reads the creation and modification dates from the project.
	/// 
	/// An invalid creation date is taken from the modification date and vice versa;
	/// if both are invalid, the unix epoch is used.
	/// </summary>
    private static (DateTime creation, DateTime modification) ReadDates(
        string? creation,
        string? modified)
    {
        // Accepts only the layout SaveToXmlWriter writes, with optional fraction digits. A null or
        // differently formatted value yields null instead of throwing.
        DateTime? Parse(string? value)
        {
            if (!DateTime.TryParseExact(value, "yyyy-MM-ddTHH:mm:ss.FFFZ",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                return null;
            return parsed;
        }

        var created = Parse(creation);
        var modifiedParsed = Parse(modified);
        // Each date falls back to the other one and then to the Unix epoch. With only a valid
        // modification date, both results equal it; with neither valid, both are the epoch.
        return (created ?? modifiedParsed ?? DateTime.UnixEpoch,
                modifiedParsed ?? created ?? DateTime.UnixEpoch);
    }

	#endregion

	/// <summary>
	/// Loads the tactical boards.
	/// </summary>
	/// <param name="xmlReader">The XmlReader of the file.</param>
	/// <param name="writeToLog">A function for writing log messages.</param>
	/// <returns><see cref="IEnumerable"/> of <see cref="DBCoachBoard"/>.</returns>
	public virtual IEnumerable<DBCoachBoard> LoadTacticalBoards(XmlReader xmlReader, Action<string> writeToLog = null!, bool fileIsMarked = false)
    {
		// Lazy like LoadDrawings: each tacticalBoard start tag produces one board, which is
		// yielded only after all of its drawings have been read.
		while (xmlReader.Read())
        {
            if (xmlReader.Name == "tacticalBoard" && xmlReader.NodeType == XmlNodeType.Element)
            {
                writeToLog ??= (x => Console.WriteLine(x));

                var ctb = new DBCoachBoard();
                ctb.Id = xmlReader.GetAttribute("tacticalBoardId");
                ctb.Title = xmlReader.GetAttribute("boardTitle");

                (ctb.CreationDate, ctb.ModifiedDate) = ReadDates(
                    xmlReader.GetAttribute("tacticalBoardCreationDate"),
                    xmlReader.GetAttribute("tacticalBoardModifiedDate"));

                // An empty or missing duration reads as 0.8. SaveToXmlWriter writes 0.8 for a zero
                // TransitionDuration, so a board saved with 0 loads back as 0.8.
                ctb.TransitionDuration = String.IsNullOrEmpty(xmlReader.GetAttribute("duration")) ? 0.8 : ConvertStringToDouble(xmlReader.GetAttribute("duration")!);

                // Moves to the next drawingelements element after the board's start tag. Its whole
                // subtree is then handed to LoadDrawings together with the repair flag.
                xmlReader.ReadToFollowing("drawingelements");
                // Messages from the drawings go to the instance log, not to writeToLog. This
                // foreach drains the drawings before the board is yielded.
                foreach (var drawing in LoadDrawings(xmlReader.ReadSubtree(), message => log(message), fileIsMarked))
                {
                    if (drawing != null)
                    {
                        ctb.DrawingElements.Add(drawing);
                    }
                }

                yield return ctb; 
            }
        }
    }

	/// <summary>
	/// Loads the team settings.
	/// </summary>
	/// <returns>The team settings.</returns>
	public virtual DBTeamSettings LoadTeam(XmlReader xmlReader, string readerName, Action<string> writeToLog)
    {
		// Reads until the first element and returns settings built from it when readerName is
		// team1 or team2. The name and image come from attributes named after readerName. For any
		// other readerName no branch returns, the reader is read to its end, and null is returned.
		while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
            {
                try
                {
                    writeToLog ??= (x => Console.WriteLine(x));
					DBTeamSettings dbTeamSettings = new();

                    if (readerName == "team1")
                    {
                        dbTeamSettings.Name = xmlReader.GetAttribute("team1")!;
                        // Base64ToImage logs to the instance log and returns null for a missing or
                        // invalid image instead of throwing, so a team without an image still
                        // loads.
                        dbTeamSettings.Image = Base64ToImage(xmlReader.GetAttribute("team1Image"), message => log(message));
                        return dbTeamSettings;
                    }

                    if (readerName == "team2")
                    {
                        dbTeamSettings.Name = xmlReader.GetAttribute("team2")!;
                        dbTeamSettings.Image = Base64ToImage(xmlReader.GetAttribute("team2Image"), message => log(message));
                        return dbTeamSettings;
                    }
                }
                catch (Exception ex)
                {
                    // Errors go both to the console and to writeToLog, and the scan continues with
                    // the next element.
                    Console.WriteLine(ex.Message);
                    writeToLog($"Failed to load team settings. Error: " + ex.Message);
                }
            }
        }

        return null!;
    }

	/// <summary>
	/// Loads the field perspective.
	/// </summary>
	public virtual DBFieldPerspective LoadFieldPerspective(XmlReader xmlReader, Action<string> writeToLog)
    {
        // Returns on the first fieldPerspective element, or null when the reader ends without
        // finding one. The image is decoded by Base64ToImage, which returns null on failure
        // instead of throwing.
        while (xmlReader.Read())
        {
            if (xmlReader.Name == "fieldPerspective" && xmlReader.NodeType == XmlNodeType.Element)
            {
                try
                {
                    writeToLog ??= (x => Console.WriteLine(x));
                    return new DBFieldPerspective() 
                    {
                        Title = xmlReader.GetAttribute("fieldPerspective"), 
                        Image = Base64ToImage(xmlReader.GetAttribute("fieldPerspectiveImage"), message => log(message))
                    };
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    writeToLog($"Failed to load FieldPerspective. Error: " + ex.Message);
                }
            }
        }

        return null!;
    }

    /// <summary>
    /// Writes an indented document with one attribute per line, then closes the writer, which
    /// flushes everything to the stream. With default settings XmlWriter.Create does not close the
    /// underlying stream, so the caller still owns it.
    /// </summary>
    public void SaveToStream(DBTraining training, Stream stream, bool saveAllTacticalBoards = false)
    {
        var settings = new XmlWriterSettings()
        {
            Indent = true,
            IndentChars = "\t",
            NewLineOnAttributes = true
        };

        var xmlWriter = XmlWriter.Create(stream, settings);
        xmlWriter.WriteStartDocument();
        
        SaveToXmlWriter(xmlWriter, training, message => log(message), saveAllTacticalBoards);
        
        xmlWriter.WriteEndDocument();
        xmlWriter.Close();
    }

    /// <summary>
    /// Serializes the training into memory with all boards, producing the same bytes SaveToStream
    /// would write to a file.
    /// </summary>
    public byte[] SaveToBytes(DBTraining training)
    {
        using var ms = new MemoryStream();
        SaveToStream(training, ms, true);
        return ms.ToArray();
    }

    /// <summary>
    /// Reads a training written by SaveToStream. Returns null when the content does not start with
    /// a training element or has no dbVersion attribute. With loadAllData false only the attributes of the
    /// root element are read and no board is loaded.
    /// </summary>
    public DBTraining LoadFromStream(Stream stream, bool loadAllData = true)
    {
		using StreamReader sr = new(stream);
        using StringReader reader = new(sr.ReadToEnd());
		using XmlReader xmlReader = XmlReader.Create(reader);

		// The whole stream has already been read into a string, and disposing the StreamReader at
		// the end also closes the caller's stream. Null is returned when the first content node is
		// not a training element.
		if (xmlReader == null) return null!;
		if (xmlReader.MoveToContent() != XmlNodeType.Element) return null!;
        if (xmlReader.Name != "training" || xmlReader.NodeType != XmlNodeType.Element) return null!;

        // All root attributes are copied as raw strings, and missing ones stay null. fieldStripes
        // is true unless it reads exactly "false", so a missing attribute gives true. fieldMapped
        // is true only when it reads exactly "true".
        DBTraining training = new()
        {
            Id = xmlReader.GetAttribute("id")!,
            DbVersion = xmlReader.GetAttribute("dbVersion")!,
            FilePath = xmlReader.GetAttribute("filePath"),
            Title = xmlReader.GetAttribute("title"),
            Sport = xmlReader.GetAttribute("sport"),
            SportIndex = xmlReader.GetAttribute("sportIndex"),
            SportField = xmlReader.GetAttribute("sportField"),
            
            // Play field settings stored in the file itself.
            BackgroundTexture = xmlReader.GetAttribute("backgroundTexture"),
            FieldLines = xmlReader.GetAttribute("fieldLines"),
            FieldCustomImage = xmlReader.GetAttribute("fieldCustomImage"),
            FieldStripes = xmlReader.GetAttribute("fieldStripes") != "false",
            FieldMapped = xmlReader.GetAttribute("fieldMapped") == "true",
            BackgroundKind = xmlReader.GetAttribute("backgroundKind"),
            BackgroundValue = xmlReader.GetAttribute("backgroundValue"),
            
            Players = xmlReader.GetAttribute("players"),
            Space = xmlReader.GetAttribute("space"),
            TrainingObjectives = xmlReader.GetAttribute("trainingObjectives"),
            Duration = xmlReader.GetAttribute("duration"),
            Intensity = xmlReader.GetAttribute("intensity"),
            Description = xmlReader.GetAttribute("description"),
            Introduction = xmlReader.GetAttribute("introduction"),
            MainPart = xmlReader.GetAttribute("mainPart"),
            Finishing = xmlReader.GetAttribute("finishing"),
            Equipment = xmlReader.GetAttribute("equipment")
        };
        (training.CreationDate, training.ModifiedDate) = ReadDates(
            xmlReader.GetAttribute("creationDate"),
            xmlReader.GetAttribute("modifiedDate"));

        // Backwards compatibility with older project files:
        // their sportField attribute lacks the field design, which is prepended here.
        var fieldDesign = xmlReader.GetAttribute("fieldDesign")!;
        // Example: SportIndex "0", fieldDesign "3" and SportField "01" give SportField "301".
        // Other sports, other designs, or field codes outside 00 to 06 are left as read.
        if (training.SportIndex == "0" && fieldDesign is "2" or "3" or "4" && training.SportField is "00" or "01" or "02" or "03" or "04" or "05" or "06")
            training.SportField = fieldDesign + training.SportField;

        // Newer files name the field source explicitly; it takes precedence over sportField.
        if (!string.IsNullOrEmpty(xmlReader.GetAttribute("sportFieldSource")))
            training.SportField = xmlReader.GetAttribute("sportFieldSource")!;
        // Applied after sportFieldSource, so when both attributes are present the backup value is
        // the one kept.
        if (!string.IsNullOrEmpty(xmlReader.GetAttribute("sportFieldSourceBackupBase64")))
            training.SportField = xmlReader.GetAttribute("sportFieldSourceBackupBase64")!;

        // This check comes after the attributes have been read. A file without dbVersion still
        // yields null and a log message.
        if (training.DbVersion == null)
		{
			log("No dbVersion key in XML. This is probably an older, unsupported version of the analysis file.");
			return null!;
		}

		training.MigrateLegacyFieldModel(training.SportField, training.BackgroundTexture);

		// When only a preview is requested, the attributes of the training element are enough.
		if (!loadAllData) return training;

        // Files saved with the coordinate format attribute hold only valid coordinates.
        // Files saved before this attribute existed are checked for damaged coordinates.
        bool fileUsesOnlyValidCoordinates = !string.IsNullOrEmpty(
            xmlReader.GetAttribute(CoordinateFormatAttribute));

        // Walks the children of the training element. Each tacticalBoards element is passed as a
        // subtree to LoadTacticalBoards and fully enumerated here, while xmlReader is still open.
        // The loop then calls ReadOuterXml, and an empty result ends the loop.
        var written = xmlReader.Read();
        while (written)
        {
            if (xmlReader.IsStartElement())
            {
                if (xmlReader.Name == "tacticalBoards")
                {
                    // The null logger becomes console output inside LoadTacticalBoards, while its
                    // drawings still log to the instance log.
                    foreach (var board in LoadTacticalBoards(xmlReader.ReadSubtree(), null!, fileUsesOnlyValidCoordinates))
                    {
                        training.TacticalBoards.Add(board);
                    }
                }

                written = !string.IsNullOrEmpty(xmlReader.ReadOuterXml());
            }
            else
                written = xmlReader.Read();
        }

        // Runs after all boards are loaded, so sizes from any board can serve as references.
        SanitizeNonFiniteGeometry(training);

		return training;
	}

	#region Non-finite geometry repair

	// Positions or sizes may have been saved as NaN or Infinity. They are replaced by finite
	// values so the elements can be laid out again.

	private void SanitizeNonFiniteGeometry(DBTraining training)
	{
		// First pass: the first finite size per element type serves as reference.
		Dictionary<string, double[]> referenceByType = new();
		// The reference for a type is the first finite size in document order, board by board, so
		// the order of the loops matters. Elements are skipped if they lack a type, lack a Size
		// property, have fewer than two size values, or have a non-finite width or height.
		foreach (var board in training.TacticalBoards)
			foreach (var drawing in board.DrawingElements)
			{
				if (drawing.Type == null || referenceByType.ContainsKey(drawing.Type)) continue;
				if (!drawing.Properties.TryGetValue("Size", out var size)) continue;
				if (size is not double[] sizeValues || sizeValues.Length < 2) continue;
				if (!double.IsFinite(sizeValues[0]) || !double.IsFinite(sizeValues[1])) continue;
				referenceByType[drawing.Type] = sizeValues;
			}

		// Second pass: a non-finite Position/Size is replaced by the last finite value seen for the
		// same element, otherwise by the field center (positions) or the reference size of the type.
		Dictionary<(string? Id, string? Type, string Attribute), double[]> lastFinite = new();
		// Walks in the same order and remembers the last finite Position and Size per (Id, Type,
		// attribute), so an element on an earlier board supplies the value for the same element on
		// a later one. Example: element a of type ConeSymbol at (0.2, 0.3) on board 1 and at (NaN,
		// NaN) on board 2 is moved back to (0.2, 0.3).
		foreach (var board in training.TacticalBoards)
			foreach (var drawing in board.DrawingElements)
				foreach (string attribute in new[] { "Position", "Size" })
				{
					if (!drawing.Properties.TryGetValue(attribute, out var value)) continue;
					if (value is not double[] values || values.Length < 2) continue;

					// Only the first two components are checked; a non-finite third value in a
					// longer array is left as it is.
					if (!double.IsFinite(values[0]) || !double.IsFinite(values[1]))
					{
						double[] replacement;
						// Fallback order: first the remembered value of the same element, then the
						// field center (0.5, 0.5) for a Position, then the reference size of the
						// element's type for a Size.
						if (lastFinite.TryGetValue((drawing.Id, drawing.Type, attribute), out var remembered))
							replacement = remembered;
						else if (attribute == "Position")
							replacement = new[] { 0.5, 0.5 };
						else if (drawing.Type != null && referenceByType.TryGetValue(drawing.Type, out var sizeReference))
							replacement = sizeReference;
						else
						{
							// Only a Size can reach this branch, since a Position always has the
							// center fallback. The property is removed, so the element ends up
							// with no size at all instead of a non-finite one.
							drawing.Properties.Remove(attribute);
							log($"Removed non-finite {attribute} of element {drawing.Id} ({drawing.Type}); no finite fallback found.");
							continue;
						}
						// A new two-value array is stored, so the repaired element does not share
						// the array it was copied from. Any extra components are dropped.
						drawing.Properties[attribute] = new[] { replacement[0], replacement[1] };
						log($"Repaired non-finite {attribute} of element {drawing.Id} ({drawing.Type}).");
					}
					else
						lastFinite[(drawing.Id, drawing.Type, attribute)] = values;
				}
	}

	#endregion

	/// <summary>
	/// Writes the training element and its attributes, then a tacticalBoards element holding each
	/// board and its drawing elements. XmlWriter requires an element's attributes before its
	/// children, so each drawing is written in three steps: scalar properties as attributes, then
	/// collections as child elements, then the camera element.
	/// </summary>
	private void SaveToXmlWriter(XmlWriter xmlWriter, DBTraining training, Action<string> writeToLog, bool saveAllTacticalBoards = false)
    {
        xmlWriter.WriteStartElement("training");

        // dbVersion is written first; LoadFromStream returns null for a file that lacks it.
        xmlWriter.WriteAttributeString("dbVersion", training.DbVersion);
        
        // Marks this file as using only valid coordinates, so that damaged coordinates
        // are only looked for in files without this attribute.
        xmlWriter.WriteAttributeString(CoordinateFormatAttribute, CoordinateFormatVersion);

        xmlWriter.WriteAttributeString("id", training.Id);
        xmlWriter.WriteAttributeString("title", training.Title);
        xmlWriter.WriteAttributeString("sport", training.Sport);
        xmlWriter.WriteAttributeString("sportIndex", training.SportIndex);
        xmlWriter.WriteAttributeString("sportField", training.GetLegacySportField());
        xmlWriter.WriteAttributeString("backgroundTexture", training.GetLegacyBackgroundTexture());

        // Play field settings are stored in the file itself.
        xmlWriter.WriteAttributeString("fieldLines", training.FieldLines);
        xmlWriter.WriteAttributeString("fieldCustomImage", training.FieldCustomImage);
        // Written in lowercase to match the exact comparisons LoadFromStream makes for these two
        // flags.
        xmlWriter.WriteAttributeString("fieldStripes", training.FieldStripes ? "true" : "false");
        xmlWriter.WriteAttributeString("fieldMapped", training.FieldMapped ? "true" : "false");
        xmlWriter.WriteAttributeString("backgroundKind", training.BackgroundKind);
        xmlWriter.WriteAttributeString("backgroundValue", training.BackgroundValue);
        
        // Dates are converted to UTC and written in the layout ReadDates parses. A value ReadDates
        // cannot parse is replaced on load by the other date or by the Unix epoch.
        xmlWriter.WriteAttributeString("creationDate", training.CreationDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.FFFZ", CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("modifiedDate", training.ModifiedDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.FFFZ", CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("filePath", training.FilePath);
        xmlWriter.WriteAttributeString("players", training.Players);
        xmlWriter.WriteAttributeString("space", training.Space);
        xmlWriter.WriteAttributeString("trainingObjectives", training.TrainingObjectives);
        xmlWriter.WriteAttributeString("duration", training.Duration);
        xmlWriter.WriteAttributeString("intensity", training.Intensity);
        xmlWriter.WriteAttributeString("introduction", training.Introduction);
        xmlWriter.WriteAttributeString("description", training.Description);
        xmlWriter.WriteAttributeString("mainPart", training.MainPart);
        xmlWriter.WriteAttributeString("finishing", training.Finishing);
        xmlWriter.WriteAttributeString("equipment", training.Equipment);

        xmlWriter.WriteStartElement("tacticalBoards");

        var toSave = saveAllTacticalBoards ? training.TacticalBoards.ToList() : [.. training.TacticalBoards];

        for (int i = 0; i < toSave.Count; i++)
        {
            var tacticalBoard = toSave.ElementAt(i);
            xmlWriter.WriteStartElement("tacticalBoard");
            // Id and Title are dereferenced through ToString, so a board with a null Id or Title
            // stops the save with an exception.
            xmlWriter.WriteAttributeString("tacticalBoardId", tacticalBoard.Id.ToString());
            xmlWriter.WriteAttributeString("boardTitle", tacticalBoard.Title.ToString());
            xmlWriter.WriteAttributeString("tacticalBoardCreationDate", tacticalBoard.CreationDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.FFFZ", CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("tacticalBoardModifiedDate", tacticalBoard.ModifiedDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.FFFZ", CultureInfo.InvariantCulture));
            // A zero duration is written as 0.8, the same value the loader uses for a missing
            // duration.
            xmlWriter.WriteAttributeString("duration", tacticalBoard.TransitionDuration == 0 ? "0.8" : this.ConvertToString(tacticalBoard.TransitionDuration));
            xmlWriter.WriteStartElement("drawingelements");

            for (int j = 0; j < tacticalBoard.DrawingElements.Count(); j++)
            {
                var drawingElement = tacticalBoard.DrawingElements.ElementAt(j);
                xmlWriter.WriteStartElement("drawingelement");
                xmlWriter.WriteAttributeString("id", drawingElement.Id.ToString());
                // Id and Type are also dereferenced here, so each drawing element needs both set
                // before saving.
                xmlWriter.WriteAttributeString("type", drawingElement.Type.ToString());

                // This pass leaves out List<T> values, which are written as child elements later.
                // A value is written as an attribute only if it is a double, string, byte array,
                // double array, boolean or SKPoint; any other type is skipped in this pass.
                var properties = drawingElement.Properties.ToList()!.Where(a => !a.Value!.GetType().IsGenericType || !a.Value.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(List<>)));
                foreach (var property in properties)
                {
                    // WriteSingleCoordinates
                    if (property.Value is Double)
                    {
                        // Each property key becomes the attribute name, so the keys LoadDrawings
                        // reads must match these names exactly.
                        xmlWriter.WriteAttributeString(property.Key, this.ConvertToString(property.Value as Double?));
                    }
                    if (property.Value is String)
                    {
                        xmlWriter.WriteAttributeString(property.Key, property.Value.ToString());
                    }
                    if (property.Value is Byte[])
                    {
                        // Byte arrays are joined with spaces, so a color becomes four numbers such
                        // as "255 0 0 255", the layout LoadDrawings parses with Byte.Parse. If
                        // writing fails, the error goes to the console and the property is
                        // skipped.
                        var bytesAreNull = String.Join(" ", property.Value as Byte[]);
                        try
                        {
                            xmlWriter.WriteAttributeString(property.Key, bytesAreNull);
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            continue;
                        }
                    }
                    // WriteDoubleCoordinates
                    if (property.Value is Double[])
                    {
                        // Points and sizes are written as space-separated numbers in the shared
                        // format; the loader reads the first two parts.
                        xmlWriter.WriteAttributeString(property.Key, this.ConvertToString(property.Value as Double[], " "));
                    }
                    else if (property.Value is Boolean)
                    {
                        // Boolean.ToString gives "True" or "False", which Boolean.Parse accepts on
                        // load.
                        xmlWriter.WriteAttributeString(property.Key, property.Value.ToString());
                    }
                    else if (property.Value is SKPoint)
                    {
                        // An SKPoint is stored as an "X Y" pair in the same layout as a double
                        // array, so it loads back as a double array, not an SKPoint.
                        xmlWriter.WriteAttributeString(property.Key, this.ConvertToString(new Double[] {((SKPoint)property.Value).X, ((SKPoint)property.Value).Y}, " "));
                    }
                }

                // Only the keys listed below are written, each as a container element; any other
                // generic value is left out of the file.
                var actualProperties = drawingElement.Properties.ToList()!.Where(a => a.Value!.GetType().IsGenericType);
                foreach (var property in actualProperties)
                {
                    // PointVectors and AreaCenters are written in the same center layout the
                    // loader reads.
                    if (property.Value is List<double[]> && (property.Key == "Centers" || property.Key == "Points" || property.Key == "EntryPath" || property.Key == "PointVectors" || property.Key == "AreaCenters"))
                    {
                        xmlWriter.WriteStartElement(property.Key);
                        // The count attribute records the number of entries. Each entry goes into
                        // its own center element, in the layout the loader splits on spaces.
                        xmlWriter.WriteAttributeString("count", (property.Value as List<double[]>)!.Count().ToString());

                        var coordinates = (property.Value as List<double[]>)!;
                        for (int j2 = 0; j2 < coordinates.Count(); j2++)
                        {
                            var coordinate = coordinates.ElementAt(j2);
                            xmlWriter.WriteStartElement("center");
                            // Each array is written with all of its components, so four-part
                            // entries stay "x y z angle" and two-part ones stay "x y".
                            xmlWriter.WriteString(this.ConvertToString(coordinate, " "));
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();

                    }
                    else if (property.Value is List<double[]> && property.Key == "CenterSizes")
                    {
                        xmlWriter.WriteStartElement(property.Key);
                        xmlWriter.WriteAttributeString("count", (property.Value as List<double[]>)?.Count.ToString());

                        var coordinates = (property.Value as List<double[]>)!;
                        for (int j2 = 0; j2 < coordinates?.Count; j2++)
                        {
                            var coordinate = coordinates.ElementAt(j2);
                            // Uses the centersize element name that LoadDrawings looks for under
                            // CenterSizes.
                            xmlWriter.WriteStartElement("centersize");
                            xmlWriter.WriteString(this.ConvertToString(coordinate, " "));
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                    }
                    else if (property.Value is ObservableCollection<String> && property.Key == "PlayerNumbers")
                    {
                        xmlWriter.WriteStartElement(property.Key);
                        xmlWriter.WriteAttributeString("count", (property.Value as ObservableCollection<String>)?.Count.ToString());

                        var coordinates = (property.Value as ObservableCollection<String>)!;
                        for (int j2 = 0; j2 < coordinates?.Count; j2++)
                        {
                            var coordinate = coordinates.ElementAt(j2);
                            xmlWriter.WriteStartElement("playernumber");
                            // Player numbers are written as element text, one per element, in
                            // collection order.
                            xmlWriter.WriteString(coordinate);
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                    }
                    else if (property.Value is ObservableCollection<String> && property.Key == "PlayerNames")
                    {
                        xmlWriter.WriteStartElement(property.Key);
                        xmlWriter.WriteAttributeString("count", (property.Value as ObservableCollection<String>)?.Count.ToString());

                        var coordinates = (property.Value as ObservableCollection<String>)!;
                        for (int j2 = 0; j2 < coordinates?.Count; j2++)
                        {
                            var coordinate = coordinates.ElementAt(j2);
                            xmlWriter.WriteStartElement("playername");
                            // Player names follow the same layout under playername elements, which
                            // LoadDrawings collects into PlayerNames.
                            xmlWriter.WriteString(coordinate);
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                    }
                }

                // Every drawing element gets a camera element. When CameraInfo is null, the
                // defaults written are the same ones LoadDrawings uses when it finds no camera
                // values.
                xmlWriter.WriteStartElement("camera");
                xmlWriter.WriteAttributeString("distance", drawingElement.CameraInfo == null ? "25" : this.ConvertToString(drawingElement.CameraInfo.Distance));
                xmlWriter.WriteAttributeString("fov", drawingElement.CameraInfo == null ? "50" : this.ConvertToString(drawingElement.CameraInfo.FieldOfView));
                xmlWriter.WriteAttributeString("height", drawingElement.CameraInfo == null ? "200" : this.ConvertToString(drawingElement.CameraInfo.Height));
                xmlWriter.WriteAttributeString("tiltAngle", drawingElement.CameraInfo == null ? "0" : this.ConvertToString(drawingElement.CameraInfo.TiltAngle));
                xmlWriter.WriteAttributeString("rotation", drawingElement.CameraInfo == null ? "0" : this.ConvertToString(drawingElement.CameraInfo.Rotation));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }

            // Closes drawingelements; the next line closes the tacticalBoard.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }
        // Closes tacticalBoards and then training. SaveToStream ends the document afterwards.
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
    }

    #endregion

    #region Helper funtions

    /// <summary>
    /// Converts image bytes to a base64 string.
    /// </summary>
    /// <param name="bytes">The image bytes.</param>
    /// <returns>The base64 string. Null if not successful.</returns>
    public static string ImageToBase64(byte[]? bytes, Action<string> writeToLog)
    {
        // Returns null instead of throwing. A null input makes Convert.ToBase64String throw, which
        // lands in the catch and is logged.
        try
        {
            return System.Convert.ToBase64String(bytes!);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            writeToLog("Cannot convert image to base64 string: " + ex.ToString());
            return null!;
        }
    }

    public static Byte[] Base64ToImage(string? base64, Action<string> writeToLog)
    {
        try
        {
            // A null or invalid base64 string throws inside Convert.FromBase64String, so the
            // caller receives null and the error is printed to the console and logged.
            return System.Convert.FromBase64String(base64!);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            writeToLog("Cannot convert base64 string to image: " + ex.ToString());
            return null!;
        }
    }

    /// <summary>
    /// Converts the string value to a double.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>The double value.</returns>
    public double ConvertStringToDouble(string value)
    {
        // Commas are turned into dots first, so "1,5" parses as 1.5. Parsing is tried with the
        // shared format and then with the invariant culture; anything that still fails returns 0
        // instead of throwing. For example, "1,234.5" becomes "1.234.5" and yields 0. This is why
        // a broken numeric attribute loads as 0 rather than ending the element's parsing.
        value = value.Replace(",", ".");
        if (Double.TryParse(value, System.Globalization.NumberStyles.Any, this.NumberFormatInfo, out double returnValue))
            return returnValue;
        if (Double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out returnValue))
            return returnValue;
        return 0;
    }

    #endregion
}
