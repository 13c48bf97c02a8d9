/*
 * Pairs a text string with string properties, storing an empty dictionary when none is given.
 */
using System.Collections.Generic;

public class ValidationReportEntry {
	public string text;
	public Dictionary<string, string> props;
	public ValidationReportEntry(string t, Dictionary<string, string> p) {
		text = t;
		if (p == null) {
			p = new Dictionary<string, string>();
		}
		props = p;
	}
}
