/*
 * Deletes a property element from scene XML when the element holds no text, and otherwise leaves
 * it unchanged.
 */
using System.Xml;

using RENNOTIX.Tools.Repository;

using RENNOTIX.Tools.TypeSystem;

using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Tools.EntityModel
{
    class SceneUpgraderUtil_RemoveEmptyProperty : SceneUpgraderUtil_Property
    {

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneUpgraderUtil_RemoveEmptyProperty" /> class.
        /// </summary>
        public SceneUpgraderUtil_RemoveEmptyProperty(string sEntityType, string sPropertyName)
            : base(sEntityType, sPropertyName)
        {
        }

        #endregion


        #region SceneUpgraderUtil_Property Implementation

        protected override void OnUpgrade(XmlElement propertyNode)
        {
            // InnerText joins the text of all descendants, so an element whose child elements
            // carry text is kept.
            if (EnumerableUtil.IsNullOrEmpty(propertyNode.InnerText)
                || StringUtil.IsNullOrWhiteSpace(propertyNode.InnerText))
            {
                // The element must still have a parent, or this call throws a
                // NullReferenceException.
                propertyNode.ParentNode.RemoveChild(propertyNode);
            }
            
        }

        #endregion


    }
}
