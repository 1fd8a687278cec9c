using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Once.VideoAnalyser.Localization;

/// <summary>
/// Named type so the source generator can generate typed serialize/deserialize for Dictionary&lt;string, Dictionary&lt;string, string&gt;&gt;.
/// </summary>
internal sealed class LocalizationMap : Dictionary<string, Dictionary<string, string>>;

/// <summary>
/// Source-generated JSON serializer context for the localization map: reflection-free,
/// skips comments and allows trailing commas.
/// </summary>
[JsonSerializable(typeof(LocalizationMap))]
[JsonSourceGenerationOptions(ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true)]
internal partial class LocalizationJsonContext : JsonSerializerContext
{
}
