/*
 * Common driver for the animation packers. PackResource sets up a resource header and per-call
 * state, calls the subclass's OnPackResource for the payload, and writes the header and then the
 * payload into the target. Subclasses use the protected properties and AddReferencedResource only
 * while OnPackResource runs; header and context are cleared afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Windows;
using RENNOTIX.ComponentModel.Composition;

namespace RENNOTIX.Animation.Packers
{
    public abstract class PackerBase : IResourcePacker
    {
        public PackerBase(String resourceType)
        {
            _resourceType = resourceType;
        }


        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            byte[] data;
            
            try
            {
                // The 't' option is required; a missing key makes the dictionary indexer throw
                // before anything is packed.
                platform = options["t"];
                // Little endian unless a 'bigendian' key exists, whatever its value.
                bool littleEndian = !options.ContainsKey("bigendian");

                this.context = context;
                header = new ResourceHeader(_resourceType, platform);

                // Null means failure: nothing is written and false is returned.
                data = OnPackResource(source, target);
                if (data != null)
                {
                    // DataSize must be set before the header is written ahead of the data.
                    header.DataSize = data.Length;

                    using (Stream stream = Singleton<ResourceDatabase>.Instance.CreateResource(target))
                    {
                        header.WriteToStream(stream, littleEndian);
                        stream.Write(data, 0, data.Length);
                        stream.Flush();
                    }
                }
            }
            finally
            {
                // Cleared even when OnPackResource throws, while platform is kept; these fields
                // hold the state of one call at a time.
                header = null;
                context = null;
            }

            return (data != null);
        }

        abstract protected Byte[] OnPackResource(ResourceID source, ResourceID target);

        protected ResourceHeader ResourceHeader
        {
            get { return header ; }
        }

        protected IResourcePackerContext PackerContext
        {
            get { return context; }
        }

        protected string Platform
        {
            get { return platform; }
        }

        protected void AddReferencedResource(ResourceID referenced)
        {
            header.AddReferencedResource(referenced);
        }

        protected void AddReferencedResource(ResourceID referenced, ResourceHeader.EResourceReferenceFlags flags)
        {
            header.AddReferencedResource(referenced, flags);
        }

        String _resourceType;
        ResourceHeader header;
        string platform;
        IResourcePackerContext context;
    }
}
