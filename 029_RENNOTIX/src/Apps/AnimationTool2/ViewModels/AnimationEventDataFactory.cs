/*
 * Supplies property-grid rows: for an event view model it lists event ID, start frame, duration in
 * frames only when the event has a duration, then one row per property definition of the event's
 * type. Other objects fall back to the base factory's type-descriptor behaviour.
 */
using ActiproSoftware.Windows.Controls.PropertyGrid.Primitives;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
	public class AnimationEventDataFactory : TypeDescriptorFactory
	{
		protected override IList<IPropertyDataAccessor> GetProperties(object value, DataFactoryOptions options)
		{
			// We need our custom properties that merge base type descriptor values
			// with animation event specific properties here.
			if (value is AnimationEventViewModel evm)
			{
				var propertyList = new List<IPropertyDataAccessor>();

				var td = TypeDescriptor.GetProperties(evm);

				// Find with ignoreCase false needs the exact property name, which the nameof
				// operands keep in step with the view model.
				propertyList.Add(CreatePropertyDataAccessor(null, evm, td.Find(nameof(AnimationEventViewModel.EventId), false)));
				propertyList.Add(CreatePropertyDataAccessor(null, evm, td.Find(nameof(AnimationEventViewModel.StartFrame), false)));
				if (evm.HasDuration)
				{
					propertyList.Add(CreatePropertyDataAccessor(null, evm, td.Find(nameof(AnimationEventViewModel.DurationFrames), false)));
                }

				// Now build the rest off the model.
				foreach (var pd in evm.Model.EventType.PropertyDefinitions)
				{
					propertyList.Add(new AnimationPropertyDataAccessor(evm, evm.Model.Properties, pd));
				}

				return propertyList;
			}
			else
			{
				return base.GetProperties(value, options);
			}
		}

		/// <summary>
		/// Merged accessors are built as the animation-specific merged type instead of the base
		/// one.
		/// </summary>
		protected override IPropertyDataAccessor CreateMergedPropertyDataAccessor(IPropertyDataAccessor parent, IList<IPropertyDataAccessor> propertyDataAccessors)
		{
			return new MergedAnimationPropertyDataAccessor(parent, propertyDataAccessors);
		}
	}
}
