/*
 * Serializable, G2Type-registered records of a behavior tree evaluation: a log pairs a list of
 * tree resource IDs with a list of entries, each holding a tree index, condition offset and
 * boolean result.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.AIDebugger
{
    [ G2Type( "SBehaviorTreeEvaluationLog" ) ]
    [ Serializable ]
    public struct SBehaviorTreeEvaluationLog
    {
        public List< ResourceID > m_BehaviorTrees;
        public List< SBehaviorTreeEvaluationLogEntry > m_Entries;
    }

    [ G2Type( "SBehaviorTreeEvaluationLogEntry" ) ]
    [ Serializable ]
    public struct SBehaviorTreeEvaluationLogEntry
    {
        public uint           m_nBehaviorTreeIndex;
        public uint           m_nConditionOffset;
        public bool           m_bResult; 
    }
}
