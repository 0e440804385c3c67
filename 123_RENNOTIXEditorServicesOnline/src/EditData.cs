/*
 * Records where a contract came from and what went wrong loading it. IsValid is true exactly when
 * Issues is empty.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using Newtonsoft.Json;

namespace RENNOTIX.Editor.Services.Online
{
  [JsonObject(MemberSerialization.OptIn)]
  public class EditData
  {
    public EditData()
    {
      // Empty issues make a default instance count as valid.
      Issues = Enumerable.Empty<ContractIssue>();
    }

    public EditData(string contractFilePath)
      : this()
    {
      G2Debug.AssertHasValue(contractFilePath);

      ContractFilePath = contractFilePath;
      Source = ContractSource.ASSEMBLY;
      // One issue keeps the contract invalid until a load replaces Issues.
      Issues = EnumerableUtil.SingleValue(
        new ContractIssue("This contract has not been loaded/verified yet.")
        {
          ContractPath = contractFilePath
        });
    }

    public bool IsValid { get { return !Issues.Any(); } }

    [JsonProperty]
    public ContractSource Source { get; set; }

    [JsonProperty]
    public string ContractFilePath { get; set; }

    /// <summary>
    /// Has no JsonProperty, so under OptIn the issues are never serialized.
    /// </summary>
    public IEnumerable<ContractIssue> Issues { get; set; }
  }
}
