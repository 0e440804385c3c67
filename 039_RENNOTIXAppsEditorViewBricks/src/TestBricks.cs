/*
 * Plain data holders whose property names match those of BrickViewModel. Counts are settable
 * strings, the reference lists are settable sequences, and nothing is computed except the resource
 * ID text.
 */
using System.Collections.Generic;

namespace RENNOTIX.Apps.Editor.View.Bricks
{
    public class TestBricks : List<TestBrickViewModel>
    {
        public TestBricks()
        {
        }
    }

    public class TestBrickViewModel
    {
        /// <summary>
        /// The defaults describe a valid, read-only brick that has back references.
        /// </summary>
        public TestBrickViewModel()
        {
            IsValidReference = true;
            ReferenceTooltipText = "Tooltip text";
            IsReadOnly = true;
            HasBackReferences = true;
        }

        public string Name { get; set; }

        public string ResourceIDString {
            get { return "assembly://" + Name; }
        }

        public bool IsReadOnly { get; set; }

        public bool HasBackReferences { get; set; }
        
        public IEnumerable<TestBrickViewModel> Referenced { get; set; }
        
        public IEnumerable<TestBrickViewModel> BackReferenced { get; set; }

        public string EntityCount { get; set; }

        public string ReferenceCount { get; set; }

        public string BackReferenceCount { get; set; }

        public string PropertyOverridesCount { get; set; }

        public string OverrideDeletesCount { get; set; }

        public bool IsValidReference { get; set; }

        public string InvalidReferenceReason { get; set; }

        public string ReferenceTooltipText { get; set; }
    }
}
