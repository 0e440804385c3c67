using System;

namespace TelmeVex
{
	/// <summary>
	/// Names the property of the same object that holds the image list an image index or key
	/// refers to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class NxImageIndexSourceAttribute : Attribute
	{
		private readonly string mPropertyName;

		public NxImageIndexSourceAttribute(string propertyName)
		{
			mPropertyName = propertyName;
		}

		public string PropertyName
		{
			get { return mPropertyName; }
		}
	}
}
