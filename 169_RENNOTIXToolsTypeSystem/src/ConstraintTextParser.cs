/*
 * Parses text such as "min(0) max( 10 )" into a multimap of name to value, here min→"0" and
 * max→"10", keeping repeated names. Letters and digits build the name and '(' opens the value, in
 * which nested parentheses are counted so that "r(1,(2))" yields "1,(2)". Values are trimmed of
 * spaces, and "tag()" or "tag(  )" gives "". A value with no name, or text left unclosed at the
 * end, is dropped. Other characters are skipped without ending the name, so "a b(1)" gives the
 * name "a b".
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.TypeSystem {
	public static class ConstraintTextParser {
		public static MultiMap<string, string> Parse(string constraintText) {
			var stuffs = new MultiMap<string, string>();
			if (constraintText.IsNullOrEmpty()) return stuffs;

			var name_mode = true;
			var parenthesis_level = 0;
			var name_start = -1;
			var name_end = -1;
			var value_start = -1;
			var len = constraintText.Length;
			for (var i = 0; i < len; i++) {
				var c = constraintText[i];

				if (name_mode) {
					if (char.IsLetterOrDigit(c)) {
						if (name_start == -1) name_start = i;
						name_end = i;
					} else if (c == '(') {
						name_mode = false;
						value_start = i + 1;
					}
				} else {
					if (c == ')') {
						parenthesis_level--;
						if (parenthesis_level < 0) {
							var name_length = (name_start != -1) ? name_end-name_start+1 : 0;
							if (name_length > 0) {
								var name = constraintText.Substring(name_start, name_length);
								var value_end = i - 1;
								var value = "";
								while (constraintText[value_start] == ' ') ++value_start;
								while (constraintText[value_end] == ' ') --value_end;
								if (value_end >= value_start) {
									var value_length = value_end - value_start + 1;
									value = constraintText.Substring(value_start, value_length);
								}

								stuffs.Add(name, value);
							}

							// reset the state
							name_mode = true;
							parenthesis_level = 0;
							name_start = name_end = -1;
							value_start = -1;
						}
					} else if (c == '(')
						parenthesis_level++;
				}
			}

			return stuffs;
		}
	}
}
