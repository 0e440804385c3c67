using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace TelmeVex.Design
{
	/// <summary>
	/// Shows the image an NxImageProp's ImageIndex picks from its image list in the property grid.
	/// </summary>
	public class NxImageIndexEditor : UITypeEditor
	{
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override void PaintValue(PaintValueEventArgs e)
		{
			Image img = GetImage(e);
			if (img != null)
				e.Graphics.DrawImage(img, e.Bounds);
		}

		protected virtual Image GetImage(PaintValueEventArgs e)
		{
			ImageList list = ImageListOf(e.Context);
			if (list == null || !(e.Value is int))
				return null;
			int index = (int)e.Value;
			return index >= 0 && index < list.Images.Count ? list.Images[index] : null;
		}

		/// <summary>
		/// The image list named by the property's NxImageIndexSource attribute on the edited object.
		/// </summary>
		protected static ImageList ImageListOf(ITypeDescriptorContext context)
		{
			if (context == null || context.Instance == null || context.PropertyDescriptor == null)
				return null;
			NxImageIndexSourceAttribute attr = context.PropertyDescriptor.Attributes[typeof(NxImageIndexSourceAttribute)] as NxImageIndexSourceAttribute;
			if (attr == null)
				return null;
			PropertyDescriptor prop = TypeDescriptor.GetProperties(context.Instance)[attr.PropertyName];
			return prop == null ? null : prop.GetValue(context.Instance) as ImageList;
		}
	}

	/// <summary>
	/// Shows the image an NxImageProp's ImageKey picks from its image list in the property grid.
	/// </summary>
	public class NxImageKeyEditor : NxImageIndexEditor
	{
		protected override Image GetImage(PaintValueEventArgs e)
		{
			ImageList list = ImageListOf(e.Context);
			string key = e.Value as string;
			if (list == null || string.IsNullOrEmpty(key) || !list.Images.ContainsKey(key))
				return null;
			return list.Images[key];
		}
	}
}
