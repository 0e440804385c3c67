/*
 * Serializable value naming a behavior tree entity with a list flag; == and Equals treat two
 * references as equal only when the flag and the name both match.
 */
using System;
using RENNOTIX.Tools.G2Utility;

namespace BehaviorTreePacker
{
  using SString = System.String;

  [Serializable]
  [G2Type("SBehaviorTreeEntityReference")]
  struct BehaviorTreeEntityReference
  {
    public bool m_bList;
    public SString m_sName;

    public static bool operator ==(BehaviorTreeEntityReference a, BehaviorTreeEntityReference b)
    {
      return a.m_bList == b.m_bList && a.m_sName == b.m_sName;
    }
    public static bool operator !=(BehaviorTreeEntityReference a, BehaviorTreeEntityReference b)
    {
      return !(a == b);
    }
    public override int GetHashCode()
    {
      // Hashes the name alone, so a null name gives 0 and references that differ only in m_bList
      // share a hash.
      return m_sName != null ? m_sName.GetHashCode() : 0;
    }
    public override bool Equals(object other)
    {
      return other is BehaviorTreeEntityReference && this == (BehaviorTreeEntityReference)other;
    }
  }
}
