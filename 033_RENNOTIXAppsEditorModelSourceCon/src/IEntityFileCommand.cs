/*
 * Defines a contract through which a command lists the entity files it expects to touch.
 */
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;
using RENNOTIX.Base.SourceControl;

namespace RENNOTIX.Apps.Editor.Model.SourceControl
{
    public interface IEntityFileCommand
    {
        IEnumerable<EntityFile> GetEntityFilesToBeTouched();
    }
}
