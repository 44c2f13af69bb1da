using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

public class CSVTools {
	/// <summary>
	/// Splits on commas outside double quotes: the lookahead requires an even number of quotes
	/// ahead.
	/// </summary>
	private static string SPLIT_RE = @",(?=(?:[^\""]*\""[^\""]*\"")*(?![^\""]*\""))";
	/// <summary>
	/// Splits on newlines outside double quotes, with the same lookahead as SPLIT_RE over the rest of
	/// the text.
	/// </summary>
	private static string LINE_SPLIT_RE = @"(?:\r\n|\n\r|\n|\r)(?=(?:[^\""]*\""[^\""]*\"")*(?![^\""]*\""))";
	private static char[] TRIM_CHARS = { '\"' };
	private static char DELIM_CHAR = ',';

	public static string BuildCSV(List<Dictionary<string,string>> rows) {
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < rows.Count; i++) {
			Dictionary<string,string> l = rows[i];
			// The header comes from the first row's keys; later rows are written in their own
			// value order, so all rows need the same key order.
			if (i == 0) {
				AppendEnumerableRow(sb, l.Keys.GetEnumerator());
				sb.AppendLine();
			}
			AppendEnumerableRow(sb, l.Values.GetEnumerator());
			sb.AppendLine();
		}

		return sb.ToString();
	}

	private static void AppendEnumerableRow(StringBuilder sb, IEnumerator<string> e) {
		bool firstVal = true;
		while (e.MoveNext()) {
			if (!firstVal) {
				sb.Append(DELIM_CHAR);
			}
			else {
				firstVal = false;
			}
			// Comma, newline and quote trigger quoting; an embedded quote is written doubled.
			if (e.Current.Contains(",") || e.Current.Contains("\n") || e.Current.Contains("\r") || e.Current.Contains("\"")) {
				sb.Append("\"");
				sb.Append(e.Current.Replace("\"", "\"\""));
				sb.Append("\"");
			}
			else {
				sb.Append(e.Current);
			}
		}
	}

	public static List<Dictionary<string,string>> ParseCSV(string text, List<Dictionary<string,string>> list) {
		if (list == null) list = new List<Dictionary<string,string>>();
		// Lines are split on newlines outside quotes, so a quoted value keeps its newlines.
		string[] lines = Regex.Split (text, LINE_SPLIT_RE);
		if (lines.Length <= 1) return list;
		
		string[] header = Regex.Split (lines[0], SPLIT_RE);
		for (var i = 1; i < lines.Length; i++) {
			
			string[] values = Regex.Split (lines[i], SPLIT_RE);
			// Rows whose first field is empty are skipped, which also drops a trailing blank line.
			if (values.Length == 0 ||values[0] == "") continue;
			
			Dictionary<string, string> entry = new Dictionary<string, string>();
			// Extra values beyond the header, or missing trailing ones, are ignored.
			for (var j = 0; j < header.Length && j < values.Length; j++ ) {
				string value = values[j];
				// Strips one pair of surrounding quotes, reads a doubled quote inside them as one, and
				// removes every backslash from the value.
				if (value.Length > 1 && value[0] == TRIM_CHARS[0] && value[value.Length - 1] == TRIM_CHARS[0]) {
					value = value.Substring(1, value.Length - 2).Replace("\"\"", "\"");
				}
				value = value.Replace("\\", "");
				entry[header[j]] = value;
			}
			list.Add (entry);
		}
		return list;
	}
}
