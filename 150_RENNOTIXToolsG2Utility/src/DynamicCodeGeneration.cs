/*
 * Builds field accessors at runtime. Each constructor emits IL into a DynamicMethod for one
 * FieldInfo and wraps it in a delegate that works only on boxed objects. FieldGetter reads a field
 * and boxes value-type results. FieldSetter unboxes the new value and stores it. Callers pass and
 * receive plain objects, so they must cast the results themselves.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace RENNOTIX.Tools.G2Utility
{
	public static class DynamicCodeGeneration
	{
		public delegate Object FieldGetterDelegate( Object source );
		public delegate void FieldSetterDelegate( Object destination, Object fieldValue );

		public delegate Object ObjectCreatorNoArgsDelegate();
		public delegate Object ObjectCreator1ArgDelegate( Object arg0 );

		public class FieldGetter
		{
			public readonly FieldGetterDelegate GetValue;
			private readonly DynamicMethod dynamicMethod;


			/// <summary>
			/// Builds a getter that takes the owning object as object and returns the field value
			/// as object. The DynamicMethod is owned by the declaring type and skips visibility
			/// checks, which lets it read private fields.
			/// </summary>
			public FieldGetter( FieldInfo fieldInfo )
			{
				dynamicMethod = new DynamicMethod(
						fieldInfo.DeclaringType.Name + "_dynamicget_" + fieldInfo.Name,
						typeof( Object ),
						new Type[] { typeof( Object ) },
						fieldInfo.DeclaringType,
						true );

				ILGenerator generator = dynamicMethod.GetILGenerator();
				// For a field declared on an enum, the field itself is not read. The passed enum
				// value is unboxed and reboxed as its underlying integer type, so a boxed enum
				// over int comes back as a boxed int.
				if( fieldInfo.DeclaringType.IsEnum )
				{
					generator.Emit( OpCodes.Ldarg_0 );
					generator.Emit( OpCodes.Unbox_Any, fieldInfo.DeclaringType );
					generator.Emit( OpCodes.Box, Enum.GetUnderlyingType( fieldInfo.DeclaringType ) );
					generator.Emit( OpCodes.Ret );
				}
				else
				{
					generator.Emit( OpCodes.Ldarg_0 );
					// A struct instance arrives boxed, so it is unboxed to a value before the
					// field load; reference instances are used as they are.
					if( fieldInfo.DeclaringType.IsValueType )
						generator.Emit( OpCodes.Unbox_Any, fieldInfo.DeclaringType );
					generator.Emit( OpCodes.Ldfld, fieldInfo );
					// A value-type field result must be boxed to fit the object return type; for
					// example, an int field holding 5 returns a boxed 5.
					if( fieldInfo.FieldType.IsValueType )
						generator.Emit( OpCodes.Box, fieldInfo.FieldType );
					generator.Emit( OpCodes.Ret );
				}

				generator.Emit( OpCodes.Ldarg_0 );
				if( fieldInfo.DeclaringType.IsValueType )
					generator.Emit( OpCodes.Unbox_Any, fieldInfo.DeclaringType );
				generator.Emit( OpCodes.Ldfld, fieldInfo );
				if( fieldInfo.FieldType.IsValueType )
					generator.Emit( OpCodes.Box, fieldInfo.FieldType );
				generator.Emit( OpCodes.Ret );

				GetValue = (FieldGetterDelegate)dynamicMethod.CreateDelegate( typeof( FieldGetterDelegate ) );
			}
		}

		public class FieldSetter
		{
			public readonly FieldSetterDelegate SetValue;
			private readonly DynamicMethod dynamicMethod;


			/// <summary>
			/// Builds a setter that takes the target object and the new value, both typed as
			/// object.
			/// </summary>
			public FieldSetter( FieldInfo fieldInfo )
			{
				dynamicMethod = new DynamicMethod(
					fieldInfo.DeclaringType.Name + "_dynamicset_" + fieldInfo.Name,
					typeof( void ),
					new Type[] { typeof( Object ), typeof( Object ) },
					fieldInfo.DeclaringType,
					true );

				ILGenerator generator = dynamicMethod.GetILGenerator();
				// The store goes through the address inside the box, so a struct target is changed
				// within the very box passed in. The caller must read the result from that box,
				// not from a copy unboxed earlier.
				generator.Emit( OpCodes.Ldarg_0 );
				if( fieldInfo.DeclaringType.IsValueType )
				{
					// Addresses the boxed value's data.
					generator.Emit( OpCodes.Unbox, fieldInfo.DeclaringType );
				}
				generator.Emit( OpCodes.Ldarg_1 );
				// A value-type new value is unboxed to the field type. A box holding any other
				// type makes the call throw InvalidCastException, and null throws
				// NullReferenceException.
				if( fieldInfo.FieldType.IsValueType )
					generator.Emit( OpCodes.Unbox_Any, fieldInfo.FieldType );
				generator.Emit( OpCodes.Stfld, fieldInfo );
				generator.Emit( OpCodes.Ret );

				SetValue = (FieldSetterDelegate)dynamicMethod.CreateDelegate( typeof( FieldSetterDelegate ) );
			}
		}
	}
}
