using System;
using System.Drawing;
using System.ComponentModel;

namespace TelmeVex
{
	/// <summary>
	/// A back and a fore colour used together; Color.Empty in either means "not set".
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public struct NxColorPair
	{
		public Color Back;
		public Color Fore;

		public NxColorPair(Color back, Color fore)
		{
			Back = back;
			Fore = fore;
		}

		public static NxColorPair Empty
		{
			get { return new NxColorPair(Color.Empty, Color.Empty); }
		}

		public bool IsEmpty
		{
			get { return Back.IsEmpty && Fore.IsEmpty; }
		}

		/// <summary>
		/// Takes over the colours that are set in custom; unset ones keep their value.
		/// </summary>
		public void Customize(NxColorPair custom)
		{
			if (!custom.Back.IsEmpty) Back = custom.Back;
			if (!custom.Fore.IsEmpty) Fore = custom.Fore;
		}

		public override string ToString()
		{
			return string.Format("{0}; {1}", Back.Name, Fore.Name);
		}
	}
}
