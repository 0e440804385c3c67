/*
 * Combines Data, Metadata, optional user data and editor-side EditData, and moves the whole
 * between memory, JSON text and files. Writing goes through Serialize, which sets the flag
 * Json.NET consults, so files can leave EditData out. Reading goes from DeserializeFile through
 * DeserializeOne to DeserializeGeneric: Json.NET errors are collected as ContractIssues instead of
 * thrown, and any failure returns an invalid contract whose EditData carries the issues. Static
 * helpers also build empty contracts and derive file names from metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using Newtonsoft.Json;

namespace RENNOTIX.Editor.Services.Online
{
  public class LegacyContract : IDoesMatch
  {
    /// <summary> Used to create parts of the default file name for new contracts. </summary>
    private static readonly char[] SCENE_PATH_SEPARATORS = { '/', '_', ' ', '.' };

    /// <summary>Data that is assumed not to be edited precisely.</summary>
    private static class Messages
    {
      /// <summary>
      /// Entries with {0} and {1} are format strings, passed to ContractIssue or Result.Failure
      /// together with their arguments.
      /// </summary>
      public const string DESERIALIZATION_FAILED = "Deserializing contract(s) FAILED:";
      public const string DESERIALIZATION_FROM_FILE_FAILED = "Deserializing contract(s) in file '{0}' FAILED: {1}";
      public const string DESERIALIZATION_IO_EXCEPTION = "Deserializing contract(s) in file '{0}' FAILED. This can happen every now and then. Please Save the file again. ({1})";
      public const string READING_CONTRACT_FAILED = "Reading contract FAILED";
      public const string INVALID_PATH = "Loading Contracts from Assembly folder FAILED: Path '{0}' is not a valid absolute directory path.";
      public const string WRITING_TO_FILE_FAILED = "Writing Contract '{0}' to file '{1}' FAILED: {2}";
    }

    public Data Data { get; set; }

    [JsonProperty(Required = Required.Always)]
    public Metadata Metadata { get; set; }

    public HasExtraData UserData { get; set; }

    public EditData EditData { get; set; }

    [JsonIgnore]
    public bool ShouldSerializeEditData_ { get; set; }

    /// <summary>
    /// Json.NET calls a public ShouldSerialize method named after a property to decide whether to
    /// write it. Because this class is not OptIn, this is what governs EditData.
    /// </summary>
    public bool ShouldSerializeEditData()
    {
      return ShouldSerializeEditData_;
    }

    public LegacyContract()
    {
      this.EditData = new EditData();
    }

    public bool DoesMatch(string filterExpression)
    {
      // Null or whitespace matches every contract. Otherwise the filter is split on single spaces,
      // and each term is tested against data, data extra data, metadata and user extra data.
      // AllTrue combines the per-term results. The null-tolerant helpers cope with a null Data,
      // Metadata or UserData, as in invalid contracts.
      return filterExpression.IsNullOrWhiteSpace() ||
             filterExpression.Split(' ')
               .Select(
                 exp =>
                   Data.SafeDoesMatch(exp)
                   || Data.DoesExtraDataMatch(exp)
                   || Metadata.SafeDoesMatch(exp)
                   || UserData.DoesExtraDataMatch(exp))
               .AllTrue();
    }

    public enum SerializationMode
    {
      EXCLUDE_EDIT_DATA,
      INLCUDE_EDIT_DATA
    }

    public string Serialize(SerializationMode mode)
    {
      bool wasEditDataSerializationDesired = this.ShouldSerializeEditData_;
      bool isEditDataSerializationDesired = mode == SerializationMode.INLCUDE_EDIT_DATA;

      // The first lambda sets the flag for the requested mode. The second puts back the value
      // captured before, so a caller's own setting survives the SerializeObject call.
      using (
        new Executor(
          () => { ShouldSerializeEditData_ = isEditDataSerializationDesired; },
          () => { ShouldSerializeEditData_ = wasEditDataSerializationDesired; }))
      {
        return JsonConvert.SerializeObject(this, Formatting.Indented);
      }
    }

    public static LegacyContract CreateInvalidContract(EditData editData)
    {
      G2Debug.AssertNotNull(editData);
      // Callers must pass edit data that already has at least one issue.
      G2Debug.Assert(!editData.IsValid);

      // Data and UserData stay null, and only the title shows that loading failed.
      return new LegacyContract
      {
        EditData = editData,
        Metadata = new Metadata
        {
          Title = Messages.READING_CONTRACT_FAILED
        }
      };
    }

    public static LegacyContract CreateEmptyContract(string scenePath, IEnumerable<ResourceID> additionalBricks)
    {
      G2Debug.AssertNoneNull(scenePath, additionalBricks);

      // Gets a new Guid and the local time. Bricks are stored through AsString, and objectives
      // start as an empty list.
      return new LegacyContract
      {
        Metadata = new Metadata
        {
          Id = Guid.NewGuid(),
          CreationTimestamp = DateTime.Now,
          ScenePath = scenePath,
        },
        Data = new Data
        {
          Objectives = new List<Objective>(),
          Bricks = additionalBricks.Select(b => b.AsString()).ToList(),
        },
      };
    }
    /// <summary>
    /// Create a contract name from the passed (first) contract's metadata.
    /// </summary>
    public static string FriendlyFileNameFrom(LegacyContract contract, string contractsFileExtension)
    {
      G2Debug.AssertNotNull(contract);
      G2Debug.AssertHasValue(contractsFileExtension);

      return FriendlyFileNameFrom(contract.Metadata, contractsFileExtension);
    }

    public static string FriendlyFileNameFrom(Metadata metadata, string contractsFileExtension)
    {
      G2Debug.AssertNotNull(metadata);
      G2Debug.AssertHasValue(contractsFileExtension);

      string[] uninterestingFolders = { "entity", "scene" };
      // Example: 'Src/Gamedata/Missions/alpha/beta/mission.entity' splits into Src, Gamedata,
      // Missions, alpha, beta, mission, entity.
      string[] allSceneParts = metadata.ScenePath.Split(SCENE_PATH_SEPARATORS);

      // Drops everything through the first 'Missions', then 'entity', 'scene' and repeated parts,
      // and keeps at most three: alpha, beta, mission. Without a 'Missions' part, no scene parts
      // remain.
      var sceneParts = allSceneParts
        .SkipWhile(part => string.Compare(part, "Missions", StringComparison.InvariantCultureIgnoreCase) != 0) // "[Src]/StolenContent/Gamedata/Missions/paris/hokkaido/.../mission.entity"
        .Skip(1)
        .Except(uninterestingFolders, StringComparer.InvariantCultureIgnoreCase)
        .Take(3);

      // A title 'Find the key' gives Find and the.
      var titleParts = metadata.Title.Split(SCENE_PATH_SEPARATORS).Take(2); // Take 2 parts of the title, drop the rest.

      string baseName = string.Join("_", sceneParts.Concat(titleParts));
      // With extension '.contract' this gives 'alpha_beta_mission_Find_the_<Id>.contract'.
      return string.Format("{0}_{1}{2}", baseName, metadata.Id, contractsFileExtension);
    }

    /// <summary>Writes a Contract to file.</summary>
    public static VoidResult WriteContractToFile(LegacyContract contract, string contractsFilePathAbsolute)
    {
      G2Debug.AssertNotNull(contract);
      G2Debug.AssertHasValue(contractsFilePathAbsolute);

      try
      {
        File.WriteAllText(contractsFilePathAbsolute, contract.Serialize(SerializationMode.EXCLUDE_EDIT_DATA));
        return Result.VoidSuccess();
      }
      catch (Exception ex)
      {
        // Any exception becomes a failed Result carrying the title, the path and the exception,
        // instead of propagating.
        return Result.Failure(Messages.WRITING_TO_FILE_FAILED, contract.Metadata.Title, contractsFilePathAbsolute, ex);
      }
    }

    public static LegacyContract DeserializeFile(string contractFilePathAbsolute)
    {
      EditData editData = new EditData(contractFilePathAbsolute);

      try
      {
        string fileContents = File.ReadAllText(contractFilePathAbsolute);

        var deserializationResult = DeserializeOne(fileContents);
        // A successful read can still carry issues, because DeserializeGeneric returns an object
        // despite errors it skipped. Such a contract is returned with IsValid false.
        editData.Issues = deserializationResult.Information;
        foreach (var issue in editData.Issues)
        {
          issue.ContractPath = contractFilePathAbsolute;
        }

        if (deserializationResult.HasSucceeded)
        {
          var contract = deserializationResult.Payload;
          contract.EditData = editData;
          return contract;
        }
        else
        {
          // If Json.NET gave no object and reported nothing, a generic issue is added so
          // CreateInvalidContract's non-empty-issues precondition holds.
          if (!editData.Issues.Any())
          {
            editData.Issues = EnumerableUtil.SingleValue(new ContractIssue(Messages.DESERIALIZATION_FROM_FILE_FAILED, contractFilePathAbsolute, "JSON.net error") { ContractPath = contractFilePathAbsolute });
          }
        }
      }
      catch (IOException ioException) // Happens every now and then when using Visual Studio - we deserialize while the user's saving the file.
      {
        editData.Issues = EnumerableUtil.SingleValue(new ContractIssue(Messages.DESERIALIZATION_IO_EXCEPTION, contractFilePathAbsolute, ioException) { ContractPath = contractFilePathAbsolute });
      }
      catch (Exception ex)
      {
        editData.Issues = EnumerableUtil.SingleValue(new ContractIssue(Messages.DESERIALIZATION_FROM_FILE_FAILED, contractFilePathAbsolute, ex) { ContractPath = contractFilePathAbsolute });
      }

      // Reached only on failure, and each failure branch has left at least one issue.
      return CreateInvalidContract(editData);
    }

    /// <summary>
    /// Deserialize the passed string that contains multiple serialized contract.
    /// </summary>
    public static Result<IEnumerable<LegacyContract>, IEnumerable<ContractIssue>> DeserializeMany(string contractString)
    {
      return DeserializeGeneric<IEnumerable<LegacyContract>>(contractString);
    }

    /// <summary>
    /// Deserialize the passed string that contains a single serialized contract.
    /// </summary>
    public static Result<LegacyContract, IEnumerable<ContractIssue>> DeserializeOne(string contractString)
    {
      return DeserializeGeneric<LegacyContract>(contractString);
    }

    /// <summary>
    /// The Error callback records each Json.NET error as a ContractIssue in the captured HashSet
    /// and marks it handled. Deserialization therefore continues past bad members instead of
    /// throwing.
    /// </summary>
    private static Result<T, IEnumerable<ContractIssue>> DeserializeGeneric<T>(string contractString)
    {
      // The error callback is passed to JSON.net, which deserializes multiple contracts in a single file.
      var issues = new HashSet<ContractIssue>();

      var settings = new JsonSerializerSettings
      {
        Converters = { new Newtonsoft.Json.Converters.VersionConverter() },
        Error = (sender, args) =>
        {
          var ex = args.ErrorContext.Error;
          string exMsg = ex.Message;
          string exInnerMsg = ex.InnerException != null ? ex.InnerException.Message : String.Empty;

          issues.Add(new ContractIssue(Messages.DESERIALIZATION_FAILED + "'{0}' - {1}", exMsg, exInnerMsg));

          args.ErrorContext.Handled = true;
        }
      };

      T contract = JsonConvert.DeserializeObject<T>(contractString, settings);

      // Only a null result counts as failure. A non-null object succeeds even when issues were
      // recorded.
      return contract == null
        ? Result.Failure((IEnumerable<ContractIssue>)issues)
        : Result.Success(contract, (IEnumerable<ContractIssue>)issues);
    }
  }
}
