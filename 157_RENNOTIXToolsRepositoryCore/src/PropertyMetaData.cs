/*
 * Splits a property key of the form "Name", "Name|Type" or "Name|Type(a,b)" into its name, an
 * ExtendedType and a list of parameters. Parse returns a failed result for empty or malformed
 * text, and CreateInvalid marks a name that could not be parsed. Instances are built only through
 * these two factory methods and keep the original text for ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Repository.Core
{
    /// <summary>
    /// The name of a property together with its meta data, written as "Name" or
    /// "Name|ExtendedType" or "Name|ExtendedType(parameter,...)", e.g. "Weapon|Record",
    /// "Icon|Texture", "Kind|EnumType(ItemKind)" or "ScopeZoom|Vector2Array".
    /// </summary>
    public sealed class PropertyMetaData
    {
        /// <summary>
        /// Only the first separator counts, so in "A|B|C" the name is "A" and the rest, "B|C",
        /// fails the pattern because '|' is not a word character.
        /// </summary>
        private const char SEPARATOR = '|';
        /// <summary>
        /// Takes one word as the type and an optional parameter list in parentheses, with spaces
        /// allowed around them; "EnumType( ItemKind )" gives type "EnumType" and parameters "
        /// ItemKind ". The list cannot hold a ')' of its own.
        /// </summary>
        private static readonly Regex TYPE_PATTERN = new Regex(@"^\s*(?<type>\w+)\s*(\((?<parameters>[^)]*)\))?\s*$");

        private PropertyMetaData(string name, string nameWithMetaData, ExtendedType extendedType, List<string> parameters)
        {
            Name = name;
            NameWithMetaData = nameWithMetaData;
            ExtendedType = extendedType;
            Parameters = parameters;
        }

        public string Name { get; private set; }
        public string NameWithMetaData { get; private set; }
        public ExtendedType ExtendedType { get; private set; }
        public List<string> Parameters { get; private set; }

        public bool IsValid
        {
            get { return ExtendedType != ExtendedType.INVALID_TYPE; }
        }

        public bool IsEnum
        {
            get { return ExtendedType == ExtendedType.EnumType; }
        }

        /// <summary>
        /// Both Resource and Texture count as resources.
        /// </summary>
        public bool IsResource
        {
            get { return ExtendedType == ExtendedType.Resource || ExtendedType == ExtendedType.Texture; }
        }

        public static Result<PropertyMetaData> Parse(string nameWithMetaData)
        {
            // Text of only spaces fails here, but text that has something besides spaces and no
            // separator is kept whole as the name, spaces included.
            if (string.IsNullOrWhiteSpace(nameWithMetaData))
                return Result.Failure("A property name must not be empty.");

            int separator = nameWithMetaData.IndexOf(SEPARATOR);
            if (separator < 0)
                return new PropertyMetaData(nameWithMetaData, nameWithMetaData, ExtendedType.NOT_EXENDED, new List<string>());

            string name = nameWithMetaData.Substring(0, separator);
            Match match = TYPE_PATTERN.Match(nameWithMetaData.Substring(separator + 1));
            ExtendedType extendedType;
            // The type name matches without regard to case, so "record" gives Record. INVALID_TYPE
            // is refused even when spelled out, so only CreateInvalid produces it.
            if (name.Length == 0 || !match.Success ||
                !Enum.TryParse(match.Groups["type"].Value, true, out extendedType) ||
                extendedType == ExtendedType.INVALID_TYPE)
            {
                return Result.Failure("Could not parse the meta data of property '{0}'.", nameWithMetaData);
            }

            // Parameters are trimmed and empty ones dropped: "(a, ,b)" gives ["a","b"], and "()"
            // gives an empty list.
            var parameters = match.Groups["parameters"].Success
                ? match.Groups["parameters"].Value.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList()
                : new List<string>();
            return new PropertyMetaData(name, nameWithMetaData, extendedType, parameters);
        }

        /// <summary>
        /// Meta data standing for a name that could not be parsed; the name is kept as given.
        /// </summary>
        public static PropertyMetaData CreateInvalid(string name)
        {
            return new PropertyMetaData(name, name, ExtendedType.INVALID_TYPE, new List<string>());
        }

        public override string ToString()
        {
            return NameWithMetaData;
        }
    }
}
