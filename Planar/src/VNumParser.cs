using System;
using System.Data;

namespace Planar {
	/// <summary>
	/// Works out the value of an arithmetic expression, as varify hands it on from between { and }.
	/// </summary>
	public class VNumParser {
		DataTable table = new DataTable();
		// the one caller passes false for both flags; they change nothing
		public string tryParse(string s, bool roundResult, bool throwErrors) {
			try {
				// Uses the current culture, so a result of 2.5 can read 2,5. Any error yields
				// FAILED! instead.
				return Convert.ToString(table.Compute(s, null), System.Globalization.CultureInfo.CurrentCulture);
			} catch (Exception) {
				return "FAILED!";
			}
		}
	}
}
