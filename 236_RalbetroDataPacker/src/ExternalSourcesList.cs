using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute( "xsd", "4.0.30319.17929" )]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute( "code" )]
[System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true )]
[System.Xml.Serialization.XmlRootAttribute( Namespace = "", IsNullable = false )]
[System.Serializable()]
public partial class ExternalSourcesList
{
	private ExternalSourcesListSource[] sourceField;

	private string schemaVersionField;

	private string rootField;

	/// <remarks/>
	[System.Xml.Serialization.XmlElementAttribute( "Source" )]
	public ExternalSourcesListSource[] Source
	{
		get
		{
			return this.sourceField;
		}
		set
		{
			this.sourceField = value;
		}
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute( DataType = "integer" )]
	public string SchemaVersion
	{
		get
		{
			return this.schemaVersionField;
		}
		set
		{
			this.schemaVersionField = value;
		}
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string Root
	{
		get
		{
			return this.rootField;
		}
		set
		{
			this.rootField = value;
		}
	}
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute( "xsd", "4.0.30319.17929" )]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute( "code" )]
[System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true )]
public partial class ExternalSourcesListSource
{
	private string pathField;

	private string destinationField;

	private string conversionField;

	private string analysisTypesField;

	private bool includeEnvelopeField;

	private bool includeEnvelopeFieldSpecified;

	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string Path
	{
		get
		{
			return this.pathField;
		}
		set
		{
			this.pathField = value;
		}
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string Destination
	{
		get
		{
			return this.destinationField;
		}
		set
		{
			this.destinationField = value;
		}
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string Conversion
	{
		get
		{
			return this.conversionField;
		}
		set
		{
			this.conversionField = value;
		}
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute( DataType = "integer" )]
	public string AnalysisTypes
	{
		get
		{
			return this.analysisTypesField;
		}
		set
		{
			this.analysisTypesField = value;
		}
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public bool IncludeEnvelope
	{
		get
		{
			return this.includeEnvelopeField;
		}
		set
		{
			this.includeEnvelopeField = value;
		}
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlIgnoreAttribute()]
	public bool IncludeEnvelopeSpecified
	{
		get
		{
			return this.includeEnvelopeFieldSpecified;
		}
		set
		{
			this.includeEnvelopeFieldSpecified = value;
		}
	}
}
