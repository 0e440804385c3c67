/*
 * Builds entity type resources for a trigger switch from plain text. The console entry point takes
 * a source and target resource ID plus an optional third argument, and runs
 * TriggerSwitchInfoPacker. That packer loads a base entity type, adds one output pin for each
 * non-blank trimmed line of the source, and serializes the result to the target.
 * TriggerSwitchTypePacker instead writes a scene file holding a single template that references
 * the trigger switch entity type, taking its version from the "t" option and its byte order from
 * the presence of a "bigendian" key. Main shuts the resource database down in a finally block, so
 * it runs whether packing succeeds or throws.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;

using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.G2Utility;

namespace TriggerSwitchInfoPacker
{

internal class Program
{
    private static int Main(string[] args)
    {
        try
        {
            G2Application application = new G2Application(args, "Code-Audio", true);
            Thread.CurrentThread.Name = "TriggerSwitchInfoPacker Main Thread";
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            RemoteCallManager.SetMainDispatcher(new ManualDispatcher(Thread.CurrentThread));

            // Little-endian unless a third argument equals "-bigendian" ignoring case, so "src dst
            // -BigEndian" selects big-endian and two arguments select little-endian.
            bool littleEndian = (application.Args.Length <= 2) || application.Args[2].ToLower() != "-bigendian";

            TriggerSwitchInfoPacker packer = new TriggerSwitchInfoPacker();
            var options = new Dictionary<string, string>();

            if (!littleEndian)
            {
                // Only the presence of the key is checked downstream; its value is left empty.
                options["bigendian"] = String.Empty;
            }

            packer.PackResource(new ConsoleResourcePackerContext(), new ResourceID(application.Args[0]), new ResourceID(application.Args[1]), options);
        }
        catch (IOException e)
        {
            Console.WriteLine("{0}", e.Message);
            // Only IOException becomes exit code 1 with its message printed; any other exception
            // propagates after the finally block runs.
            return 1;
        }
        finally
        {
            ResourceDatabase.Shutdown();
        }

        return 0;
    }
}

public class TriggerSwitchInfoPacker : IResourcePacker
{
    public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
    {
        // Load the pc_entitytypeinfo
        EntityType entityType = PackerUtility.LoadEntityType(new ResourceID("[modules:/runtime.testlogic.moduleinfo?ZTriggerSwitchEntity.class].pc_entitytypeinfo"));

        // Runtime type and blueprint are the entitytype and entityblueprint resources of the same
        // class as the loaded type info.
        entityType.RuntimeType = new ResourceID("[modules:/runtime.testlogic.moduleinfo?ZTriggerSwitchEntity.class].entitytype");
        entityType.RuntimeBlueprint = new ResourceID("[modules:/runtime.testlogic.moduleinfo?ZTriggerSwitchEntity.class].entityblueprint");

        using (StreamReader reader = new StreamReader(Singleton<ResourceDatabase>.Instance.LoadResource(source, 100)))
        {
            string s;
            // ctr advances only on non-blank lines, so lines "a", "", "b" give pins built from
            // "Value 0" with "a" and "Value 1" with "b", with no gap in numbering.
            int ctr = 0;
            // read the file to get the custom pin information
            while ((s = reader.ReadLine()) != null)
            {
                s = s.Trim();
                if (s.Length > 0)
                {
                    PinInfo pinInfo = new PinInfo("Value " + ctr, s, new ResourceID("[modules:/base.moduleinfo?void.class].pc_typeinfo"), String.Format("Triggers when the index {0} is sent to the input pin", ctr));
                    entityType.OutputPinInfos.Add(pinInfo);
                    ctr++;
                }
            }
        }

        using (Stream output = Singleton<ResourceDatabase>.Instance.CreateResource(target))
        {
            EntityType.Serialize(output, entityType);
        }

        return true;
    }
}

internal class TriggerSwitchTypePacker : IResourcePacker
{
    public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
    {
        // The Dictionary indexer throws KeyNotFoundException if no "t" option was given.
        string version = options["t"];
        bool littleEndian = !options.ContainsKey("bigendian");

        EntitySceneFile sceneFile = new EntitySceneFile();
        EntityTemplate template = new EntityTemplate();

        // Have to do this as it requires an entityTypeResourceIndex otherwise
        var resourceHeader = new ResourceHeader("TEMP", version);
        ResourceID linkSource = new ResourceID("modules:/runtime.testlogic.moduleinfo?ZTriggerSwitchEntity.class").CreateDerivedResourceID("entitytype", "", version);

        // The flag is int.MinValue cast unchecked, which sets only the top bit; the returned
        // reference index is what links the template to the entity type.
        template.entityTypeResourceIndex = resourceHeader.AddReferencedResource(linkSource, unchecked((ResourceHeader.EResourceReferenceFlags)int.MinValue));
        template.entityName = String.Empty;

        sceneFile.entityTemplates.Add(template);
        // Index 0 is the single template added just above.
        sceneFile.rootEntityIndex = 0;

        TemplateEntityTypePackerInstance.WriteSceneFileResource(sceneFile, target, version, littleEndian, resourceHeader, context);

        return true;
    }
}
}
