/*
 * Fills the public read/write properties of one or more destination objects from command-line
 * arguments and named options, and builds usage text from the same descriptors. Parsing first
 * applies options looked up by section and name. It then scans the argument list against each
 * switch's regex patterns and removes every matched argument, so whatever remains is returned as
 * non-switch items. Converted values are gathered per property and written through reflection,
 * which builds arrays, List<T> or HashSet<T> for collection properties. Rule and validator
 * interfaces on the destinations run only after every destination has been filled, and the Parse
 * overloads turn reported errors into an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;


namespace RENNOTIX.Base.CommandLineParser
{
    /// <summary>
    /// A command-line parser that fills the public, read/write properties of any object it is given.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Splits an option string at commas into captures of the element group. Lazy matching
        /// makes each element stop at the next comma, so "a,,b" yields "a", "" and "b". The pattern
        /// is expected to match any single-line text.
        /// </summary>
        private static readonly Regex commaSeparatedOptionPattern = new Regex(@"^((?<element>.*?)|""(?<element>.*?)"")(,((?<element>.*?)|""(?<element>.*?)""))*$", RegexOptions.ExplicitCapture);
        /// <summary>
        /// Gets the type that a single converted value must have. That is the element type of an
        /// array, or the first generic argument for types the extension reports as generically
        /// compatible with List&lt;&gt; or HashSet&lt;&gt;, otherwise the type itself: int[] gives
        /// int, List&lt;string&gt; gives string, and bool stays bool.
        /// </summary>
        public static Type GetElementType(Type propertyType)
        {
            if (propertyType.IsArray)
            {
                return propertyType.GetElementType();
            }
            if (propertyType.IsGenericType)
            {
#pragma warning disable 252, 253
                if (propertyType.IsGenericAssignableFrom(typeof(List<>)) ||
                    propertyType.IsGenericAssignableFrom(typeof(HashSet<>)))
#pragma warning restore 252, 253
                {
                    return propertyType.GetGenericArguments()[0];
                }
            }
            return propertyType;
        }

        /// <summary>
        /// Decides whether a property may take several values, using the same array, List&lt;&gt;
        /// and HashSet&lt;&gt; tests as GetElementType. SetValue and the single-value check in
        /// TryParse rely on this same classification.
        /// </summary>
        private static bool IsListAssignable(Type propertyType)
        {
            return propertyType.IsArray || (propertyType.IsGenericType &&
                                                (propertyType.IsGenericAssignableFrom(typeof(List<>)) ||
                                                 propertyType.IsGenericAssignableFrom(typeof(HashSet<>))));
        }

        /// <summary>
        /// Program path taken from the process command line; only its file name without extension
        /// appears in the usage line.
        /// </summary>
        private readonly string applicationName;
        /// <summary>
        /// Arguments to parse. TryParse copies them into a working list, so parsing does not remove
        /// anything from this array.
        /// </summary>
        private readonly string[] args;

        /// <summary>
        /// Controls case sensitivity both for switch patterns, through MakePatterns, and for enum
        /// value matching in TryConvertValue; it also adds a note to the documentation.
        /// </summary>
        private readonly bool ignoreCase;
        public string ApplicationName
        {
            get { return applicationName; }
        }

        public string[] Args
        {
            get { return args; }
        }

        public Parser(string[] args, bool ignoreCase = true)
        {
            this.ignoreCase = ignoreCase;
            this.args = args;
            // Element zero of Environment.GetCommandLineArgs is the program name rather than an
            // argument, which is why the name comes from there and not from args.
            applicationName = Environment.GetCommandLineArgs()[0];
        }

        public Parser(bool ignoreCase = true) : this(G2Application.Instance.Args, ignoreCase)
        {
        }

        /// <summary>
        /// Attempt to populate the public, read/write properties of an object.
        /// </summary>
        public bool TryParse<T>(out T destination, out List<string> items, IErrorContext context) where T : new()
        {
            // For reference types, default(T) is null, so a fresh instance is created; for value
            // types, default(T) already is a usable instance.
            destination = default(T) == null ? new T() : default(T);
            // Boxing is needed because properties are set by reflection on an object. For a
            // struct, the changes land on this boxed copy and are only seen after it is unboxed
            // back into destination below.
            object boxed = destination;
            var result = TryParse(boxed, out items, context);
            destination = (T)boxed;
            return result;
        }

        public bool TryParse<T>(out T destination, IErrorContext context) where T : new()
        {
            // Same boxing round trip as the overload above, so struct destinations also receive
            // the parsed values.
            destination = default(T) == null ? new T() : default(T);
            object boxed = destination;
            var result = TryParse(boxed, context);
            destination = (T)boxed;
            return result;
        }

        public bool TryParse(object destination, out List<string> items, IErrorContext context)
        {
            return TryParse(new[] {destination}, out items, context);
        }

        public bool TryParse(object destination, IErrorContext context)
        {
            // Leftover non-switch arguments count as a failure here. items is still null when
            // parsing failed before the switch scan finished, hence the null check.
            var success = TryParse(new[] {destination}, out var items, context);
            if (items != null && !items.IsEmpty())
            {
                context.ReportError("No non-switch arguments expected.");
                return false;
            }
            return success;
        }

        /// <summary>
        /// Populate the public, read/write properties of an object.
        /// </summary>
        [PublicAPI]
        public T Parse<T>(out List<string> items) where T : new()
        {
            // Reference-type destinations are created and value-type ones start from default; the
            // boxed object is filled in place and then unboxed as the result.
            object destination = default(T) == null ? new T() : default(T);
            Parse(destination, out items);
            return (T)destination;
        }

        [PublicAPI]
        public T Parse<T>() where T : new()
        {
            object destination = default(T) == null ? new T() : default(T);
            Parse(destination);
            return (T)destination;
        }

        /// <summary>
        /// Populate the public, read/write properties of an object.
        /// </summary>
        public void Parse(object destination, out List<string> items)
        {
            // Collects reported errors as text indented by two spaces; when parsing fails, that
            // text becomes the exception message.
            var errors = new StringErrorContext(0, "  ");
            if (!TryParse(destination, out items, errors))
            {
                throw new CommandLineException(errors.Text);
            }
        }

        public void Parse(object destination)
        {
            var errors = new StringErrorContext(0, "  ");
            if (!TryParse(destination, errors))
            {
                throw new CommandLineException(errors.Text);
            }
        }


        public string GetDocumentation<T>(Expression<Func<T>> propertyExpression)
        {
            object defaultSource;
            // The Property extension yields both the property the expression names and the object
            // it reads from, which supplies the default value shown.
            var property = propertyExpression.Property(out defaultSource);
            var type = property.DeclaringType;
            // Switches and options are merged because one property may be bound to both, and every
            // descriptor on the chosen property gets its own entry.
            var allDescriptors = SwitchDescriptor.GetSwitchesFromType(type).Cast<IConfigPropertyDescriptor>()
                .Concat(OptionDescriptor.GetOptionsFromType(type));
            using (var writer = new StringWriter())
            {
                foreach (var descriptor in allDescriptors.Where(d => d.Property == property))
                {
                    WriteDocumentation(writer, descriptor, type, defaultSource, allDescriptors);
                }
                return writer.ToString();
            }
        }

        public string GetDocumentation<T>(string itemsDescription = null, HelpTopic helpTopic = null)
            where T : new()
        {
            var type = typeof(T);
            // A new T serves as the source of defaults, so the defaults shown are whatever the
            // parameterless constructor and initializers leave in the properties.
            T defaultSource = default(T) == null ? new T() : default(T);
            return GetDocumentation(type, defaultSource, itemsDescription, helpTopic);
        }


        public string GetDocumentation<T>(T defaultSource, string itemsDescription = null, HelpTopic helpTopic = null)
            where T : class
        {
            return GetDocumentation(typeof(T), defaultSource, itemsDescription, helpTopic);
        }

        public string GetDocumentation(Type types, object defaultSource = null, string itemsDescription = null,
            HelpTopic helpTopic = null)
        {
            // A null default source becomes a null sequence, which the documentation helper
            // replaces with one null per type.
            return GetDocumentation(new[] {types}, (defaultSource == null ? null : new[] {defaultSource}),
                itemsDescription, helpTopic);
        }

        /// <summary>
        /// Get description of command-line options.
        /// </summary>
        /// <param name="types">Types to inspect.</param>
        /// <param name="defaultSources">Collection of input sources for defaults values. Any null should be replaced
        /// by default(T);</param>
        /// <param name="itemsDescription">Description of non-switch arguments.</param>
        public string GetDocumentation(IEnumerable<Type> types, IEnumerable<object> defaultSources = null,
            string itemsDescription = null, HelpTopic helpTopic = null)
        {
            using (var writer = new StringWriter())
            {
                // Builds the usage line from switches in type order, for example "USAGE: tool
                // <files> [/verbose] /out <text>".
                writer.Write("USAGE: {0}", (Path.GetFileNameWithoutExtension(applicationName)));
                if (itemsDescription != null)
                {
                    writer.Write(" {0}", itemsDescription);
                }
                foreach (var descriptor in types.SelectMany(SwitchDescriptor.GetSwitchesFromType))
                {
                    var valid = GetValidValuesDescription("|", descriptor);
                    // Optional switches are bracketed. A bool or bool-collection property shows no
                    // value, because a bare switch already means true.
                    var requiredFormat = descriptor.Required ? " /{0} {1}" : " [/{0} {1}]";
                    var boolFormat = descriptor.Required ? " /{0}" : " [/{0}]";
                    var format = GetElementType(descriptor.Property.PropertyType) != typeof(bool)
                        ? requiredFormat
                        : boolFormat;
                    writer.Write(format, descriptor.NameForDocumentation, valid);
                }

                // Only options in the "application" section can also be given as "-ao name value",
                // so only they appear in the usage line.
                foreach (var descriptor in types.SelectMany(OptionDescriptor.GetOptionsFromType).Where(d => d.Section == "application"))
                {
                    var valid = GetValidValuesDescription("|", descriptor);
                    var format = descriptor.Required ? " -ao {0} {1}" : " [-ao {0} {1}]";
                    writer.Write(format, descriptor.Name, valid);
                }

                {
                    // pauseAtEnd belongs to no descriptor but is always listed as an optional
                    // boolean application option.
                    var name = "pauseAtEnd";
                    var valid = GetValidValuesDescription("|", typeof(bool), StringSplitBehavior.None);
                    writer.Write(" [-ao {0} {1}]", name, valid);
                }

                writer.WriteLine();

                // Passed down so that each entry can refer to other descriptors bound to the same
                // property.
                var allDescriptors = types.SelectMany(SwitchDescriptor.GetSwitchesFromType).Cast<IConfigPropertyDescriptor>()
                    .Concat(types.SelectMany(OptionDescriptor.GetOptionsFromType));

                writer.WriteLine("Command-line switches:");
                // Switches and options are documented in separate passes, each grouped by category
                // within every type.
                WriteDocumentation(writer, types, defaultSources, SwitchDescriptor.GetSwitchesFromType, allDescriptors);

                writer.WriteLine();
                writer.Write(
                    "Note: Switches can also be specified as '/x=y', '/x:y', '--x=y', '--x y' and '-x y'.");
                if (ignoreCase)
                {
                    writer.Write(" Switch names are not case-sensitive.");
                }
                writer.WriteLine();
                writer.WriteLine("Note: Quoting inside switch values does not work. Example:");
                writer.WriteLine("    /x 1,\"2 and 3\",4,5");
                writer.WriteLine("If you need to quote elements in a comma-separated list, use the same switch more than once:");
                writer.WriteLine("    /x 1 /x \"2 and 3\" /x 4,5");

                writer.WriteLine();
                writer.WriteLine("Options and application options:");
                WriteDocumentation(writer, types, defaultSources, OptionDescriptor.GetOptionsFromType, allDescriptors);
                // pauseAtEnd gets a hand-built entry with no default value and no alternative
                // descriptors.
                WriteDocumentation(writer, OptionDescriptor.GetNameForDocumentation("application", "pauseAtEnd"),
                    typeof(bool), false, "Pause for keypress at end of execution.", false, StringSplitBehavior.None,
                    new IConfigPropertyDescriptor[0]);

                writer.WriteLine();
                writer.WriteLine(
                    "Note: Application options may also be specified as '-ao OptionName value' on the command-line.");

                if (helpTopic != null)
                {
                    writer.WriteLine("See also {0}.", HelpTopicDispatcher.GetWikiURL(helpTopic));
                }

                return writer.ToString();
            }
        }

        public bool TryParse(IEnumerable<object> destinations, out List<string> items, IErrorContext context)
        {
            items = null;
            // Working copy shared by all destinations. Arguments consumed while filling one
            // destination are removed before the next one is scanned, so each argument fills at
            // most one object and earlier destinations take precedence.
            var availableArgs = new List<string>(args);
            // For each destination, records the descriptors that supplied a value, keyed by
            // property name; the rules check after all parsing needs these.
            var propertiesThatMatchedFound = new Dictionary<object, Dictionary<string, IConfigPropertyDescriptor>>();
            foreach (var destination in destinations)
            {
                var type = destination.GetType();

                var matchedProperties = new Dictionary<string, IConfigPropertyDescriptor>();
                foreach (var d in OptionDescriptor.GetOptionsFromType(type))
                {
                    // An empty string from GetOption is treated as the option being absent, so an
                    // option cannot set a property to empty text.
                    var optionText = G2Application.Instance.GetOption(d.Section, d.Name);
                    if (optionText == string.Empty)
                    {
                        if (!d.Required)
                        {
                            continue;
                        }
                        context.ReportError("Error: Missing required option '{0}'", d.NameForDocumentation);
                        return false;
                    }
                    // Splits list options at commas when the descriptor allows it. Each piece is
                    // converted to the element type, and the first failed conversion aborts the
                    // whole parse.
                    var valueTexts = GetValueTexts(optionText, d);
                    var convertedValues = new object[valueTexts.Length];
                    for (var j = 0; j < valueTexts.Length; j++)
                    {
                        var valueText = valueTexts[j];
                        object convertedValue;
                        if (!TryConvertValue(GetElementType(d.Property.PropertyType), valueText, out convertedValue, d, context))
                        {
                            return false;
                        }
                        convertedValues[j] = convertedValue;
                    }
                    // Recorded so that a later switch on the same property reports that it
                    // overrides this option, and so that rules see the property as supplied.
                    matchedProperties[d.Property.Name] = d;
                    SetValue(destination, d, convertedValues);
                }

                // Values from all matching switches, grouped per property in argument order, so
                // that repeated switches accumulate before being written once.
                var valuesByProperty = new MultiMap<PropertyInfo, object>();
                var i = 0;
                while (i < availableArgs.Count)
                {
                    var consumedArgCount = 0;
                    // Switches are tried in descriptor order, and the first one that matches at
                    // position i consumes the arguments.
                    foreach (var descriptor in SwitchDescriptor.GetSwitchesFromType(type))
                    {
                        // Each entry is a sequence of regexes matched against consecutive
                        // arguments starting at i.
                        var all = descriptor.MakePatterns(ignoreCase);
                        // Sorted by descending length, so a form spanning two arguments, such as a
                        // name followed by a value, is tried before a one-argument form that would
                        // also match the first argument alone.
                        all.Sort((a, b) => -a.Length.CompareTo(b.Length));
                        foreach (var argPatterns in all)
                        {
                            // This form would run past the end of the remaining arguments.
                            if (i + argPatterns.Length > availableArgs.Count)
                            {
                                continue;
                            }
                            var matches = new Match[argPatterns.Length];
                            for (var m = 0; m < argPatterns.Length; m++)
                            {
                                matches[m] = argPatterns[m].Match(availableArgs[i + m]);
                            }
                            if (!matches.All(m => m.Success))
                            {
                                continue;
                            }
                            // A non-zero count marks a match and stops both the pattern loop and
                            // the descriptor loop.
                            consumedArgCount = argPatterns.Length;
                            IConfigPropertyDescriptor overridden;
                            if (matchedProperties.TryGetValue(descriptor.Property.Name, out overridden))
                            {
                                context.ReportMessage("Information: Command-line switch '{0}' overrides option or application option '{1}'.",
                                    descriptor.NameForDocumentation, overridden.NameForDocumentation);
                            }
                            // Values and file markers are read only from the last argument of the
                            // matched sequence. The value group may capture several times, and
                            // each capture becomes one value.
                            var lastMatch = matches.Last();
                            var values = lastMatch.Groups["value"].Captures.Cast<Capture>().ToArray();
                            var fromFile =
                                lastMatch.Groups["fromFile"].Captures.Cast<Capture>().ToArray();
                            for (var k = 0; k < values.Length; k++)
                            {
                                var valueText = values[k].Value;
                                // With strip-empty splitting, empty elements, such as the middle
                                // one in "a,,b", are dropped instead of converted.
                                if (descriptor.Split == StringSplitBehavior.CommaSeparatedStripEmpty && valueText.Length == 0)
                                {
                                    continue;
                                }
                                var elementType = GetElementType(descriptor.Property.PropertyType);
                                object convertedValue;
                                if (elementType == typeof(bool))
                                {
                                    // A bool switch with no value text means true. "-" and "0"
                                    // mean false and "+" and "1" mean true; any other text goes
                                    // through normal conversion, so "false" works but "no" is
                                    // reported as an error.
                                    var value = true;
                                    if (!string.IsNullOrEmpty(valueText))
                                    {
                                        if (valueText == "-" || valueText == "0")
                                        {
                                            value = false;
                                        }
                                        else if (valueText == "+" || valueText == "1")
                                        {
                                            value = true;
                                        }
                                        else
                                        {
                                            if (!TryConvertValue(elementType, valueText, out convertedValue, descriptor, context))
                                            {
                                                return false;
                                            }
                                            value = (bool)convertedValue;
                                        }
                                    }
                                    convertedValue = value;
                                }
                                else if (elementType == typeof(string))
                                {
                                    // fromFile is indexed in step with value. A non-empty capture
                                    // means the value text is a path, and the whole file content
                                    // becomes the string.
                                    var readFromFile = fromFile[k].Length > 0;
                                    if (!readFromFile)
                                    {
                                        if (!TryConvertValue(elementType, valueText, out convertedValue, descriptor, context))
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            convertedValue = File.ReadAllText(valueText);
                                        }
                                        catch (IOException ex)
                                        {
                                            // I/O and permission failures are reported as errors
                                            // naming the switch and the path, and parsing stops.
                                            context.ReportError("Unable to read value of '{0}' from '{1}': {2}", descriptor.Name, valueText, ex.Message);
                                            return false;
                                        }
                                        catch (UnauthorizedAccessException ex)
                                        {
                                            context.ReportError("Unable to read value of '{0}' from '{1}': {2}", descriptor.Name, valueText, ex.Message);
                                            return false;
                                        }
                                    }
                                }
                                else if (!TryConvertValue(elementType, valueText, out convertedValue, descriptor, context))
                                {
                                    return false;
                                }
                                // Appended in argument order, so list properties keep the order in
                                // which the switches were given.
                                valuesByProperty.Add(descriptor.Property, convertedValue);
                            }
                            // The first matching form of a descriptor is the only one used.
                            break;
                        }
                        if (consumedArgCount > 0)
                        {
                            break;
                        }
                    }
                    if (consumedArgCount > 0)
                    {
                        // The matched arguments are removed and i is not advanced, because the
                        // next unprocessed argument has moved into position i. Arguments that
                        // match nothing are skipped and end up in items.
                        availableArgs.RemoveRange(i, consumedArgCount);
                        continue;
                    }
                    i++;
                }
                // Each switch's collected values are written now and replace whatever an option
                // set earlier on the same property. For list properties the option's elements are
                // not merged in either.
                foreach (var descriptor in SwitchDescriptor.GetSwitchesFromType(type))
                {
                    var propertyValues = valuesByProperty[descriptor.Property];
                    // Only values from switches count here, so a value supplied through an option
                    // does not satisfy a required switch.
                    if (propertyValues.IsEmpty())
                    {
                        if (!descriptor.Required)
                        {
                            continue;
                        }
                        context.ReportError("Error: Missing required switch '{0}'", descriptor.Name);
                        return false;
                    }
                    // A scalar property given more than once fails, for example "/n 1 /n 2" for an
                    // int property.
                    if (!IsListAssignable(descriptor.Property.PropertyType) && !propertyValues.IsSingleOrEmpty())
                    {
                        context.ReportError("Error: Switch '{0}' accepts only one value.", descriptor.Name);
                        return false;
                    }
                    SetValue(destination, descriptor, propertyValues);
                    matchedProperties[descriptor.Property.Name] = descriptor;
                }
                propertiesThatMatchedFound[destination] = matchedProperties;
            }
            // Arguments that no switch of any destination matched, in their original order.
            items = availableArgs;
            foreach (var destination in destinations)
            {
                var type = destination.GetType();
                var matchedProperties = propertiesThatMatchedFound[destination];
                var rules = destination as IHasCommandLineParserRules;
                if (rules != null)
                {
                    foreach (var pair in rules.Rules)
                    {
                        // A bool key property triggers its rule only when it ended up true; any
                        // other key triggers when a switch or option supplied it. If any related
                        // property was not supplied, the error lists every related property,
                        // joining the descriptors of one property with "or" and the properties
                        // with commas.
                        if (pair.Key.PropertyType != typeof(bool) || (bool)pair.Key.GetValue(destination, null))
                        {
                            IConfigPropertyDescriptor descriptor;
                            if (matchedProperties.TryGetValue(pair.Key.Name, out descriptor) &&
                                pair.Value.Any(r => !matchedProperties.ContainsKey(r.Name)))
                            {
                                var allDescriptors = SwitchDescriptor.GetSwitchesFromType(type).Cast<IConfigPropertyDescriptor>().Concat(OptionDescriptor.GetOptionsFromType(type));
                                var relatedProperties =
                                    pair.Value.Select(
                                        m =>
                                            string.Join(" or ", allDescriptors.Where(d => d.Property.Name == m.Name)
                                                .Select(d => "'" + d + "'")));
                                context.ReportError("Error: {0} is required.", string.Join(", ", relatedProperties));
                                return false;
                            }
                        }
                    }
                }
                // Validators receive the full list of leftover items, which is shared by all
                // destinations, and the first failing validator ends the parse.
                var validator = destination as ICommandLineParserValidator;
                if (validator != null && !validator.TryValidate(items, context))
                {
                    return false;
                }
            }
            return true;
        }

        private static void WriteDocumentation(TextWriter writer, IEnumerable<Type> types,
            IEnumerable<object> defaultSources, Func<Type, IEnumerable<IConfigPropertyDescriptor>> getDescriptors,
            IEnumerable<IConfigPropertyDescriptor> allDescriptors)
        {
            // Pairs each type with the default source at the same position. A null sequence means
            // no defaults and gives one null per type, and the assert checks that there are at
            // least as many sources as types.
            var defaultSourcesIterator = (defaultSources ?? System.Linq.Enumerable.Repeat<object>(null, types.Count())).GetEnumerator();
            foreach (var type in types)
            {
                G2Debug.Assert(defaultSourcesIterator.MoveNext());
                var defaultSource = defaultSourcesIterator.Current;
                // GroupBy keeps groups in order of first appearance. A null category prints no
                // heading, so its entries follow the previous section directly.
                var categorizedDescriptors = getDescriptors(type).GroupBy(d => d.Category);
                foreach (var items in categorizedDescriptors)
                {
                    if (items.Key != null)
                    {
                        writer.WriteLine();
                        writer.WriteLine("{0}:", items.Key);
                    }
                    foreach (var descriptor in items)
                    {
                        WriteDocumentation(writer, descriptor, type, defaultSource, allDescriptors);
                    }
                }
            }
        }

        private static void WriteDocumentation(TextWriter writer, IConfigPropertyDescriptor descriptor, Type type,
            object defaultSource, IEnumerable<IConfigPropertyDescriptor> allDescriptors)
        {
            object defaultValue = null;
            if (defaultSource != null)
            {
                // Reads the property's current value from the default source object, and that
                // value is shown as the default.
                defaultValue = type.InvokeMember(descriptor.Property.Name, BindingFlags.GetProperty, null,
                    defaultSource, null);
            }
            WriteDocumentation(writer, descriptor.NameForDocumentation, descriptor.Property.PropertyType, defaultValue,
                descriptor.Description, descriptor.Required, descriptor.Split,
                allDescriptors.Where(d => ((object) d != descriptor) && d.Property == descriptor.Property));
        }

        private static void WriteDocumentation(TextWriter writer, string name, Type propertyType, object defaultValue,
            string description, bool required, StringSplitBehavior split,
            IEnumerable<IConfigPropertyDescriptor> altDescriptorsForProperty)
        {
            // Writes one entry: "name = values", then "(required)" or a non-empty default, then an
            // indented description, e.g. "name = <number> (default: 3):". A default of 0 or false
            // is still printed because its text is not empty, while an empty string default is
            // hidden.
            writer.Write("{0}", name);
            writer.Write(" = {0}", GetValidValuesDescription("|", propertyType, split));
            if (required)
            {
                writer.Write(" (required)");
            }
            else if (defaultValue != null && defaultValue.ToString().Length != 0)
            {
                writer.Write(" (default: {0})", defaultValue);
            }
            string text = null;
            if (!string.IsNullOrEmpty(description))
            {
                text = description;
            }
            else
            {
                // Without its own description, the entry points to the alternative descriptors
                // that have one.
                var names = altDescriptorsForProperty.Where(d => !string.IsNullOrEmpty(d.Description))
                        .Select(d => d.NameForDocumentation).ToList();
                if (!names.IsEmpty())
                {
                    text = string.Format("See {0}.", string.Join(", ", names));
                }
            }
            // Collection properties get this note on a separate line, after any description.
            if (IsListAssignable(propertyType))
            {
                if (!string.IsNullOrEmpty(text))
                {
                    text += "\n";
                }
                text += "This switch may be specified more than once.";
            }
            if (!string.IsNullOrEmpty(text))
            {
                // Each line of the text is indented four spaces below the name.
                writer.Write(":\n    {0}", StringUtil.Join("\n    ", text.Split('\n')));
            }
            writer.WriteLine();
        }

        private static string GetValidValuesDescription(string separator, IConfigPropertyDescriptor descriptor)
        {
            return GetValidValuesDescription(separator, descriptor.Property.PropertyType, descriptor.Split);
        }

        private static string GetValidValuesDescription(string separator, Type type, StringSplitBehavior split)
        {
            // A List<int> with comma splitting gives "<number>,<number>,...", and with no
            // splitting just "<number>". The brief form only shortens enum and bool value lists.
            if (IsListAssignable(type))
            {
                var elementType = GetElementType(type);
                var text = GetValidValuesDescriptionElement(separator, elementType);
                if (split == StringSplitBehavior.None)
                {
                    return text;
                }
                return string.Format("{0},{1},...", text, GetValidValuesDescriptionElement(separator, elementType, true));
            }
            else
            {
                return GetValidValuesDescriptionElement(separator, type);
            }
        }

        /// <summary>
        /// bool gives "True|False|1|0" from ToString, integer types give "&lt;number&gt;", string
        /// gives "&lt;text&gt;", and any other type shows its name, such as "Double".
        /// </summary>
        private static string GetValidValuesDescriptionElement(string separator, Type type, bool brief = false)
        {
            if (type.IsEnum)
            {
                var values = Enum.GetValues(type)
                    .Cast<object>().Select(v => v.ToString());
                if (brief)
                {
                    values = values.TakeWithEllipsis(1, "...");
                }
                return string.Join(separator, values);
            }
            if (type == typeof(bool))
            {
                var values = new object[] { true, false, 1, 0 }.Select(b => b.ToString());
                if (brief)
                {
                    values = values.TakeWithEllipsis(1, "...");
                }
                return string.Join(separator, values);
            }
            if (type == typeof(sbyte) || type == typeof(byte)
                || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint)
                || type == typeof(long) || type == typeof(long))
            {
                return "<number>";
            }
            if (type == typeof(string))
            {
                return "<text>";
            }
            return type.Name;
        }

        private string[] GetValueTexts(string rawValueText, IConfigPropertyDescriptor descriptor)
        {
            // A List<string> option "a,b" with comma splitting gives "a" and "b"; with no
            // splitting, or for a scalar property, it stays one text "a,b".
            if (IsListAssignable(descriptor.Property.PropertyType) && descriptor.Split != StringSplitBehavior.None)
            {
                return SplitCommaSeparatedOption(rawValueText, descriptor.Split == StringSplitBehavior.CommaSeparatedStripEmpty);
            }
            return new[] {rawValueText};
        }

        private string[] SplitCommaSeparatedOption(string rawValueText, bool stripEmpty)
        {
            var match = commaSeparatedOptionPattern.Match(rawValueText);
            // The assert relies on the pattern matching any single-line text. With stripEmpty,
            // "a,,b" gives "a" and "b".
            G2Debug.Assert(match.Success);
            IEnumerable<string> elements = match.Groups["element"].Captures.Cast<Capture>().Select(c => c.Value);
            if (stripEmpty)
            {
                elements = elements.ExceptNullOrEmpty();
            }
            return elements.ToArray();
        }

        private static void SetValue(object destination, IConfigPropertyDescriptor descriptor,
            IList<object> propertyValue)
        {
#pragma warning disable 252, 253
            // The collection kind is chosen in the order List<>, HashSet<>, array. Arrays are
            // sized to the value count, and a scalar takes its single value, which the one-value
            // check in TryParse and the single text from GetValueTexts guarantee.
            object newValue;
            if (descriptor.Property.PropertyType.IsGenericType &&
                descriptor.Property.PropertyType.IsGenericAssignableFrom(typeof(List<>)))
#pragma warning restore 252, 253
            {
                newValue = CreateCollectionInstance(descriptor, propertyValue, typeof(List<>));
            }
#pragma warning disable 252, 253
            else if (descriptor.Property.PropertyType.IsGenericType &&
                     descriptor.Property.PropertyType.IsGenericAssignableFrom(typeof(HashSet<>)))
#pragma warning restore 252, 253
            {
                newValue = CreateCollectionInstance(descriptor, propertyValue, typeof(HashSet<>));
            }
            else if (descriptor.Property.PropertyType.IsArray)
            {
                var array = Array.CreateInstance(descriptor.Property.PropertyType.GetElementType(),
                    propertyValue.Count);
                for (var i = 0; i < propertyValue.Count; i++)
                {
                    array.SetValue(propertyValue[i], i);
                }
                newValue = array;
            }
            else
            {
                G2Debug.Assert(propertyValue.Count == 1, "IsListAssignable is broken.");
                newValue = propertyValue[0];
            }
            descriptor.Property.SetValue(destination, newValue, null);
        }

        private static object CreateCollectionInstance(IConfigPropertyDescriptor descriptor,
            IEnumerable<object> propertyValue, Type collectionType)
        {
            // Closes List<> or HashSet<> over the property's own generic arguments and then calls
            // Add by reflection. For HashSet, Add ignores duplicates, so repeated values collapse.
            var closedType = collectionType.MakeGenericType(descriptor.Property.PropertyType.GetGenericArguments());
            var method = closedType.GetMethod("Add");
            var instance = ReflectionUtils.CreateInstance(closedType);
            foreach (var item in propertyValue)
            {
                method.Invoke(instance, new[] {item});
            }
            return instance;
        }

        private bool TryConvertValue(Type type, string text, out object value, IConfigPropertyDescriptor descriptor,
            IErrorContext context)
        {
            value = null;
            // Enum text is parsed with the case rule taken from ignoreCase. Other types go through
            // Convert.ChangeType, which uses the current culture and throws on unconvertible text.
            if (type.IsEnum)
            {
                if (!type.TryParse(text, ref value, ignoreCase ? StringComparison.OrdinalIgnoreCase :
                        StringComparison.Ordinal))
                {
                    context.ReportError("Error: '{0}' is not a valid value for '{1}'. Valid value: {2}",
                        text, descriptor.NameForDocumentation, GetValidValuesDescription(", ", descriptor));
                    return false;
                }
            }
            else
            {
                try
                {
                    value = Convert.ChangeType(text, type);
                }
                catch (Exception ex)
                {
                    // The exception message, with its trailing period removed, is combined with
                    // the valid values for the descriptor.
                    context.ReportError("Error: '{0}' is not a valid value for '{1}': {2}. Valid value: {3}",
                        text, descriptor.NameForDocumentation, ex.Message.TrimEnd('.'), GetValidValuesDescription(", ", descriptor));
                    return false;
                }
            }
            return true;
        }
    }
}
