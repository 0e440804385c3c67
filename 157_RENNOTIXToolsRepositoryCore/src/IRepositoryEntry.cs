/*
 * Marks repository entries and tags each as a template or a record.
 */
using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Repository.Core
{
    public enum EntryType
    {
        TEMPLATE, RECORD
    }
    public interface IRepositoryEntry
    {
        EntryType Type { get; }
    }
}
