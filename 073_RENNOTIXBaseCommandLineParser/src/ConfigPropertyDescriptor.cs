/*
 * Turns properties marked with CommandLineSwitchAttribute into switch descriptors and builds the
 * regular expressions that recognise them among command-line arguments. GetSwitchesFromType yields
 * one descriptor per attribute, taking name, category and description from the attribute when set
 * and from the property otherwise. MakePatterns combines the name with six prefix and separator
 * styles, using GetValuePart and GetCommaSeparated to shape the value from the property's element
 * type and split behaviour.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.CommandLineParser
{
    interface IConfigPropertyDescriptor
    {
        PropertyInfo Property { get; }

        string NameForDocumentation { get; }

        string Description { get; }

        string Category { get; }

        bool Required { get; }

        StringSplitBehavior Split { get; }
    }

    sealed class SwitchDescriptor : IConfigPropertyDescriptor
    {
        private readonly bool required;
        private readonly StringSplitBehavior split;
        private readonly string name;
        private readonly string description;
        private readonly string category;
        private readonly PropertyInfo property;
        public PropertyInfo Property { get { return property; } }

        /// <summary>
        /// The order here sets the order of the entries MakePatterns returns; a space separator
        /// means the value is expected as the next argument.
        /// </summary>
        private static readonly SwitchFormat[] switchFormats =
        {
            new SwitchFormat("-", " "),
            new SwitchFormat("--", "="),
            new SwitchFormat("--", " "),
            new SwitchFormat("/", "="),
            new SwitchFormat("/", ":"),
            new SwitchFormat("/", " ")
        };

        private struct SwitchFormat
        {
            public readonly string prefix;
            public readonly string separator;

            public SwitchFormat(string prefix, string separator)
            {
                this.prefix = prefix;
                this.separator = separator;
            }
        }

        internal static IEnumerable<SwitchDescriptor> GetSwitchesFromType(Type type)
        {
            foreach (PropertyInfo property in type.GetProperties())
            {
                // A property carrying several switch attributes produces several descriptors that
                // share the same PropertyInfo.
                foreach (CommandLineSwitchAttribute attribute in property.GetCustomAttributes(typeof(CommandLineSwitchAttribute), false))
                {
                    yield return new SwitchDescriptor(attribute, property);
                }
            }
        }

        /// <summary>
        /// Each array holds one regex when the whole switch fits in one token, or two when the
        /// second must match the next token. ExplicitCapture keeps only named groups such as value
        /// and fromFile. Example for a bool switch named v with format --,=:
        /// ^--v(=(?&lt;value&gt;true|false|0|1)|(?&lt;value&gt;\+|-))$ matches --v=1 and --v+.
        /// </summary>
        internal List<Regex[]> MakePatterns(bool ignoreCase)
        {
            var options = RegexOptions.ExplicitCapture;
            if (ignoreCase) options |= RegexOptions.IgnoreCase;

            var result = new List<Regex[]>();


            foreach (var format in switchFormats)
			{
                var type = Parser.GetElementType(property.PropertyType);

                if (format.separator != " ")
                {
                    result.Add(new[] { new Regex(string.Format(@"^{0}{1}{2}$", format.prefix, Regex.Escape(name), GetValuePart(type, split, out bool noValueAllowed, format.separator)), options) });
                }
                else
                {
                    // The value regex is built with an empty separator because the value stands
                    // alone in its own token.
                    var valueRegex = new Regex(string.Format(@"^{0}$", GetValuePart(type, split, out bool noValueAllowed, "")), options);

                    if (noValueAllowed)
                    {
                        // Added ahead of the two-token form, so a bare bool switch such as -v also
                        // matches, with an empty value capture.
                        result.Add(new[] { new Regex(string.Format(@"^{0}{1}(?<value>)$", format.prefix, Regex.Escape(name)), options) });
					}

                    result.Add(new[] { new Regex(string.Format(@"^{0}{1}$", format.prefix, Regex.Escape(name)), options), valueRegex });
				}
			}

            return result;
        }

        /// <summary>
        /// Only bool properties set noValueAllowed. The lazy .*? still takes the whole remainder
        /// because callers anchor the pattern with $.
        /// </summary>
        private static string GetValuePart(Type propertyType, StringSplitBehavior splitBehavior, out bool noValueAllowed, string separator)
        {
            noValueAllowed = false;
            var split = splitBehavior != StringSplitBehavior.None;

            string pattern;
            if (propertyType == typeof(bool))
            {
                // The + and - forms follow the name directly, without the separator, as in /v+.
                var valuePartMultiple = GetCommaSeparated(@"(?<value>\+|-)", split);
                var valuePart = separator + GetCommaSeparated(@"(?<value>true|false|0|1)", split);
                noValueAllowed = true; // a plain switch means "true".

                var patternParts = separator != " " ? new[] { valuePart, valuePartMultiple } : new[] { valuePart };
                pattern = @"(" + string.Join("|", patternParts) + @")";
            }
            else if (propertyType == typeof(string))
            {
                // fromFile captures an optional leading @ and is left empty when it is absent.
                pattern = separator + GetCommaSeparated(@"(?<fromFile>@?)(?<value>.*?)", split);
            }
            else
            {
                pattern = separator + GetCommaSeparated(@"(?<value>.*?)", split);
            }

            return pattern;
        }
        
        /// <summary>
        /// With splitting, the pattern repeats after each comma, so a,b,c yields three value
        /// captures; with None the pattern is returned unchanged.
        /// </summary>
        private static string GetCommaSeparated(string pattern, bool split)
        {
            if (!split) return pattern;

            return @"(" + pattern + @")(," + pattern + @")*";
        }

        public string NameForDocumentation { get { return name; } }

        public string Name { get { return name; } }

        public string Description { get { return description; } }

        public string Category { get { return category; } }

        public bool Required { get { return required; } }

        public StringSplitBehavior Split { get { return split; } }

        private SwitchDescriptor(CommandLineSwitchAttribute attribute, PropertyInfo property)
        {
            this.property = property;
            name = attribute.Name ?? property.Name;
            category = attribute.Category ?? ReflectionUtils.GetCategory(property);
            description = attribute.Description ?? ReflectionUtils.GetDescription(property);
            required = attribute.Required;
            split = attribute.Split;
        }

    }
}
