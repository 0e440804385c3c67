/*
 * Describes export metadata: a constant marker id built from a fixed GUID, plus a list pairing
 * each original file path with a custom XML part id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Exporter
{
  public class CustomXmlMetadata
  {

    public static readonly string MARKER_ID = new Guid("A8263109-463B-4AD0-9CC5-F20E5B54DB84").ToString();

    public string MarkerId
    {
      get { return MARKER_ID; }
      // The setter discards any value assigned to it, so MarkerId always returns MARKER_ID.
      set { }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public IList<ConversationModelMetadata> ConversationModelMetadata
    {
      get { return this.conversationModelMetadata; }
    }
    readonly List<ConversationModelMetadata> conversationModelMetadata = new List<ConversationModelMetadata>();
  }

  public class ConversationModelMetadata
  {
    public string OriginalFilePath { get; set; }
    public string CustomXmlPartId { get; set; }
  }
}
