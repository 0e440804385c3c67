/*
 * Models operation outcomes as structs that carry success, an optional payload and information,
 * all built on Result<T_PAYLOAD, T_INFORMATION>: Result<T>, VoidResult and VoidResult<T> each wrap
 * one, with DeferredString or bool filling the unused slots. The static Result class creates them.
 * ErrorResult and ErrorResult<T> carry only failure information and convert implicitly into the
 * matching result types, so a failure can be returned from a method of any payload type. Successes
 * without text share the SUCCESS instance, which ContainsResultInformation recognizes by
 * reference. Reading Payload of a failure is reported as misuse.
 */
using System;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;


namespace RENNOTIX.Tools.Base
{
    public static class Result
    {
        /// <summary>
        /// Gives default(T_PAYLOAD) for a failure instead of going through the Payload guard, so
        /// callers can read it without checking first.
        /// </summary>
        public static T_PAYLOAD Retrieve<T_PAYLOAD>( Result<T_PAYLOAD> result )
        {
            if (result.HasFailed)
            {
                return default( T_PAYLOAD );
            }
            return result.Payload;
        }

        public static Result<T_PAYLOAD> Success<T_PAYLOAD>( T_PAYLOAD payload )
        {
            // A null payload is reported through G2Debug, but the result is still built as a
            // success carrying the shared SUCCESS information.
            G2Debug.AssertNotNull( payload );
            return new Result<T_PAYLOAD>( true, payload, SUCCESS );
        }

        public static Result<T_PAYLOAD> Success<T_PAYLOAD>( T_PAYLOAD payload, string informationFormat, params object[] args )
        {
            // Payload and format are both checked for null as one params array.
            G2Debug.AssertNoneNull( payload, informationFormat );
            return Success( payload, DeferredString.Format( informationFormat, args ) );
        }

        public static Result<T_PAYLOAD> Success<T_PAYLOAD>( T_PAYLOAD payload, string informationFormat )
        {
            G2Debug.AssertNoneNull( payload, informationFormat );
            return Success( payload, DeferredString.Format( informationFormat ) );
        }

        public static Result<T_PAYLOAD> Success<T_PAYLOAD>( T_PAYLOAD payload, DeferredString information )
        {
            G2Debug.AssertNoneNull( payload, information );
            return new Result<T_PAYLOAD>( true, payload, information );
        }

        public static Result<T_PAYLOAD, T_INFORMATION> Success<T_PAYLOAD, T_INFORMATION>( T_PAYLOAD payload )
        {
            // Stores default(T_INFORMATION) and does not check the payload for null, unlike the
            // single-type Success overloads.
            return new Result<T_PAYLOAD, T_INFORMATION>( true, payload, default( T_INFORMATION ) );
        }

        public static Result<T_PAYLOAD, T_INFORMATION> Success<T_PAYLOAD, T_INFORMATION>( T_PAYLOAD payload, T_INFORMATION information )
        {
            G2Debug.AssertNotNull( information );
            return new Result<T_PAYLOAD, T_INFORMATION>( true, payload, information );
        }

        public static VoidResult<T_INFORMATION> VoidSuccess<T_INFORMATION>()
        {
            // Information is default(T_INFORMATION); the VoidResult constructor then takes the
            // path without the null assertion.
            return new VoidResult<T_INFORMATION>( true, default( T_INFORMATION ) );
        }

        public static VoidResult<T_INFORMATION> VoidSuccess<T_INFORMATION>( T_INFORMATION information )
        {
            G2Debug.AssertNotNull( information );
            return new VoidResult<T_INFORMATION>( true, information );
        }

        public static VoidResult VoidSuccess()
        {
            // Uses the shared SUCCESS instance, so ContainsResultInformation returns false for it.
            return new VoidResult( true, SUCCESS );
        }

        public static VoidResult VoidSuccess( string informationFormat, params object[] args )
        {
            G2Debug.AssertNotNull( informationFormat );
            return VoidSuccess( DeferredString.Format( informationFormat, args ) );
        }

        public static VoidResult VoidSuccess( DeferredString information )
        {
            G2Debug.AssertNotNull( information );
            return new VoidResult( true, information );
        }

        public static ErrorResult Failure( string informationFormat, params object[] args )
        {
            G2Debug.AssertNotNull( informationFormat );
            // The information stays unformatted until it is first read.
            return new ErrorResult( DeferredString.Format( informationFormat, args ) );
        }

        public static ErrorResult Failure( DeferredString information )
        {
            G2Debug.AssertNotNull( information );
            return new ErrorResult( information );
        }

        public static ErrorResult<T_INFORMATION> Failure<T_INFORMATION>( T_INFORMATION information )
        {
            G2Debug.AssertNotNull( information );
            return new ErrorResult<T_INFORMATION>( information );
        }

        public static ErrorResult ConvertFailure( this VoidResult resultToConvert )
        {
            // Meant for failures only; the information is copied into an ErrorResult, which
            // converts to a result of another payload type, e.g. a failed Result<int> returned as
            // Result<string>.
            G2Debug.Require( resultToConvert.HasFailed );
            return Failure( resultToConvert.Information );
        }

        public static ErrorResult ConvertFailure<T_FROM>( this Result<T_FROM> resultToConvert )
        {
            G2Debug.Require( resultToConvert.HasFailed );
            return Failure( resultToConvert.Information );
        }

        public static ErrorResult<T_INFORMATION> ConvertFailure<T_FROM,T_INFORMATION>( this Result<T_FROM, T_INFORMATION> resultToConvert )
        {
            G2Debug.Require( resultToConvert.HasFailed );
            return Failure( resultToConvert.Information );
        }

        public static VoidResult ToVoidResult<T_PAYLOAD>( this Result<T_PAYLOAD> resultToStrip )
        {
            if (resultToStrip.HasFailed)
            {
                return Failure( resultToStrip.Information );
            }
            // The information, including the SUCCESS instance, carries over by reference, so
            // ContainsResultInformation still gives the same answer.
            return VoidSuccess( resultToStrip.Information );
        }

        public static VoidResult<T_INFORMATION> ToVoidResult<T_PAYLOAD, T_INFORMATION>( this Result<T_PAYLOAD, T_INFORMATION> resultToStrip )
        {
            if (resultToStrip.HasFailed)
            {
                // ErrorResult<T_INFORMATION> converts implicitly to the VoidResult<T_INFORMATION>
                // return type.
                return Failure( resultToStrip.Information );
            }
            return VoidSuccess( resultToStrip.Information );
        }

        public static VoidResult ReplaceErrorInformation<T_INFORMATION>( this VoidResult<T_INFORMATION> resultToStrip, string errorMessageformat, params object[] args )
        {
            // The original information is dropped and only the new message is kept; a success
            // becomes a plain VoidSuccess.
            if (resultToStrip.HasFailed)
            {
                return Failure( errorMessageformat, args );
            }
            return VoidSuccess();
        }

        public static Result<T_PAYLOAD> NestErrorInformation<T_PAYLOAD>( this Result<T_PAYLOAD> result, string outerInformationFormat, params object[] args )
        {
            G2Debug.AssertHasValue( outerInformationFormat );
            // On failure the error is nested and the ErrorResult converts back to
            // Result<T_PAYLOAD>; a success is returned unchanged.
            if (result.HasFailed)
            {
                return NestErrorInformation( result.ConvertFailure(), outerInformationFormat, args );
            }
            return result;
        }

        public static ErrorResult NestErrorInformation( this ErrorResult result, string outerInformationFormat, params object[] args )
        {
            G2Debug.AssertHasValue( outerInformationFormat );
            // Example: outer "Read {0} failed: " with args ["a.txt"] ends with ": ", so the
            // template gives "Read {0} failed: {1}", where 1 is args.Length; the arguments become
            // ["a.txt", inner], and the inner information is formatted only when the outer text is
            // read. Without the trailing ": " a space is inserted instead.
            var deferredFormatString = outerInformationFormat.EndsWith(": ")
                ? "{0}{{{1}}}"
                : "{0} {{{1}}}";
            // The outer format is inserted as an argument, so its own placeholders stay intact for
            // the later formatting.
            var format = string.Format( deferredFormatString, outerInformationFormat, args.Length );
            var recursiveArgs = args.Concat( new[] { result.Information } );
            return Failure( format, recursiveArgs.ToArray() );
        }

        /// <summary>
        /// One shared instance; ContainsResultInformation compares against it by reference, so only
        /// this exact object counts as carrying no information.
        /// </summary>
        private static readonly DeferredString SUCCESS = DeferredString.Format( "The operation has succeeded." );


        public static bool ContainsResultInformation( this DeferredString deferredString )
        {
            // DeferredString defines no == operator, so this is a reference comparison: a new
            // DeferredString with the same text still counts as information.
            return ( deferredString != SUCCESS );
        }
    }

    /// <summary>
    /// Outcome without payload; a default instance reads as failed with null information, because
    /// the wrapped bool defaults to false.
    /// </summary>
    [DebuggerDisplay( "Result: '{Information}'" )]
    public struct VoidResult
    {
        public bool HasSucceeded => result.HasSucceeded;

        public bool HasFailed => !HasSucceeded;

        public bool IsValid => HasSucceeded;

        public bool IsInvalid => HasFailed;

        public DeferredString Information => result.Information;

        public static implicit operator VoidResult( ErrorResult result )
        {
            return new VoidResult( false, result.Information );
        }

        internal VoidResult( bool hasSucceeded, DeferredString information )
        {
            // Success asserts that the information is not null; failure goes through
            // ErrorResult<DeferredString> and its conversion.
            result = hasSucceeded
                ? Result.Success<bool, DeferredString>( true, information )
                : (Result<bool, DeferredString>) Result.Failure<DeferredString>( information );
        }

        private readonly Result<bool, DeferredString> result;
    }

    [DebuggerDisplay( "Result: HasSucceeded:'{HasSucceeded}'" )]
    public struct VoidResult<T_INFORMATION>
    {
        public bool HasSucceeded => result.HasSucceeded;

        public bool HasFailed => !HasSucceeded;

        public bool IsValid => HasSucceeded;

        public bool IsInvalid => HasFailed;

        public T_INFORMATION Information => result.Information;

        public static implicit operator VoidResult<T_INFORMATION>( ErrorResult<T_INFORMATION> result )
        {
            return new VoidResult<T_INFORMATION>( false, result.Information );
        }

        internal VoidResult( bool wasSuccessful, T_INFORMATION information )
        {
            if (wasSuccessful)
            {
                // Null information takes the overload without the null assertion, so
                // VoidSuccess<T_INFORMATION>() does not trip it.
                result = information != null ? Result.Success( true, information ) : Result.Success<bool, T_INFORMATION>( true );
            }
            else
            {
                result = Result.Failure( information );
            }
        }

        private readonly Result<bool, T_INFORMATION> result;
    }

    [DebuggerDisplay( "Result: Error" )]
    public struct ErrorResult<T_INFORMATION>
    {
        public T_INFORMATION Information => information;

        public ErrorResult( T_INFORMATION information_ )
        {
            information = information_;
        }

        private readonly T_INFORMATION information;
    }


    /// <summary>
    /// Failure marker carrying only information; converts implicitly to VoidResult and to any
    /// Result&lt;T_PAYLOAD&gt;.
    /// </summary>
    [DebuggerDisplay( "Result: Error:'{Information}'" )]
    public struct ErrorResult
    {
        public DeferredString Information => information;

        public ErrorResult( DeferredString information_ )
        {
            information = information_;
        }

        private readonly DeferredString information;
    }

    [DebuggerDisplay( "Result: [{Payload.ToString()}] - '{Information}'" )]
    public struct Result<T_PAYLOAD>
    {
        public bool HasSucceeded => result.HasSucceeded;

        public bool HasFailed => !HasSucceeded;

        public bool IsValid => HasSucceeded;

        public bool IsInvalid => HasFailed;

        public DeferredString Information => result.Information;

        public T_PAYLOAD Payload => result.Payload;

        public static implicit operator Result<T_PAYLOAD>( ErrorResult result )
        {
            // A failure stores default(T_PAYLOAD), which is what Retrieve returns for it.
            return new Result<T_PAYLOAD>( false, default( T_PAYLOAD ), result.Information );
        }

        public static implicit operator Result<T_PAYLOAD>( T_PAYLOAD result )
        {
            // Lets a method return a bare payload; this goes through Success, so a null payload is
            // reported and the information is SUCCESS.
            return Result.Success( result );
        }

        internal Result( bool hasSucceeded, T_PAYLOAD payload, DeferredString information )
        {
            result = hasSucceeded
                ? Result.Success<T_PAYLOAD, DeferredString>( payload, information )
                : (Result<T_PAYLOAD, DeferredString>) Result.Failure<DeferredString>( information );
        }

        private readonly Result<T_PAYLOAD, DeferredString> result;
    }

    /// <summary>
    /// The debugger display reads Payload only when IsValid, so inspecting a failure does not hit
    /// the payload guard.
    /// </summary>
    [DebuggerDisplay( "Result: [{IsValid ? Payload : \"\"}]" )]
    public struct Result<T_PAYLOAD, T_INFORMATION>
    {
        private const string INVALID_PAYLOAD_ACCESS = "You must not access the payload of a Result that .HasFailed. Please check .HasSucceeded or .HasFailed and only access payload in case of success.";

        internal Result( bool hasSucceeded, T_PAYLOAD payload, T_INFORMATION information )
        {
            this.payload = payload;
            this.information = information;
            this.hasSucceeded = hasSucceeded;
        }

        public bool HasSucceeded => hasSucceeded;

        public bool HasFailed => !HasSucceeded;

        public bool IsValid => HasSucceeded;

        public bool IsInvalid => HasFailed;

        public static implicit operator Result<T_PAYLOAD, T_INFORMATION>( ErrorResult<T_INFORMATION> result )
        {
            return new Result<T_PAYLOAD, T_INFORMATION>( false, default( T_PAYLOAD ), result.Information );
        }

        public static implicit operator Result<T_PAYLOAD, T_INFORMATION>( T_PAYLOAD result )
        {
            // Success with default(T_INFORMATION) and no null check on the payload.
            return Result.Success<T_PAYLOAD, T_INFORMATION>( result );
        }

        public T_PAYLOAD Payload
        {
            get
            {
                // With a debugger attached, reading a failed payload throws; otherwise Require
                // reports to the assert action and the stored payload is returned, which is
                // default(T_PAYLOAD) for results built from an ErrorResult.
                if (!hasSucceeded && Debugger.IsAttached)
                {
                    throw new InvalidOperationException(INVALID_PAYLOAD_ACCESS);
                }

                G2Debug.Require( hasSucceeded, INVALID_PAYLOAD_ACCESS );
                return payload;
            }
        }

        public T_INFORMATION Information => information;

        private readonly T_PAYLOAD payload;

        private readonly T_INFORMATION information;

        /// <summary>
        /// Defaults to false, so a default-constructed Result counts as a failure.
        /// </summary>
        private readonly bool hasSucceeded;
    }
}
