using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility.SpecialTypes
{
	/// <summary>
	/// Tells whether a wrapper holds trait information for one instance or for several.
	/// </summary>
	public enum WrappingType
	{
		/// <summary>
		/// The wrapper can contain trait information, but only for a single instance.
		/// </summary>
		SingleInstance,

		/// <summary>
		/// The wrapper can contain trait information for multiple instances.
		/// </summary>
		MultiInstance
	}

	/// <summary>
	/// This interface describes a special resource type that has runtime class, entity, binders and entity factory.
	/// Since this interface will be instantiated by reflection, it should not have any members or properties beside the ones required to successfully get special type info.
	/// </summary>
	public interface ISpecialTypeUtil
	{
		/// <returns>If the resource is of the same type as this special type.</returns>
		bool IsOfType( ResourceID resourceID );

		/// <returns>The original resource if it is not of the same type as this special type. Otherwise, the base resource of the composite.</returns>
		ResourceID RemoveEntitySelectorParameters( ResourceID resourceID, Func<ResourceID, ResourceID> genericFunc );
		/// <returns>The original resource if it is not of the same type as this special type. Otherwise, the base resource of the composite's wrapped resource.</returns>
		ResourceID RemoveAllEntitySelectorParameters( ResourceID resourceID, Func<ResourceID, ResourceID> genericFunc );
		/// <returns>The original resource if the resource type does not make sense for looking at the target resource. Otherwise, the base resource of the resource composite.</returns>
		ResourceID GetBaseTypeResource( ResourceID resourceID );
		/// <returns>The original resource if the resource type does not make sense for get the runtime type. Otherwise, the resource type at runtime.</returns>
		ResourceID GetRuntimeType( ResourceID resourceID );

		/// <returns>Uninitialized if resource type does not make sense for looking at the target resource.</returns>
		object CreateSelectorUtil( ResourceID resourceID, params object[] param );
		/// <returns>Invalid initialized if this object can't read the data.</returns>
		IEnumerable<object> CreateEditorFactories();
		/// <returns>Uninitialized if resource type does not make sense for looking at the target resource.</returns>
		object CreateEntityBinder( ResourceID resourceID, params object[] param );
	}

	/// <summary>
	/// A factory object of a special type util.
	/// An instance of this interface should be have an explicit parameterless constructor.
	/// </summary>
	public interface ISpecialTypeUtilFactory
	{
		/// <summary>
		/// Called on an instance built with the parameterless constructor; each returned util
		/// handles one special type.
		/// </summary>
		IEnumerable<ISpecialTypeUtil> CreateTypes();
	}

	/// <summary>
	/// A special type that wraps another entity and names the properties holding the wrapped
	/// resource and its data.
	/// </summary>
	public interface IWrappedEntitySpecialTypeUtil : ISpecialTypeUtil
	{
		/// <param name="runtimeType">DO NOT use runtimeResource to decide the output's runtime resource. Use runtimeResource == targetID ? runtimeType : runtimeResource.</param>
		ResourceID GetWrappedRuntimeResourceType( ResourceID runtimeType, ResourceID targetID );
		/// <summary>
		/// Returns the name of the property editor factory used for the given resource.
		/// </summary>
		string GetPropertyEditorFactoryName( ResourceID resourceID );
		/// <summary>
		/// Tells whether the wrapper for the given resource holds one instance or several.
		/// </summary>
		WrappingType GetWrappingType( ResourceID resourceID );

		string DataAttributePropertyName { get; }
		string WrappedResourcePropertyName { get; }
		string WrappedResourceDataPropertyName { get; }
	}
}
