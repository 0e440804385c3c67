using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace JetBrains.Annotations
{
  /// <summary>
  /// Indicates that the marked method builds string by format pattern and (optional) arguments.
  /// Parameter, which contains format string, should be given in constructor. The format string
  /// should be in <see cref="string.Format(IFormatProvider,string,object[])"/>-like form
  /// </summary>
  /// <example><code>
  /// [StringFormatMethod("message")]
  /// public void ShowError(string message, params object[] args) { /* do something */ }
  /// public void Foo() { 
  ///   ShowError("Failed: {0}"); // Warning: Non-existing argument in format string
  /// }
  /// </code></example>
  [AttributeUsage(
    AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false)]
  public sealed class StringFormatMethodAttribute : Attribute
  {
    /// <summary>
    /// The name must match the format parameter of the marked method, or the analyzer cannot check
    /// the format arguments.
    /// </summary>
    public StringFormatMethodAttribute(string formatParameterName)
    {
      FormatParameterName = formatParameterName;
    }

    public string FormatParameterName { get; private set; }
  }

  /// <summary>
  /// Indicates that the function argument should be string literal and match one
  /// of the parameters of the caller function. For example, ReSharper annotates
  /// the parameter of <see cref="ArgumentNullException"/>.
  /// </summary>
  /// <example><code>
  /// public void Foo(string param) {
  ///   if (param == null) throw new ArgumentNullException("par"); // Warning: Cannot resolve symbol
  /// }
  /// </code></example>
  [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
  public sealed class InvokerParameterNameAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the marked method is assertion method, i.e. it halts the control flow if
  /// one of the conditions is satisfied. To set the condition, mark one of the parameters with
  /// <see cref="AssertionConditionAttribute"/> attribute.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
  public sealed class AssertionMethodAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates the condition parameter of the assertion method. The method itself should be
  /// marked by <see cref="AssertionMethodAttribute"/> attribute. The mandatory argument of
  /// the attribute is the assertion type.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
  public sealed class AssertionConditionAttribute : Attribute
  {
    /// <summary>
    /// The condition type tells the analyzer which argument value lets execution continue past the
    /// assertion method.
    /// </summary>
    public AssertionConditionAttribute(AssertionConditionType conditionType)
    {
      this.ConditionType = conditionType;
    }

    public AssertionConditionType ConditionType { get; private set; }
  }

  /// <summary>
  /// Specifies assertion type. If the assertion method argument satisfies the condition,
  /// then the execution continues. Otherwise, execution is assumed to be halted.
  /// </summary>
  public enum AssertionConditionType
  {
    /// <summary>
    /// Explicit values keep the numbering fixed if members are reordered or added.
    /// </summary>
    IS_TRUE = 0,
    IS_FALSE = 1,
    IS_NULL = 2,
    IS_NOT_NULL = 3,
  }

  /// <summary>
  /// Indicates that the marked method unconditionally terminates control flow execution.
  /// For example, it could unconditionally throw exception.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
  public sealed class TerminatesProgramAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the marked symbol is localizable, e.g. contains
  /// localizable string.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple=false)]
  public sealed class LocalizationRequiredAttribute : Attribute
  {
    public LocalizationRequiredAttribute(bool required)
    {
      Required = required;
    }

    public bool Required { get; set; }

    /// <summary>
    /// Equality depends only on Required, so two attributes with the same flag compare equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      LocalizationRequiredAttribute attribute = obj as LocalizationRequiredAttribute;
      return attribute != null && attribute.Required == Required;
    }

    public override int GetHashCode()
    {
      // The hash comes from the base attribute, not Required, so equal instances may hash
      // differently.
      return base.GetHashCode();
    }
  }

  /// <summary>
  /// Indicates that base type of the attribute class should be required for the attribute target.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  [BaseTypeRequired(typeof(Attribute))]
  public sealed class BaseTypeRequiredAttribute : Attribute
  {
    /// <summary>
    /// The types listed here must be base types of any class carrying the marked attribute.
    /// </summary>
    public BaseTypeRequiredAttribute(params Type[] baseTypes)
    {
      this.baseTypes = baseTypes;
    }

    public IEnumerable<Type> BaseTypes
    {
      get { return baseTypes; }
    }

    private readonly Type[] baseTypes;
  }
}
