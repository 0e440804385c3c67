using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TelmeVex
{
	/// <summary>
	/// Represent a skin file
	/// </summary>
	public class NxSkin
	{
		public string Name;

		public NxSkin(string name)
		{
			Name = name;
			// Dictionary.Add throws on a duplicate name, so each skin name can be constructed only
			// once.
			Skins.Add(name, this);

			// The first skin created becomes Current if none is set.
			if (Current == null)
			{
				Current = this;
			}
		}

        /// <summary>
        /// All available skins
        /// </summary>
		public static Dictionary<string, NxSkin> Skins =
			new Dictionary<string, NxSkin>();

		#region Current skin

		public const string NoneSkinName = "(None)";
		public const string CurrentSkinName = "(Current)";

		static NxSkin mCurrent = null;

        /// <summary>
        /// The current skin currently used by all TelmeVex
        /// </summary>
		public static NxSkin Current
		{
			get
			{
				return mCurrent;
			}
			set
			{
				mCurrent = value;
			}
		}

		#endregion

		/// <summary>
		/// Runs once on first use of NxSkin, so Skins is filled before the type converter reads it.
		/// </summary>
		static NxSkin()
		{
			NxSkin s;
			s = new NxSkin("AAA");
			s = new NxSkin("BBB");
			s = new NxSkin("CCC");
		}
	}

    /// <summary>
    /// Place this for a control's properties that is skinnable
    /// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class NxSkinPropAttribute : Attribute
	{
		public NxSkinPropAttribute()
			: base()
		{
		}
	}

    /// <summary>
    /// NxSkin selector drop down button
    /// </summary>
	public class NxSkinTypeConverter : TypeConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// The two fixed entries come first. Array.Sort then orders the whole list, so they are
			// placed only by ordinal comparison.
			string[] vals = new string[NxSkin.Skins.Count + 2];
			vals[0] = NxSkin.NoneSkinName;
			vals[1] = NxSkin.CurrentSkinName;
			int n = 2;
			foreach (string key in NxSkin.Skins.Keys)
			{
				vals[n++] = key;
			}
			Array.Sort(vals);

			return new StandardValuesCollection(vals);
		}
	}
}
