/*
 * Routes every check to one assertion path: each helper reduces to a bool and a message, and only
 * a false condition invokes the shared static assertAction. By default that action breaks into an
 * attached debugger and otherwise does nothing, so execution continues past a failed check.
 * SetAssertAction replaces the action process-wide and ResetAssertAction restores the default.
 * Fail, Require and Ensure are Assert under other names, with Fail always passing false.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;


namespace RENNOTIX.Tools.Base
{
    public static class G2Debug
    {
        [StringFormatMethod("format"), AssertionMethod, DebuggerHidden]
        public static void Assert( [AssertionCondition( AssertionConditionType.IS_TRUE )] bool condition, string format, params object[] args )
        {
            // string.Format runs only when the condition is false, so passing arguments costs
            // nothing on success.
            if (!condition)
            {
                assertAction( string.Format( format, args ) );
            }
        }

        [AssertionMethod, DebuggerHidden]
        public static void Assert( [AssertionCondition( AssertionConditionType.IS_TRUE )] bool condition )
        {
            // Passes an empty message to the two-argument overload, so a failed check reports no
            // text.
            Assert( condition, string.Empty );
        }

        [AssertionMethod, DebuggerHidden]
        public static void Assert( [AssertionCondition( AssertionConditionType.IS_TRUE )] bool condition, string message )
        {
            if (!condition)
            {
                assertAction( message );
            }
        }

        [StringFormatMethod("format"), DebuggerHidden, TerminatesProgram]
        public static void Fail( string format, params object[] args )
        {
            // The message is formatted here and handed to the message overload, so braces left in
            // the result are not formatted again.
            Assert( false, string.Format( format, args ) );
        }

        [DebuggerHidden, TerminatesProgram]
        public static void Fail( string message )
        {
            Assert( false, message );
        }

        [AssertionMethod, DebuggerHidden]
        public static void Require( [AssertionCondition( AssertionConditionType.IS_TRUE )] bool preCondition, string message )
        {
            Assert( preCondition, message );
        }

        [AssertionMethod, DebuggerHidden]
        public static void Require( [AssertionCondition( AssertionConditionType.IS_TRUE )] bool preCondition )
        {
            Assert( preCondition, string.Empty );
        }

        [AssertionMethod, DebuggerHidden]
        public static void Ensure( [AssertionCondition( AssertionConditionType.IS_TRUE )] bool postCondition, string message )
        {
            Assert( postCondition, message );
        }

        [AssertionMethod, DebuggerHidden]
        public static void Ensure( [AssertionCondition( AssertionConditionType.IS_TRUE )] bool postCondition )
        {
            Assert( postCondition, string.Empty );
        }


        [AssertionMethod, DebuggerHidden]
        public static void AssertHasValue( [AssertionCondition( AssertionConditionType.IS_NOT_NULL )] params string[] input )
        {
            // Fails when any element is null or empty; an empty array passes because Any finds
            // nothing.
            Assert( !input.Any( string.IsNullOrEmpty ) );
        }

        [AssertionMethod, DebuggerHidden]
        public static void AssertNotNull( [AssertionCondition( AssertionConditionType.IS_NOT_NULL )] object input )
        {
            Assert( input != null );
        }

        [AssertionMethod, DebuggerHidden]
        public static void AssertNoneNull( [AssertionCondition( AssertionConditionType.IS_NOT_NULL )] params object[] input )
        {
            Assert( input != null );

            // Each null element triggers its own call to the action.
            foreach ( var i in input )
            {
                Assert( i != null );
            }
        }

        [AssertionMethod, DebuggerHidden]
        public static void AssertNotNull( [AssertionCondition( AssertionConditionType.IS_NOT_NULL )] object input, string format, params object[] args )
        {
            Assert( input != null, format, args );
        }

        [AssertionMethod, DebuggerHidden]
        public static void AssertNotEmpty<T>( [AssertionCondition( AssertionConditionType.IS_NOT_NULL )] IEnumerable<T> input )
        {
            Assert( input != null );
            Assert( input.Any() );
        }

        [AssertionMethod, DebuggerHidden]
        public static void AssertNotEmpty<T>( [AssertionCondition( AssertionConditionType.IS_NOT_NULL )] IEnumerable<T> input, string format, params object[] args )
        {
            Assert( input != null, format, args );
            // Both checks share the caller's message, so the action cannot tell a null sequence
            // from an empty one.
            Assert( input.Any(), format, args );
        }

        /// <summary>
        /// Conditional removes the calls, including evaluation of their arguments, unless DEBUG is
        /// defined; the body does nothing.
        /// </summary>
        [Conditional( "DEBUG" ), DebuggerHidden]
        public static void UnreferencedParams( params object[] arg )
        {

        }

        [StringFormatMethod("format")]
        public static void WriteLine( string format, params object[] args )
        {

        }

        [DebuggerHidden]
        private static void DefaultAssertAction( string message )
        {
            // Without an attached debugger a failed assertion has no effect.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Shared by all threads and callers; replacing it changes how every later failed check
        /// behaves.
        /// </summary>
        private static AssertAction assertAction = DefaultAssertAction;

        public delegate void AssertAction( string message );

        public static void SetAssertAction( AssertAction newAssertAction )
        {
            // A null action is ignored and the current one is kept; ResetAssertAction returns to
            // the default.
            if (newAssertAction != null)
            {
                assertAction = newAssertAction;
            }
        }

        public static void ResetAssertAction()
        {
            assertAction = DefaultAssertAction;
        }
    }
}
