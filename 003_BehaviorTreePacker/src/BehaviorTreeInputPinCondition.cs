/*
 * Serializable value holding the name of a behavior tree input pin condition, compared and hashed
 * by that name alone, so two null names count as equal.
 */
using System;
using RENNOTIX.Tools.G2Utility;

namespace BehaviorTreePacker
{
  using SString = System.String;

  [Serializable]
  [G2Type("SBehaviorTreeInputPinCondition")]
  struct BehaviorTreeInputPinCondition
  {
    public SString m_sName;

    public static bool operator ==(BehaviorTreeInputPinCondition a, BehaviorTreeInputPinCondition b)
    {
      return a.m_sName == b.m_sName;
    }
    public static bool operator !=(BehaviorTreeInputPinCondition a, BehaviorTreeInputPinCondition b)
    {
      return !(a == b);
    }
    public override int GetHashCode()
    {
      return m_sName != null ? m_sName.GetHashCode() : 0;
    }
    public override bool Equals(object other)
    {
      // The is check rejects null and other types before the unboxing cast, so Equals returns
      // false instead of throwing.
      return other is BehaviorTreeInputPinCondition && this == (BehaviorTreeInputPinCondition)other;
    }
  }
}
