/*
 * Immutable pair of a configuration name and a platform name, taken from a Visual Studio solution
 * configuration and compared by value on both names.
 */
using EnvDTE;
using EnvDTE80;
using RENNOTIX.Tools.Base;


namespace SourceCodeValidator {
	class ConfigurationDescription {

		private readonly string configurationName;
		private readonly string platformName;
		
		public ConfigurationDescription(string configurationName, string platformName) {

			// GetHashCode calls methods on both fields, so they must be non-null.
			G2Debug.Assert((configurationName != null) && (platformName != null));

			this.configurationName = configurationName;
			this.platformName = platformName;
		}

		public string ConfigurationName {
			get { return configurationName; }
		}

		public string PlatformName {
			get { return platformName; }
		}


		public static ConfigurationDescription FromSolutionConfiguration(SolutionConfiguration solutionConfig) {
			// PlatformName exists only on SolutionConfiguration2; the cast throws if the object
			// lacks that interface.
			var solutionConfig2 = (SolutionConfiguration2) solutionConfig;
			return new ConfigurationDescription(solutionConfig2.Name, solutionConfig2.PlatformName);
		}

		public override string ToString() {
			// For example, ("Debug", "x64") gives "Debug|x64".
			return string.Format("{0}|{1}", configurationName, platformName);
		}


		#region Equality

		public bool Equals(ConfigurationDescription other) {

			if (ReferenceEquals(null, other)) {
				return false;
			}
			if (ReferenceEquals(this, other)) {
				return true;
			}

			return Equals(other.configurationName, configurationName) && Equals(other.platformName, platformName);
		}

		public override bool Equals(object obj) {

			if (ReferenceEquals(null, obj)) {
				return false;
			}
			if (ReferenceEquals(this, obj)) {
				return true;
			}
			// Exact type match, so a subclass instance never equals a base instance.
			if (obj.GetType() != typeof(ConfigurationDescription)) {
				return false;
			}

			return Equals((ConfigurationDescription) obj);
		}

		public override int GetHashCode() {
			unchecked {
				// Unchecked lets the product wrap on overflow; the 397 factor keeps swapped name
				// pairs from usually hashing alike.
				return (configurationName.GetHashCode() * 397) ^ platformName.GetHashCode();
			}
		}

		public static bool operator ==(ConfigurationDescription left, ConfigurationDescription right) {
			// Static object.Equals returns true for two nulls and false for one, and otherwise
			// calls the overridden Equals.
			return Equals(left, right);
		}

		public static bool operator !=(ConfigurationDescription left, ConfigurationDescription right) {
			return !Equals(left, right);
		}

		#endregion
	}
}
