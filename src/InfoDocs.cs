using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's data tables, read once from Resources/InfoDocs/&lt;name&gt;.csv.
/// </summary>
public static class InfoDocs
{
	private static readonly Dictionary<string, InfoDoc> cache = new Dictionary<string, InfoDoc>();

	/// <summary>
	/// A missing doc is logged and comes back empty.
	/// </summary>
	public static InfoDoc GetInfoDoc(string name)
	{
		InfoDoc doc;
		if (cache.TryGetValue(name, out doc)) return doc;
		TextAsset asset = Resources.Load<TextAsset>("InfoDocs/" + name);
		if (asset == null) GHDebug.LogError("InfoDoc " + name + " not found");
		doc = new InfoDoc(asset != null ? asset.text : string.Empty);
		cache[name] = doc;
		return doc;
	}
}
