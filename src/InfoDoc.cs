using System.Collections.Generic;
using System.Text;

/// <summary>
/// A table read from CSV text: the first row names the columns, fields may be quoted (with
/// commas, line breaks and doubled quotes inside).
/// </summary>
public class InfoDoc
{
	private readonly Dictionary<string, int> columns = new Dictionary<string, int>();
	private readonly List<List<string>> rows = new List<List<string>>();

	public InfoDoc(string csvText)
	{
		List<List<string>> lines = ParseCsv(csvText ?? string.Empty);
		if (lines.Count == 0) return;
		for (int i = 0; i < lines[0].Count; i++)
		{
			string name = lines[0][i].Trim();
			if (name.Length > 0 && !columns.ContainsKey(name)) columns[name] = i;
		}
		for (int i = 1; i < lines.Count; i++)
		{
			rows.Add(lines[i]);
		}
	}

	public int GetRowCount()
	{
		return rows.Count;
	}

	/// <summary>
	/// The cell's text, or an empty string for a missing row, column or cell.
	/// </summary>
	public string GetCellString(int row, string column)
	{
		int index;
		if (row < 0 || row >= rows.Count || column == null || !columns.TryGetValue(column, out index) || index >= rows[row].Count)
		{
			return string.Empty;
		}
		return rows[row][index];
	}

	/// <summary>
	/// Reads the cell as T (numbers, strings, enums by name...). False when the cell is empty or
	/// doesn't convert; logError reports that in the log.
	/// </summary>
	public bool TryGetCell<T>(int row, string column, out T value, bool logError = false)
	{
		string cell = GetCellString(row, column).Trim();
		if (cell.Length > 0 && cell.TryConvert<T>(out value)) return true;
		value = default(T);
		if (logError) GHDebug.LogError("InfoDoc: row " + row + " column " + column + " has no " + typeof(T).Name + " (\"" + cell + "\")");
		return false;
	}

	static List<List<string>> ParseCsv(string text)
	{
		List<List<string>> result = new List<List<string>>();
		List<string> line = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		bool lineHasText = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
				else if (c == '"') quoted = false;
				else field.Append(c);
			}
			else if (c == '"') { quoted = true; lineHasText = true; }
			else if (c == ',') { line.Add(field.ToString()); field.Length = 0; lineHasText = true; }
			else if (c == '\n' || c == '\r')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
				line.Add(field.ToString());
				field.Length = 0;
				if (lineHasText || line.Count > 1 || line[0].Length > 0) result.Add(line);
				line = new List<string>();
				lineHasText = false;
			}
			else { field.Append(c); lineHasText = true; }
		}
		line.Add(field.ToString());
		if (lineHasText || line.Count > 1 || line[0].Length > 0) result.Add(line);
		return result;
	}
}
