using System;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange.CppTypes;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Custom serializer to handle serializing the XML validation data: this is a good thing to have 1 by 1 because the
	/// XML data stored with the BinarySerializer must be given back to the code that we're serializing so that it can
	/// assemble all of the XML validation data into a new packed file, so you can not regenerate that data.
	/// </summary>
	public class XMLValidationDataCustomSerializer : ICustomSerializer
	{
		#region custom serializer overrides
		/// <summary>
		/// Type of data we want to custom serialize
		/// </summary>
		public byte[] XmlValidationData
		{
			get
			{
				return xmlSection;
			}
			set
			{
				xmlSection	=	value;
			}
		}

		/// <summary>
		/// Initialize our GUID and set some custom data
		/// </summary>
		protected internal override void OnInit()
		{
			RegisterForCustomSection( guid );
		}

		/// <summary>
		/// Write out our custom data
		/// </summary>
		protected internal override void OnWriteCustomSection()
		{
			// only write it once or it'll reserialize
			if ( xmlSection != null )
			{
				// The data is cleared after writing, so it goes into only one section.
				Inject( xmlSection );
				xmlSection = null;
			}
		}

		/// <summary>
		/// Called during read of the section, we just recreate the byte array
		/// </summary>
		protected internal override void OnReadCustomSection( int length )
		{
			int ptr			=	0;
			// The stored bytes are read back so the caller can pass them on; the length argument
			// isn't used.
			xmlSection	=	this.ExtractSequential<byte[]>( ref ptr );
		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public XMLValidationDataCustomSerializer() : this( (byte[])null )
		{
		}

		/// <summary>
		/// Constructor which initializes with our raw bytes
		/// </summary>
		public XMLValidationDataCustomSerializer( byte[] xmlSection )
		{
			this.xmlSection = xmlSection;
		}

		/// <summary>
		/// The XML validation section bytes, which must be given back
		/// </summary>
		private byte[] xmlSection;

		/// <summary>
		/// Our guid
		/// </summary>
		public const int	guid	=	0x75ca1dfb;
	}
}
