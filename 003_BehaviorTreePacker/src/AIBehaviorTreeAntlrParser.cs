/*
 * Parses behavior-tree source text from an Antlr token stream into a BehaviorTree by recursive
 * descent. main calls root, which reads guarded subtrees; each is an optional bracketed condition
 * list followed by a behavior call, a SEQUENCE, SELECT, MATCH, INCLUDE or SITUATION, and SITUATION
 * bodies may hold PHASE blocks, which may hold ROLE blocks. Each rule method returns the object it
 * built, and enum constants, conditions and behaviors are resolved through
 * BehaviorTreeParser.Instance, with the parser passed along. The public Tree and SourceName fields
 * must be set before main runs: rules register variables on Tree, situations and roles share its
 * RoleIndex counter, and error reporting increments Tree.Errors and prefixes messages with
 * SourceName. Each rule catches its own RecognitionException, reports it, resynchronizes and
 * returns its partial result, so one parse can report several errors.
 */
namespace BehaviorTreePacker 
{
using System;
using System.Collections.Generic;

using Antlr.Runtime;
#pragma warning disable 168, 219

public class AIBehaviorTreeAntlrParser : Parser
{
    /// <summary>
    /// Spelling of every token type, indexed by type number: entry 4 is NOT, entry 50 IDENTIFIER,
    /// and entries 51 to 68 the quoted literals. The base class reads it through TokenNames when it
    /// formats error messages, so its order must stay in step with the constants below.
    /// </summary>
    public static readonly string[] tokenNames = new string[] 
    {
        "<invalid>", "<EOR>", "<DOWN>", "<UP>", "NOT", "ABORT", "WEAK", "MINUS", "SELECT", "SEQUENCE", "SITUATION", "MATCH", "INCLUDE", "ROLE", "PHASE", "INVOCATION", "CONDITION", "CONDITIONS", "CONDITION_MODIFIERS", "ARGUMENTS", "BEHAVIOR", "ENTITY_REFERENCE", "DYNAMIC_VARIABLE", "SCENE_REFERENCE", "DIGIT", "ALPHA", "ALPHANUM", "NUMBER", "COMMENT", "WHITESPACE", "STRING", "EAIEventType", "EAISharedEventType", "EAIGoal", "EGameTension", "EAIModifiers", "ECombatStyle", "EActorMood", "EKnownEntityType", "EActorType", "EActorRank", "EActorResponseLevel", "EDynamicVariable", "ESituationType", "ESituationRole", "ESituationJoinReason", "EGenericReactionType", "EAct", "ERunOrWalk", "ESpeechPriority", "IDENTIFIER", "'@'", "'$'", "','", "'('", "')'", "'='", "'['", "']'", "'SELECT'", "'{'", "'}'", "'SEQUENCE'", "'MATCH'", "'INCLUDE'", "'SITUATION'", "'PHASE'", "':'", "'ROLE'"
    };
    /// <summary>
    /// End-of-input type as returned by LA; CommaAfterInvocation relies on it to stop scanning past
    /// the last token.
    /// </summary>
    public const int EOF = -1;
    /// <summary>
    /// Literal token types, which the rules use as bare numbers: 51 '@', 52 '$', 53 ',', 54 '(', 55
    /// ')', 56 '=', 57 '[', 58 ']', 59 'SELECT', 60 '{', 61 '}', 62 'SEQUENCE', 63 'MATCH', 64
    /// 'INCLUDE', 65 'SITUATION', 66 'PHASE', 67 ':', 68 'ROLE'.
    /// </summary>
    public const int T__51 = 51;
    public const int T__52 = 52;
    public const int T__53 = 53;
    public const int T__54 = 54;
    public const int T__55 = 55;
    public const int T__56 = 56;
    public const int T__57 = 57;
    public const int T__58 = 58;
    public const int T__59 = 59;
    public const int T__60 = 60;
    public const int T__61 = 61;
    public const int T__62 = 62;
    public const int T__63 = 63;
    public const int T__64 = 64;
    public const int T__65 = 65;
    public const int T__66 = 66;
    public const int T__67 = 67;
    public const int T__68 = 68;
    /// <summary>
    /// Named token types, listed alphabetically rather than by value; each value equals the index
    /// of its name in tokenNames. NOT, ABORT and WEAK are the three condition modifiers read by
    /// condition_modifiers.
    /// </summary>
    public const int ABORT = 5;
    public const int ALPHA = 25;
    public const int ALPHANUM = 26;
    public const int ARGUMENTS = 19;
    public const int BEHAVIOR = 20;
    public const int COMMENT = 28;
    public const int CONDITION = 16;
    public const int CONDITIONS = 17;
    public const int CONDITION_MODIFIERS = 18;
    public const int DIGIT = 24;
    public const int DYNAMIC_VARIABLE = 22;
    public const int EActorMood = 37;
    public const int EActorRank = 40;
    public const int EActorResponseLevel = 41;
    public const int EActorType = 39;
    /// <summary>
    /// The enum-constant types fill the unbroken range 31 to 49, just before IDENTIFIER at 50 and
    /// the literals '@' and '$'. argument lists 31 to 50 case by case and invocation tests STRING
    /// through 52 as one range, so a new token type numbered inside that span would start being
    /// accepted as an argument.
    /// </summary>
    public const int EAIEventType = 31;
    public const int EAIGoal = 33;
    public const int EAISharedEventType = 32;
    public const int EAIModifiers = 35;
    public const int EAct = 47;
    public const int ECombatStyle = 36;
    public const int EDynamicVariable = 42;
    public const int EGameTension = 34;
    public const int EGenericReactionType = 46;
    public const int EKnownEntityType = 38;
    public const int ENTITY_REFERENCE = 21;
    public const int ESituationJoinReason = 45;
    public const int ESituationRole = 44;
    public const int ESituationType = 43;
    public const int ESpeechPriority = 49;
    public const int ERunOrWalk = 48;
    /// <summary>
    /// IDENTIFIER names invocations, follows '@' or '$' in variable references, and on its own in
    /// argument position is a constant resolved against the SActorSoundDefs.EDefinition type name.
    /// </summary>
    public const int IDENTIFIER = 50;
    public const int INCLUDE = 12;
    public const int INVOCATION = 15;
    public const int MATCH = 11;
    public const int MINUS = 7;
    public const int NOT = 4;
    /// <summary>
    /// NUMBER text is read as a float in constant but as an unsigned integer in phase.
    /// </summary>
    public const int NUMBER = 27;
    public const int PHASE = 14;
    public const int ROLE = 13;
    public const int SCENE_REFERENCE = 23;
    public const int SELECT = 8;
    public const int SEQUENCE = 9;
    public const int SITUATION = 10;
    /// <summary>
    /// STRING tokens keep their delimiters in Text; string_value strips the first and last
    /// character.
    /// </summary>
    public const int STRING = 30;
    public const int WHITESPACE = 29;
    public const int WEAK = 6;
	
	/// <summary>
	/// Name of the source being parsed, used only as the prefix of each printed error line.
	/// </summary>
	public string SourceName;
	/// <summary>
	/// Tree that the parse fills in and main returns; it must be assigned before any rule runs,
	/// because variable lookups, role numbering, include and error counting all go through it.
	/// </summary>
	public BehaviorTree Tree;

	/// <summary>
	/// Raises a RecognitionException whose message is msg formatted with args and whose position is
	/// the current input, so a problem found while building the tree, when thrown inside a rule
	/// method, is caught, reported and recovered from like a syntax error.
	/// </summary>
	public void Error( string msg, params object [] args )
	{
		throw new RecognitionException( string.Format( msg, args ), this.input );
	}

    /// <summary>
    /// Creates the parser with fresh recognizer state and chains to the two-argument constructor,
    /// so the lookahead predictors are always built.
    /// </summary>
    public AIBehaviorTreeAntlrParser(ITokenStream input)
		: this(input, new RecognizerSharedState()) {
    }
    
    public AIBehaviorTreeAntlrParser(ITokenStream input, RecognizerSharedState state)
		: base(input, state) {
        // The predictors must exist before any rule calls Predict on them, so they are built
        // during construction.
        InitializeCyclicDFAs();
	}

    /// <summary>
    /// Lets the base class name tokens in its error messages from the table above.
    /// </summary>
    public override string[] TokenNames {
		get { return AIBehaviorTreeAntlrParser.tokenNames; }
    }

    /// <summary>
    /// Grammar file name exposed to the runtime for descriptions; it plays no part in how input is
    /// parsed.
    /// </summary>
    public override string GrammarFileName {
		get { return "C:\\p4\\PRJ_PRO\\main\\code\\src\\resource\\aibehaviortreepacker\\AIBehaviorTreeAntlr.g"; }
    }


    /// <summary>
    /// The base ReportError calls this for each error it displays; the Antlr runtime skips display
    /// while it is still recovering from a previous error, so Errors counts displayed errors rather
    /// than every mismatch. Each message goes to standard error as SourceName, the position header
    /// from GetErrorHeader, then the text from GetErrorMessage.
    /// </summary>
    public override void DisplayRecognitionError( string[] tokenNames, RecognitionException e )
	{
		// Requires Tree to be set; the count lets the caller tell afterwards whether any error was
		// shown, since parsing carries on after each one.
		Tree.Errors++;
		string hdr = GetErrorHeader( e );
		string msg = GetErrorMessage( e, tokenNames );
		System.Console.Error.WriteLine( "{0}: {1} {2}", SourceName, hdr, msg );
	}

    // $ANTLR start "string_value"
    public string string_value()
    {   

		// Reads one STRING token and returns its text without the first and last characters; for a
		// six-character token consisting of idle wrapped in double quotes, Substring(1, 4) gives
		// idle. If the match fails and is recovered, the empty string is returned.
		string result = "";
		
		    IToken s = null;

        try 
    	{
            {
            	// Match consumes the token when its type is STRING; otherwise the runtime may
            	// repair a single missing or extra token or throw, using the follow set to judge
            	// what may come next.
            	s = (IToken)Match(input, STRING, FOLLOW_STRING_in_string_value583); 
            	// Assumes the text holds at least the two delimiters; a two-character token yields
            	// an empty string.
            	result = s.Text.Substring(1, s.Text.Length - 2);
            }

        }
        catch (RecognitionException e)
    	{
            // ReportError displays the error, then Recover skips tokens until one that can follow
            // the rules now in progress, so the caller continues with this rule's default result.
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "string_value"

    // $ANTLR start "constant"
    public object constant()
    {   

		// Returns the value of one literal argument: an enum member resolved by type name, a
		// float, a quote-stripped string, or an identifier resolved against one fixed qualified
		// type. The first switch only picks the alternative from the token type; the second
		// consumes the token and builds the value.
		object result = null;

		string sval = null;
		
		    IToken eval = null;
		    IToken dval = null;
		    IToken dending = null;

        try 
    	{
            // Preset to the last alternative but always overwritten by the switch, or left unused
            // when the default case throws.
            int alt1 = 22;
            // One token of lookahead decides: each enum token type maps to its own alternative,
            // and any other token, such as '@' or '(', throws NoViableAltException, which the
            // catch below reports, leaving result null.
            switch ( input.LA(1) ) 
            {
            case EAIEventType:
                alt1 = 1;
                break;
            case EAISharedEventType:
                alt1 = 2;
                break;
            case EAIGoal:
                alt1 = 3;
                break;
            case EAct:
                alt1 = 4;
                break;
            case EGenericReactionType:
                alt1 = 5;
                break;
            case EGameTension:
                alt1 = 6;
                break;
            case EAIModifiers:
                alt1 = 7;
                break;
            case ECombatStyle:
                alt1 = 8;
                break;
            case EActorMood:
                alt1 = 9;
                break;
            case EKnownEntityType:
                alt1 = 10;
                break;
            case EActorType:
                alt1 = 11;
                break;
            case EActorRank:
                alt1 = 12;
                break;
            case EActorResponseLevel:
                alt1 = 13;
                break;
            case EDynamicVariable:
                alt1 = 14;
                break;
            case ESituationType:
                alt1 = 15;
                break;
            case ESituationRole:
                alt1 = 16;
                break;
            case ESituationJoinReason:
                alt1 = 17;
                break;
            case ERunOrWalk:
                alt1 = 18;
                break;
            case ESpeechPriority:
                alt1 = 19;
                break;
            case NUMBER:
                alt1 = 20;
                break;
            case STRING:
                alt1 = 21;
                break;
            case IDENTIFIER:
                alt1 = 22;
                break;
            default:
                NoViableAltException nvae_d1s0 =
                    new NoViableAltException("", 1, 0, input);

                throw nvae_d1s0;
            }

            switch (alt1) 
            {
                case 1:
                    {
                    	eval = (IToken)Match(input, EAIEventType, FOLLOW_EAIEventType_in_constant604); 
                    	// The lexer's token type tells which enum the text belongs to, so the
                    	// spelling is resolved only within that enum's type name; the parser
                    	// itself is passed to the resolver as well.
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EAIEventType", eval.Text, this);
                    }
                    break;
                case 2:
                    {
                    	eval = (IToken)Match(input, EAISharedEventType, FOLLOW_EAISharedEventType_in_constant621); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EAISharedEventType", eval.Text, this);
                    }
                    break;
                case 3:
                    {
                    	eval = (IToken)Match(input, EAIGoal, FOLLOW_EAIGoal_in_constant632); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EAIGoal", eval.Text, this);
                    }
                    break;
                case 4:
                    {
                    	eval = (IToken)Match(input, EAct, FOLLOW_EAct_in_constant654); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EAct", eval.Text, this);
                    }
                    break;
                case 5:
                    {
                    	eval = (IToken)Match(input, EGenericReactionType, FOLLOW_EGenericReactionType_in_constant671); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EGenericReactionType", eval.Text, this);
                    }
                    break;
                case 6:
                    {
                    	eval = (IToken)Match(input, EGameTension, FOLLOW_EGameTension_in_constant680); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EGameTension", eval.Text, this);
                    }
                    break;
                case 7:
                    {
                    	eval = (IToken)Match(input, EAIModifiers, FOLLOW_EAIModifiers_in_constant697); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EAIModifiers", eval.Text, this);
                    }
                    break;
                case 8:
                    {
                    	eval = (IToken)Match(input, ECombatStyle, FOLLOW_ECombatStyle_in_constant708); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("ECombatStyle", eval.Text, this);
                    }
                    break;
                case 9:
                    {
                    	eval = (IToken)Match(input, EActorMood, FOLLOW_EActorMood_in_constant725); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EActorMood", eval.Text, this);
                    }
                    break;
                case 10:
                    {
                    	eval = (IToken)Match(input, EKnownEntityType, FOLLOW_EKnownEntityType_in_constant744); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EKnownEntityType", eval.Text, this);
                    }
                    break;
                case 11:
                    {
                    	eval = (IToken)Match(input, EActorType, FOLLOW_EActorType_in_constant757); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EActorType", eval.Text, this);
                    }
                    break;
                case 12:
                    {
                    	eval = (IToken)Match(input, EActorRank, FOLLOW_EActorRank_in_constant776); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EActorRank", eval.Text, this);
                    }
                    break;
                case 13:
                    {
                    	eval = (IToken)Match(input, EActorResponseLevel, FOLLOW_EActorResponseLevel_in_constant795); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EActorResponseLevel", eval.Text, this);
                    }
                    break;
                case 14:
                    {
                    	eval = (IToken)Match(input, EDynamicVariable, FOLLOW_EDynamicVariable_in_constant805); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("EDynamicVariable", eval.Text, this);
                    }
                    break;
                case 15:
                    {
                    	eval = (IToken)Match(input, ESituationType, FOLLOW_ESituationType_in_constant818); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("ESituationType", eval.Text, this);
                    }
                    break;
                case 16:
                    {
                    	eval = (IToken)Match(input, ESituationRole, FOLLOW_ESituationRole_in_constant829); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("ESituationRole", eval.Text, this);
                    }
                    break;
                case 17:
                    {
                    	eval = (IToken)Match(input, ESituationJoinReason, FOLLOW_ESituationJoinReason_in_constant840); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("ESituationJoinReason", eval.Text, this);
                    }
                    break;
                case 18:
                    {
                    	eval = (IToken)Match(input, ERunOrWalk, FOLLOW_ERunOrWalk_in_constant849); 
                    	// This token type is resolved under a qualified type name, so the string
                    	// passed differs from the token's own name, unlike every other enum
                    	// alternative.
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("ZAlertedFollow.ERunOrWalk", eval.Text, this);
                    }
                    break;
                case 19:
                    {
                    	eval = (IToken)Match(input, ESpeechPriority, FOLLOW_ESpeechPriority_in_constant861); 
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("ESpeechPriority", eval.Text, this);
                    }
                    break;
                case 20:
                    {
                    	dval = (IToken)Match(input, NUMBER, FOLLOW_NUMBER_in_constant875); 
                    	// Invariant culture makes '.' the decimal separator whatever the machine's
                    	// locale, so 0.25 parses as 0.25f everywhere; every numeric argument
                    	// becomes a float, whole numbers included.
                    	result = float.Parse(dval.Text, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    break;
                case 21:
                    {
                    	// PushFollow records what may follow this sub-rule for error recovery, and
                    	// the _fsp decrement after the call pops it again; every sub-rule call in
                    	// this class is bracketed the same way, and an unbalanced pair would skew
                    	// resynchronization for all later errors.
                    	PushFollow(FOLLOW_string_value_in_constant898);
                    	sval = string_value();
                    	state._fsp--;

                    	// A string constant is passed on as the stripped text itself, not as a
                    	// resolved value.
                    	result = sval;
                    }
                    break;
                case 22:
                    {
                    	dending = (IToken)Match(input, IDENTIFIER, FOLLOW_IDENTIFIER_in_constant915); 
                    	// A bare identifier in argument position is always resolved as a member of
                    	// this one qualified type, never as an invocation or variable.
                    	result = BehaviorTreeParser.Instance.ResolveEnumValue("SActorSoundDefs.EDefinition", dending.Text, this);
                    }
                    break;

            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "constant"

    // $ANTLR start "dynamic_variable"
    public BehaviorTree.Variable dynamic_variable()
    {   

		// Parses '@' immediately followed by a name and returns what Tree.FindOrAddContextual
		// yields for that name; the parser is passed to that call.
		BehaviorTree.Variable result = null;
		
		    IToken v = null;

        try 
    	{
            {
            	// Token 51 is '@'; the IDENTIFIER must come next, with no other token between.
            	Match(input,51,FOLLOW_51_in_dynamic_variable944); 
            	v = (IToken)Match(input, IDENTIFIER, FOLLOW_IDENTIFIER_in_dynamic_variable946); 

            	result = Tree.FindOrAddContextual(v.Text, this);
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "dynamic_variable"

    // $ANTLR start "scene_reference"
    public BehaviorTree.Variable scene_reference()
    {   

		// Same shape as dynamic_variable but introduced by '$' (52), and the name goes to
		// Tree.FindOrAddSceneReference, which, unlike the contextual lookup, is not handed the
		// parser.
		BehaviorTree.Variable result = null;
		
		    IToken h = null;

        try 
    	{
            {
            	Match(input,52,FOLLOW_52_in_scene_reference963); 
            	h = (IToken)Match(input, IDENTIFIER, FOLLOW_IDENTIFIER_in_scene_reference965); 

            	result = Tree.FindOrAddSceneReference(h.Text);
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "scene_reference"

    // $ANTLR start "argument"
    public object argument()
    {   

		// Returns either a constant's value or a BehaviorTree.Variable, so invocation argument
		// lists mix plain values and variable objects.
		object result = null;
		
		    object c = null;
		    BehaviorTree.Variable v = null;
		    BehaviorTree.Variable h = null;

        try 
    	{
            int alt3 = 3;
            // Types 31 to 50 are the enum constants and IDENTIFIER, all handled by constant,
            // alongside NUMBER and STRING; '@' (51) and '$' (52) pick the two variable forms. Any
            // other token, including ')', throws NoViableAltException and result stays null.
            switch ( input.LA(1) ) 
            {
            case NUMBER:
            case STRING:
            case 31:
            case 32:
            case 33:
            case 34:
            case 35:
            case 36:
            case 37:
            case 38:
            case 39:
            case 40:
            case 41:
            case 42:
            case 43:
            case 44:
            case 45:
            case 46:
            case 47:
            case 48:
            case 49:
            case 50:
            	{
                alt3 = 1;
                }
                break;
            case 51:
            	{
                alt3 = 2;
                }
                break;
            case 52:
            	{
                alt3 = 3;
                }
                break;
            	default:
            	    NoViableAltException nvae_d2s0 =
            	        new NoViableAltException("", 2, 0, input);

            	    throw nvae_d2s0;
            }

            switch (alt3) 
            {
                case 1:
                    {
                    	PushFollow(FOLLOW_constant_in_argument982);
                    	c = constant();
                    	state._fsp--;

                    	result = c;
                    }
                    break;
                case 2:
                    {
                    	PushFollow(FOLLOW_dynamic_variable_in_argument989);
                    	v = dynamic_variable();
                    	state._fsp--;

                    	result = v;
                    }
                    break;
                case 3:
                    {
                    	PushFollow(FOLLOW_scene_reference_in_argument996);
                    	h = scene_reference();
                    	state._fsp--;

                    	result = h;
                    }
                    break;

            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "argument"

    // $ANTLR start "arguments"
    public List<object> arguments()
    {   

		// Parses one or more comma-separated arguments in source order. DFA3 decides the loop by
		// peeking for a trailing comma, so the last argument is read after the loop; for 1, @x and
		// a string, the loop runs twice and then reads the string, giving three entries.
		List<object> result = new List<object>();

		object x = null;
		object y = null;

        try 
    	{
            {
            	do 
            	{
            	    int alt4 = 2;
            	    // Predict returns 1 when the argument starting at LA(1) is followed by ',', so
            	    // leaving the loop means the next argument is the final one.
            	    alt4 = dfa3.Predict(input);
            	    if (alt4 != 1) break;

            	    PushFollow(FOLLOW_argument_in_arguments1016);
            	    x = argument();
            	    state._fsp--;

            	    Match(input,53,FOLLOW_53_in_arguments1018); 
            	    // Added only after its comma matched, keeping list order equal to source
            	    // order.
            	    result.Add(x);
            	} while (true);

            	PushFollow(FOLLOW_argument_in_arguments1027);
            	y = argument();
            	state._fsp--;

            	result.Add(y);
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "arguments"

    // $ANTLR start "invocation"
    public BehaviorTree.Invocation invocation()
    {   

		// Parses NAME '(' arguments ')' into an Invocation whose argument list is null rather than
		// empty when the parentheses are empty, and records the name token's line and column on
		// it. After a recovered error it returns null, and behavior and condition hand that null
		// on to the resolver.
		BehaviorTree.Invocation result = null;
		
		    IToken n = null;
		    List<object> args = null;

        try 
    	{
            {
            	n = (IToken)Match(input, IDENTIFIER, FOLLOW_IDENTIFIER_in_invocation1045); 
            	Match(input,54,FOLLOW_54_in_invocation1047); 
            	int alt5 = 2;
            	int LA5_0 = input.LA(1);
            	// Arguments are optional: they begin with NUMBER (27) or a type from STRING (30)
            	// through '$' (52), which covers the enum constants, IDENTIFIER and '@'. Any other
            	// token, normally ')', goes straight to the closing parenthesis.
            	if ( (LA5_0 == NUMBER || (LA5_0 >= STRING && LA5_0 <= 52)) ) 
            	{
            	    alt5 = 1;
            	}

            	switch (alt5) 
            	{
            	    case 1:
            	        {
            	        	PushFollow(FOLLOW_arguments_in_invocation1049);
            	        	args = arguments();
            	        	state._fsp--;

            	        }
            	        break;

            	}

            	Match(input,55,FOLLOW_55_in_invocation1052); 

            	result = new BehaviorTree.Invocation(n.Text, args);
            	// Line and CharOffset come from the name token, not from the '(' after it.
            	result.Line = n.Line;
            	result.CharOffset = n.CharPositionInLine;
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "invocation"

    // $ANTLR start "condition_modifiers"
    public uint condition_modifiers()
    {   

		// Collects one or more of NOT, ABORT and WEAK into a bit mask: NOT sets 1, ABORT 2 and
		// WEAK 4. Order does not matter and repeats change nothing, so WEAK NOT NOT gives 4 | 1 =
		// 5.
		uint result = 0;

        try 
    	{
            {
            	int cnt6 = 0;
            	do 
            	{
            	    // Value 4 means the next token is not a modifier, which ends the loop or
            	    // triggers the error below.
            	    int alt6 = 4;
            	    switch ( input.LA(1) ) 
            	    {
            	    case NOT:
            	    	{
            	        alt6 = 1;
            	        }
            	        break;
            	    case ABORT:
            	    	{
            	        alt6 = 2;
            	        }
            	        break;
            	    case WEAK:
            	    	{
            	        alt6 = 3;
            	        }
            	        break;

            	    }

            	    if (alt6 == 4)
            	    {
            	        // At least one modifier is required; with none the rule throws
            	        // EarlyExitException, so condition calls it only after seeing a modifier
            	        // token.
            	        if (cnt6 >= 1) break;
            	        EarlyExitException eee = new EarlyExitException(5, input);
            	        throw eee;
            	    }

            	    switch (alt6) 
            		{
            			case 1:
            			    {
            			    	Match(input,NOT,FOLLOW_NOT_in_condition_modifiers1075); 
            			    	result |= 1u;
            			    }
            			    break;
            			case 2:
            			    {
            			    	Match(input,ABORT,FOLLOW_ABORT_in_condition_modifiers1083); 
            			    	result |= 2u;
            			    }
            			    break;
            			case 3:
            			    {
            			    	Match(input,WEAK,FOLLOW_WEAK_in_condition_modifiers1091); 
            			    	result |= 4u;
            			    }
            			    break;
            	    }
            	    cnt6++;
            	} while (true);

            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "condition_modifiers"

    // $ANTLR start "condition"
    public BehaviorTree.ConditionInfo condition()
    {   

		// Parses an optional '@name =' target, optional modifiers and the invocation, then passes
		// all three to ResolveCondition, with mask 0 and a null variable when those parts are
		// absent. For @t = NOT IsAlive(), the resolver gets the IsAlive invocation, mask 1 and the
		// variable for t.
		BehaviorTree.ConditionInfo result = null;
		
		    BehaviorTree.Invocation invocation1 = null;
		    uint condition_modifiers2 = 0;
		    BehaviorTree.Variable dynamic_variable3 = null;

        try 
    	{
            {
            	int alt7 = 2;
            	// Only '@' (51) begins the target form; a condition starting with a modifier or a
            	// name leaves dynamic_variable3 null.
            	switch ( input.LA(1) ) 
            	{
            	    case 51:
            		{
            	        alt7 = 1;
            	        }
            	        break;
            	}

            	switch (alt7) 
            	{
            	    case 1:
            	        {
            	        	PushFollow(FOLLOW_dynamic_variable_in_condition1112);
            	        	dynamic_variable3 = dynamic_variable();
            	        	state._fsp--;

            	        	// Token 56 is '=' and must directly follow the target variable.
            	        	Match(input,56,FOLLOW_56_in_condition1114); 
            	        }
            	        break;

            	}

            	int alt8 = 2;
            	switch ( input.LA(1) ) 
            	{
            	    case NOT:
            	    case ABORT:
            	    case WEAK:
            		{
            	        alt8 = 1;
            	        }
            	        break;
            	}

            	switch (alt8) 
            	{
            	    case 1:
            	        {
            	        	PushFollow(FOLLOW_condition_modifiers_in_condition1118);
            	        	condition_modifiers2 = condition_modifiers();
            	        	state._fsp--;

            	        }
            	        break;

            	}

            	PushFollow(FOLLOW_invocation_in_condition1121);
            	invocation1 = invocation();
            	state._fsp--;


            														// Resolution waits until the whole condition has
            														// been read, so the resolver sees the complete mask
            														// and target together.
            														result = BehaviorTreeParser.Instance.ResolveCondition(invocation1, condition_modifiers2, dynamic_variable3, this);
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "condition"

    // $ANTLR start "conditions"
    public List<BehaviorTree.ConditionInfo> conditions()
    {   

		// Parses one or more comma-separated conditions with the same peek-then-final pattern as
		// arguments; DFA8 steps over each condition's target and modifiers to find the comma after
		// its invocation.
		List<BehaviorTree.ConditionInfo> result = new List<BehaviorTree.ConditionInfo>();
		
		    BehaviorTree.ConditionInfo x = null;
		    BehaviorTree.ConditionInfo y = null;

        try 
    	{
            {
            	do 
            	{
            	    int alt9 = 2;
            	    alt9 = dfa8.Predict(input);
            	    if (alt9 != 1) break;

            	    PushFollow(FOLLOW_condition_in_conditions1141);
            	    x = condition();
            	    state._fsp--;

            	    Match(input,53,FOLLOW_53_in_conditions1143); 
            	    result.Add(x);
            	} while (true);

            	PushFollow(FOLLOW_condition_in_conditions1152);
            	y = condition();
            	state._fsp--;

            	result.Add(y);
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "conditions"

    // $ANTLR start "behavior"
    public object behavior()
    {   

		// A behavior is an invocation resolved through ResolveBehavior; the returned object goes
		// directly into some scope's Behaviors list.
		object result = null;
		BehaviorTree.Invocation invocation4 = null;


        try 
    	{
            {
            	PushFollow(FOLLOW_invocation_in_behavior1170);
            	invocation4 = invocation();
            	state._fsp--;


            									result = BehaviorTreeParser.Instance.ResolveBehavior(invocation4, this);
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "behavior"

    // $ANTLR start "conditional_subtree"
    public BehaviorTree.ConditionScope conditional_subtree()
    {   

		// Parses an optional '[' conditions ']' guard followed by a subtree and adds the guard to
		// the scope the subtree returned. select, include and situation return their own scope, so
		// the guard lands on that scope; a single behavior, sequence or match is first wrapped in
		// a fresh scope that carries it. An empty '[]' adds nothing.
		BehaviorTree.ConditionScope result = null;
		
		    BehaviorTree.ConditionScope subtree5 = null;
		    List<BehaviorTree.ConditionInfo> conditions6 = null;

        try 
    	{
            {
            	int alt11 = 2;
            	switch ( input.LA(1) ) 
            	{
            	    // '[' (57) is the only way to start a guard; any other token means the subtree
            	    // follows directly.
            	    case 57:
            		{
            	        alt11 = 1;
            	        }
            	        break;
            	}

            	switch (alt11) 
            	{
            	    case 1:
            	        {
            	        	Match(input,57,FOLLOW_57_in_conditional_subtree1195); 
            	        	int alt10 = 2;
            	        	// Guard conditions start with a modifier, an IDENTIFIER (50) or '@'
            	        	// (51); any other token after '[' means the brackets are empty and ']'
            	        	// must come next.
            	        	switch ( input.LA(1) ) 
            	        	{
            	        	    case NOT:
            	        	    case ABORT:
            	        	    case WEAK:
            	        	    case 50:
            	        	    case 51:
            	        		{
            	        	        alt10 = 1;
            	        	        }
            	        	        break;
            	        	}

            	        	switch (alt10) 
            	        	{
            	        	    case 1:
            	        	        {
            	        	        	PushFollow(FOLLOW_conditions_in_conditional_subtree1197);
            	        	        	conditions6 = conditions();
            	        	        	state._fsp--;

            	        	        }
            	        	        break;

            	        	}

            	        	// Token 58 is the ']' that closes the guard.
            	        	Match(input,58,FOLLOW_58_in_conditional_subtree1200); 
            	        }
            	        break;

            	}

            	PushFollow(FOLLOW_subtree_in_conditional_subtree1204);
            	subtree5 = subtree();
            	state._fsp--;


            													result = subtree5;
            													// Guard conditions are appended after any conditions
            													// already on the subtree's scope; when there was no
            													// guard, nothing is added.
            													result.Conditions.AddRange(conditions6 ?? new List<BehaviorTree.ConditionInfo>());
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "conditional_subtree"

    // $ANTLR start "subtree"
    public BehaviorTree.ConditionScope subtree()
    {   

		// Parses one subtree form chosen by DFA11. Behavior, sequence and match become the single
		// child of the fresh scope created here, while select, include and situation replace that
		// scope with the one they built.
		BehaviorTree.ConditionScope result = new BehaviorTree.ConditionScope();
		
		    object behavior7 = null;
		    BehaviorTree.Sequence sequence8 = null;
		    BehaviorTree.ConditionScope select9 = null;
		    BehaviorTree.Match match10 = null;
		    BehaviorTree.ConditionScope include11 = null;
		    AIBehaviorTreeAntlrParser.situation_return situation12 = default(AIBehaviorTreeAntlrParser.situation_return);

        try 
    	{
            int alt12 = 6;
            // Predict throws NoViableAltException for a token that starts no form; the catch then
            // reports it and the empty scope is returned.
            alt12 = dfa11.Predict(input);
            switch (alt12) 
            {
                case 1:
                    {
                    	PushFollow(FOLLOW_behavior_in_subtree1228);
                    	behavior7 = behavior();
                    	state._fsp--;


                    										// The single behavior is wrapped so that a guard
                    										// added by conditional_subtree applies to this call
                    										// alone.
                    										result.Behaviors.Add(behavior7);
                    }
                    break;
                case 2:
                    {
                    	PushFollow(FOLLOW_sequence_in_subtree1238);
                    	sequence8 = sequence();
                    	state._fsp--;


                    										result.Behaviors.Add(sequence8);
                    }
                    break;
                case 3:
                    {
                    	PushFollow(FOLLOW_select_in_subtree1248);
                    	select9 = select();
                    	state._fsp--;


                    										// The select scope itself becomes the subtree, so a
                    										// guard placed before SELECT applies to the whole
                    										// choice, not to one branch.
                    										result = select9;
                    }
                    break;
                case 4:
                    {
                    	PushFollow(FOLLOW_match_in_subtree1260);
                    	match10 = match();
                    	state._fsp--;


                    										result.Behaviors.Add(match10);
                    }
                    break;
                case 5:
                    {
                    	PushFollow(FOLLOW_include_in_subtree1273);
                    	include11 = include();
                    	state._fsp--;


                    										// ParseInTree receives the shared Tree; a null
                    										// result is replaced so that conditional_subtree
                    										// always has a scope to add guard conditions to.
                    										result = include11 ?? new BehaviorTree.ConditionScope();
                    }
                    break;
                case 6:
                    {
                    	PushFollow(FOLLOW_situation_in_subtree1284);
                    	situation12 = situation();
                    	state._fsp--;


                    										// situation always returns a non-null return object,
                    										// so in practice this takes its result scope holding
                    										// the three generated branches.
                    										result = situation12 != null ? situation12.result : null;
                    }
                    break;

            }

            // Passes the non-null test to the debug assertion; conditional_subtree dereferences
            // result without its own check.
            RENNOTIX.Tools.Base.G2Debug.Assert(result != null);
        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "subtree"

    // $ANTLR start "select"
    public BehaviorTree.ConditionScope select()
    {   

		// Parses SELECT '{' guarded subtrees '}' into a scope whose children are those subtrees in
		// source order; an empty body gives a scope with no children.
		BehaviorTree.ConditionScope result = new BehaviorTree.ConditionScope();
		
		    BehaviorTree.ConditionScope x = null;

        try 
    	{
            {
            	// Token 59 is the SELECT keyword and 60 the '{' that must follow it.
            	Match(input,59,FOLLOW_59_in_select1303); 
            	Match(input,60,FOLLOW_60_in_select1305); 
            	do 
            	{
            	    int alt13 = 2;
            	    // The loop continues while the next token can start a guarded subtree:
            	    // IDENTIFIER, '[', or one of SELECT, SEQUENCE, MATCH, INCLUDE and SITUATION.
            	    switch ( input.LA(1) ) 
            	    {
            	    case IDENTIFIER:
            	    case 57:
            	    case 59:
            	    case 62:
            	    case 63:
            	    case 64:
            	    case 65:
            	    	{
            	        alt13 = 1;
            	        }
            	        break;

            	    }

            	    if (alt13 != 1) break;

            	    PushFollow(FOLLOW_conditional_subtree_in_select1308);
            	    x = conditional_subtree();
            	    state._fsp--;


            	    										result.Behaviors.Add(x);
            	} while (true);

            	// Token 61 is '}'; PHASE or ROLE cannot start an item here, so they stop the loop
            	// and this match then reports them.
            	Match(input,61,FOLLOW_61_in_select1314); 
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "select"

    // $ANTLR start "sequence"
    public BehaviorTree.Sequence sequence()
    {   

		// Accepts two spellings: SEQUENCE '{' behaviors '}' with no separators, or a bare list of
		// at least two comma-separated behaviors. Both give a Sequence whose Behaviors keep source
		// order.
		BehaviorTree.Sequence result = new BehaviorTree.Sequence();

		object x = null;
		object y = null;

        try 
    	{
            {
            	int alt16 = 2;
            	// SEQUENCE (62) selects the braced form and IDENTIFIER the bare list; subtree
            	// sends an IDENTIFIER here only when DFA11 found a comma after the first call.
            	switch ( input.LA(1) ) 
            	{
            	case 62:
            		{
            	    alt16 = 1;
            	    }
            	    break;
            	case IDENTIFIER:
            		{
            	    alt16 = 2;
            	    }
            	    break;
            		default:
            		    NoViableAltException nvae_d15s0 =
            		        new NoViableAltException("", 15, 0, input);

            		    throw nvae_d15s0;
            	}

            	switch (alt16) 
            	{
            	    case 1:
            	        {
            	        	Match(input,62,FOLLOW_62_in_sequence1329); 
            	        	Match(input,60,FOLLOW_60_in_sequence1331); 
            	        	// Inside braces behaviors are written one after another, so SEQUENCE {
            	        	// A() B() } yields A then B; a comma between them ends the loop and is
            	        	// reported at the '}' match.
            	        	do 
            	        	{
            	        	    int alt14 = 2;
            	        	    switch ( input.LA(1) ) 
            	        	    {
            	        	    case IDENTIFIER:
            	        	    	{
            	        	        alt14 = 1;
            	        	        }
            	        	        break;

            	        	    }

            	        	    if (alt14 != 1) break;

            	        	    PushFollow(FOLLOW_behavior_in_sequence1334);
            	        	    x = behavior();
            	        	    state._fsp--;

            	        	    										result.Behaviors.Add(x);
            	        	} while (true);

            	        	Match(input,61,FOLLOW_61_in_sequence1340); 

            	        }
            	        break;
            	    case 2:
            	        {
            	        	// Counts comma-terminated behaviors: A(), B() reads A here and B after
            	        	// the loop, and A(), B(), C() loops twice before reading C.
            	        	int cnt15 = 0;
            	        	do 
            	        	{
            	        	    int alt15 = 2;
            	        	    alt15 = dfa14.Predict(input);
            	        	    if (alt15 != 1)
            	        	    {
            	        	        // No comma-terminated behavior at all throws
            	        	        // EarlyExitException, since a lone call belongs to subtree's
            	        	        // behavior form.
            	        	        if (cnt15 >= 1) break;
            	        	        EarlyExitException eee = new EarlyExitException(14, input);
            	        	        throw eee;
            	        	    }

            	        	    PushFollow(FOLLOW_behavior_in_sequence1348);
            	        	    x = behavior();
            	        	    state._fsp--;

            	        	    Match(input,53,FOLLOW_53_in_sequence1350); 

            	        	    										result.Behaviors.Add(x);
            	        	    cnt15++;
            	        	} while (true);

            	        	PushFollow(FOLLOW_behavior_in_sequence1359);
            	        	y = behavior();
            	        	state._fsp--;


            	        										result.Behaviors.Add(y);

            	        }
            	        break;

            	}


            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "sequence"

    // $ANTLR start "match"
    public BehaviorTree.Match match()
    {   

		// Parses MATCH '(' string ')' and stores the stripped text as the Match name; nothing is
		// resolved here.
		BehaviorTree.Match result = new BehaviorTree.Match();
		string n = null;

        try 
    	{
            {
            	Match(input,63,FOLLOW_63_in_match1377); 
            	Match(input,54,FOLLOW_54_in_match1379); 
            	PushFollow(FOLLOW_string_value_in_match1381);
            	n = string_value();
            	state._fsp--;

            	Match(input,55,FOLLOW_55_in_match1383); 

            	result.Name = n;
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "match"

    // $ANTLR start "include"
    public BehaviorTree.ConditionScope include()
    {   

		// Parses INCLUDE '(' string ')' and returns the scope that ParseInTree yields for a
		// ResourceID built from the string and the current Tree; result stays null on a syntax
		// error, and subtree then substitutes an empty scope.
		BehaviorTree.ConditionScope result = null;
		string n = null;

        try 
    	{
            {
            	Match(input,64,FOLLOW_64_in_include1400); 
            	Match(input,54,FOLLOW_54_in_include1402); 
            	PushFollow(FOLLOW_string_value_in_include1404);
            	n = string_value();
            	state._fsp--;

            	Match(input,55,FOLLOW_55_in_include1406); 

            	// The same Tree object is passed on, so whatever ParseInTree does works against
            	// the tree this parser is filling.
            	result = BehaviorTreeParser.Instance.ParseInTree(new RENNOTIX.Tools.G2Utility.ResourceID(n), Tree);
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "include"

    public class situation_return : ParserRuleReturnScope<IToken>
    {
        /// <summary>
        /// Scope returned to subtree; situation fills it with three branches once the body has been
        /// parsed.
        /// </summary>
        public BehaviorTree.ConditionScope result = new BehaviorTree.ConditionScope();
        /// <summary>
        /// Body items in source order, each a guarded subtree or a phase scope; this list becomes
        /// the Behaviors of the first generated branch.
        /// </summary>
        public List<object> insides = new List<object>();
    };

    // $ANTLR start "situation"
    public AIBehaviorTreeAntlrParser.situation_return situation()
    {   
        // Parses SITUATION '(' name ',' '@'var ')', an optional '[' conditions ']' and a '{' body
        // '}', then adds three branches to retval.result in this order: the body guarded by
        // IsInSituation; JoinSituation guarded by the user's conditions and a negated
        // IsInSituation; and JoinSituation guarded by SituationExists, a negated IsInSituation and
        // a negated IsSituationFull.
        AIBehaviorTreeAntlrParser.situation_return retval = new AIBehaviorTreeAntlrParser.situation_return();
        // Start and Stop bracket the tokens the situation spans: the keyword here and the closing
        // '}' recorded below.
        retval.Start = input.LT(1);

		string n = null;
		BehaviorTree.Variable v = null;
		List<BehaviorTree.ConditionInfo> con = null;
		object x = null;

        try 
    	{
            {
            	Match(input,65,FOLLOW_65_in_situation1430); 
            	Match(input,54,FOLLOW_54_in_situation1432); 
            	PushFollow(FOLLOW_string_value_in_situation1436);
            	n = string_value();
            	state._fsp--;

            	// The name and the variable are separated by ',' (53); both become the two
            	// arguments of every call generated below.
            	Match(input,53,FOLLOW_53_in_situation1438); 
            	PushFollow(FOLLOW_dynamic_variable_in_situation1442);
            	v = dynamic_variable();
            	state._fsp--;

            	Match(input,55,FOLLOW_55_in_situation1444); 
            	int alt18 = 2;
            	switch ( input.LA(1) ) 
            	{
            	    case 57:
            		{
            	        alt18 = 1;
            	        }
            	        break;
            	}

            	switch (alt18) 
            	{
            	    case 1:
            	        {
            	        	Match(input,57,FOLLOW_57_in_situation1447); 
            	        	int alt17 = 2;
            	        	switch ( input.LA(1) ) 
            	        	{
            	        	    case NOT:
            	        	    case ABORT:
            	        	    case WEAK:
            	        	    case 50:
            	        	    // Same lookahead as the guard in conditional_subtree; an empty
            	        	    // '[]' leaves con null.
            	        	    case 51:
            	        		{
            	        	        alt17 = 1;
            	        	        }
            	        	        break;
            	        	}

            	        	switch (alt17) 
            	        	{
            	        	    case 1:
            	        	        {
            	        	        	PushFollow(FOLLOW_conditions_in_situation1451);
            	        	        	con = conditions();
            	        	        	state._fsp--;

            	        	        }
            	        	        break;

            	        	}

            	        	Match(input,58,FOLLOW_58_in_situation1454); 
            	        }
            	        break;

            	}

            	Match(input,60,FOLLOW_60_in_situation1458); 
            	do 
            	{
            	    int alt19 = 2;
            	    // Unlike root and select, the body also accepts PHASE (66), which
            	    // situation_inside turns into a phase scope.
            	    switch ( input.LA(1) ) 
            	    {
            	    case IDENTIFIER:
            	    case 57:
            	    case 59:
            	    case 62:
            	    case 63:
            	    case 64:
            	    case 65:
            	    case 66:
            		{
            	        alt19 = 1;
            	        }
            	        break;

            	    }

            	    if (alt19 != 1) break;

            	    PushFollow(FOLLOW_situation_inside_in_situation1461);
            	    x = situation_inside();
            	    state._fsp--;

            	    retval.insides.Add(x);
            	} while (true);

            	Match(input,61,FOLLOW_61_in_situation1467); 

            	    var main_behaviors = new BehaviorTree.ConditionScope();
            	    // Assigns the insides list itself, so main_behaviors and retval.insides refer
            	    // to the same list object.
            	    main_behaviors.Behaviors = retval.insides;
            	    // Mask 0 means no modifier: this branch requires IsInSituation to hold for the
            	    // name and variable.
            	    main_behaviors.Conditions.Add( BehaviorTreeParser.Instance.ResolveCondition( new BehaviorTree.Invocation( "IsInSituation", new object[] { n, v } ), 0, null, this ) );

            	    var new_behaviors = new BehaviorTree.ConditionScope();
            	    new_behaviors.Conditions.AddRange( con ?? new List<BehaviorTree.ConditionInfo>() );
            	    // Mask 1 is the bit condition_modifiers sets for NOT, so this branch requires
            	    // the user's guard conditions followed by a negated IsInSituation before
            	    // JoinSituation.
            	    new_behaviors.Conditions.Add( BehaviorTreeParser.Instance.ResolveCondition( new BehaviorTree.Invocation( "IsInSituation", new object[] { n, v } ), 1, null, this ) );
            	    new_behaviors.Behaviors.Add( BehaviorTreeParser.Instance.ResolveBehavior( new BehaviorTree.Invocation( "JoinSituation", new object[] { n, v } ), this ) );

            	    var create_behaviors = new BehaviorTree.ConditionScope();
            	    // This branch does not use the user's guard: it requires SituationExists, then
            	    // negated IsInSituation and negated IsSituationFull, before its JoinSituation.
            	    create_behaviors.Conditions.Add( BehaviorTreeParser.Instance.ResolveCondition( new BehaviorTree.Invocation( "SituationExists", new object[] { n, v } ), 0, null, this ) );
            	    create_behaviors.Conditions.Add( BehaviorTreeParser.Instance.ResolveCondition( new BehaviorTree.Invocation( "IsInSituation", new object[] { n, v } ), 1, null, this ) );
            	    create_behaviors.Conditions.Add( BehaviorTreeParser.Instance.ResolveCondition( new BehaviorTree.Invocation( "IsSituationFull", new object[] { n, v } ), 1, null, this ) );
            	    create_behaviors.Behaviors.Add( BehaviorTreeParser.Instance.ResolveBehavior( new BehaviorTree.Invocation( "JoinSituation", new object[] { n, v } ), this ) );

            	    retval.result.Behaviors.Add( main_behaviors );
            	    retval.result.Behaviors.Add( new_behaviors );
            	    retval.result.Behaviors.Add( create_behaviors );
            	    // LT(-1) is the last consumed token, the closing '}'.
            	    retval.Stop = input.LT(-1);

            	    // Resets the shared role counter after the body, so ROLE blocks in the next
            	    // situation number from 0 again, while roles within this situation were
            	    // numbered consecutively across all of its phases.
            	    Tree.RoleIndex = 0;
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "situation"

    // $ANTLR start "situation_inside"
    public object situation_inside()
    {   

		// A situation body item is either a guarded subtree or a PHASE block (66); any other token
		// throws NoViableAltException and result stays null.
		object result = null;
		BehaviorTree.ConditionScope c = null;
		BehaviorTree.ConditionScope p = null;

        try 
    	{
            int alt20 = 2;
            switch ( input.LA(1) ) 
            {
            case IDENTIFIER:
            case 57:
            case 59:
            case 62:
            case 63:
            case 64:
            case 65:
            	{
                alt20 = 1;
                }
                break;
            case 66:
            	{
                alt20 = 2;
                }
                break;
            	default:
            	    NoViableAltException nvae_d19s0 =
            	        new NoViableAltException("", 19, 0, input);

            	    throw nvae_d19s0;
            }

            switch (alt20) 
            {
                case 1:
                    {
                    	PushFollow(FOLLOW_conditional_subtree_in_situation_inside1485);
                    	c = conditional_subtree();
                    	state._fsp--;

                    	result = c;
                    }
                    break;
                case 2:
                    {
                    	PushFollow(FOLLOW_phase_in_situation_inside1492);
                    	p = phase();
                    	state._fsp--;

                    	result = p;
                    }
                    break;

            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "situation_inside"

    // $ANTLR start "phase"
    public BehaviorTree.ConditionScope phase()
    {   

		// Parses PHASE '(' NUMBER ')' ':' '{' items '}' into a scope whose children are its
		// guarded subtrees and roles, guarded by one IsInPhase condition with no modifiers.
		BehaviorTree.ConditionScope result = new BehaviorTree.ConditionScope();
		
        IToken n = null;
		object x = null;

        try 
    	{
            {
            	Match(input,66,FOLLOW_66_in_phase1512); 
            	Match(input,54,FOLLOW_54_in_phase1514); 
            	// Only a NUMBER is accepted; its text must read as an unsigned integer for the
            	// condition built below.
            	n = (IToken)Match(input, NUMBER, FOLLOW_NUMBER_in_phase1516); 
            	Match(input,55,FOLLOW_55_in_phase1518); 
            	// Token 67 is the ':' between the phase header and its braces.
            	Match(input,67,FOLLOW_67_in_phase1520); 
            	Match(input,60,FOLLOW_60_in_phase1522); 
            	do 
            	{
            	    int alt21 = 2;
            	    // The body accepts ROLE (68) in addition to the guarded-subtree starts; a
            	    // nested PHASE does not continue the loop.
            	    switch ( input.LA(1) ) 
            	    {
            	    case IDENTIFIER:
            	    case 57:
            	    case 59:
            	    case 62:
            	    case 63:
            	    case 64:
            	    case 65:
            	    case 68:
            		{
            	        alt21 = 1;
            	        }
            	        break;

            	    }

            	    if (alt21 != 1) break;

            	    PushFollow(FOLLOW_phase_inside_in_phase1525);
            	    x = phase_inside();
            	    state._fsp--;


            	    												result.Behaviors.Add(x);
            	} while (true);

            	Match(input,61,FOLLOW_61_in_phase1531); 

            	   							// Added after the children are read; PHASE(2): { ... }
            	   							// gets IsInPhase with the uint 2. uint.Parse here uses
            	   							// the current culture, unlike the invariant float
            	   							// parse in constant.
            	   							result.Conditions.Add( BehaviorTreeParser.Instance.ResolveCondition( new BehaviorTree.Invocation( "IsInPhase", new object[] { uint.Parse( n.Text ) } ), 0, null, this) );
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "phase"

    // $ANTLR start "phase_inside"
    public object phase_inside()
    {   

		// A phase body item is a guarded subtree or, when the next token is ROLE (68), a role; any
		// other token throws NoViableAltException and result stays null.
		object result = null;
		BehaviorTree.ConditionScope c = null;
		BehaviorTree.ConditionScope p = null;

        try 
    	{
            int alt22 = 2;
            switch ( input.LA(1) ) 
            {
            case IDENTIFIER:
            case 57:
            case 59:
            case 62:
            case 63:
            case 64:
            case 65:
            	{
                alt22 = 1;
                }
                break;
            case 68:
            	{
                alt22 = 2;
                }
                break;
            	default:
            	    NoViableAltException nvae_d21s0 =
            	        new NoViableAltException("", 21, 0, input);

            	    throw nvae_d21s0;
            }

            switch (alt22) 
            {
                case 1:
                    {
                    	PushFollow(FOLLOW_conditional_subtree_in_phase_inside1549);
                    	c = conditional_subtree();
                    	state._fsp--;

                    	result = c;
                    }
                    break;
                case 2:
                    {
                    	PushFollow(FOLLOW_role_in_phase_inside1556);
                    	p = role();
                    	state._fsp--;

                    	result = p;
                    }
                    break;

            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "phase_inside"

    // $ANTLR start "role"
    public BehaviorTree.ConditionScope role()
    {   

		// Parses ROLE, an optional '(' '@'var ')', ':' and one guarded subtree, then emits two
		// children: that subtree with an added HasRole condition for this role's index and the
		// variable, and a branch running TakeRole with the same index when IsNull holds for the
		// variable.
		BehaviorTree.ConditionScope result = new BehaviorTree.ConditionScope();
		
		    BehaviorTree.Variable v = null;
		    BehaviorTree.ConditionScope x = null;

        try 
    	{
            {
            	Match(input,68,FOLLOW_68_in_role1575); 
            	int alt23 = 2;
            	switch ( input.LA(1) ) 
            	{
            	    // Only '(' (54) starts the variable form; without it v stays null, so HasRole
            	    // gets a null variable and IsNull receives an argument array holding null.
            	    case 54:
            		{
            	        alt23 = 1;
            	        }
            	        break;
            	}

            	switch (alt23) 
            	{
            	    case 1:
            	        {
            	        	Match(input,54,FOLLOW_54_in_role1579); 
            	        	PushFollow(FOLLOW_dynamic_variable_in_role1583);
            	        	v = dynamic_variable();
            	        	state._fsp--;

            	        	Match(input,55,FOLLOW_55_in_role1585); 
            	        }
            	        break;

            	}

            	// Token 67 is the ':' separating the role header from its subtree.
            	Match(input,67,FOLLOW_67_in_role1590); 
            	PushFollow(FOLLOW_conditional_subtree_in_role1594);
            	x = conditional_subtree();
            	state._fsp--;

            	// Post-increment, so the first ROLE after a reset gets 0 and the next 1; two roles
            	// in one phase and one in the next get 0, 1 and 2, leaving RoleIndex at 3 until
            	// situation resets it.
            	int index = Tree.RoleIndex++;
            										// The role condition is appended after any
            										// conditions from the subtree's own guard, and v is
            										// passed in the same position as the '@name ='
            										// variable of a written condition.
            										x.Conditions.Add( BehaviorTreeParser.Instance.ResolveCondition( new BehaviorTree.Invocation( "HasRole", new object[] { index }	), 0, v, this ) );
            										var main_behaviors = new BehaviorTree.ConditionScope();
            										main_behaviors.Conditions.Add( BehaviorTreeParser.Instance.ResolveCondition( new BehaviorTree.Invocation( "IsNull", new object[] { v }), 0, null, this));
            										main_behaviors.Behaviors.Add( BehaviorTreeParser.Instance.ResolveBehavior( new BehaviorTree.Invocation( "TakeRole", new object[] { index } ), this ) );
            										// The guarded subtree is added before the TakeRole
            										// branch, so the scope's children keep that order.
            										result.Behaviors.Add(x);
            										result.Behaviors.Add(main_behaviors);
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "role"

    // $ANTLR start "root"
    public BehaviorTree.ConditionScope root()
    {   
		// Reads guarded subtrees until the next token cannot start one and returns them as
		// children of a new scope; root does not itself require end of input.
		BehaviorTree.ConditionScope result = new BehaviorTree.ConditionScope();

		BehaviorTree.ConditionScope x = null;

        try 
    	{
            {
            	do 
            	{
            	    int alt24 = 2;
            	    // Same start set as select's body: IDENTIFIER, '[', SELECT, SEQUENCE, MATCH,
            	    // INCLUDE and SITUATION; PHASE and ROLE are not accepted at top level.
            	    switch ( input.LA(1) ) 
            	    {
            	    case IDENTIFIER:
            	    case 57:
            	    case 59:
            	    case 62:
            	    case 63:
            	    case 64:
            	    case 65:
            		{
            	        alt24 = 1;
            	        }
            	        break;

            	    }

            	    if (alt24 != 1) break;

            	    		PushFollow(FOLLOW_conditional_subtree_in_root1613);
            	    		x = conditional_subtree();
            	    		state._fsp--;


            	    				result.Behaviors.Add(x);
            	} while (true);

            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "root"

    // $ANTLR start "main"
    public BehaviorTree main()
    {   

		// Entry point: parses the root scope, stores it as Tree.Root and returns the same Tree
		// object the caller assigned, with Errors reflecting any displayed errors; the result
		// stays null only if this rule's own catch runs.
		BehaviorTree result = null;
		BehaviorTree.ConditionScope root15 = null;

        try 
    	{
            {
            	PushFollow(FOLLOW_root_in_main1633);
            	root15 = root();
            	state._fsp--;


            			  // Root is assigned even when nested rules reported errors, because each
            			  // of them recovers and returns a partial scope.
            			  Tree.Root = root15;

            			  result = Tree;
            }

        }
        catch (RecognitionException e)
    	{
            ReportError(e);
            Recover(input,e);
        }
        finally 
    	{
        }
        return result;
    }
    // $ANTLR end "main"

    protected DFA3 dfa3;
	/// <summary>
	/// One predictor for each decision that needs more than one token of lookahead: the argument
	/// loop (dfa3), the condition loop (dfa8), the subtree forms (dfa11) and the bare sequence loop
	/// (dfa14).
	/// </summary>
	protected DFA8 dfa8;
	protected DFA11 dfa11;
	protected DFA14 dfa14;

	/// <summary>
	/// Each predictor keeps this parser as its recognizer so it can report errors through it.
	/// </summary>
	private void InitializeCyclicDFAs()
	{
    	this.dfa3 = new DFA3(this);
    	this.dfa8 = new DFA8(this);
    	this.dfa11 = new DFA11(this);
    	this.dfa14 = new DFA14(this);
	}

    // The generated tables of these four decisions do not fit this grammar's token types (and
    // cannot be unpacked), so each DFA predicts its decision from the rules it decides.

    // Whether the invocation IDENTIFIER '(' ... ')' starting at LA(i) is followed by a ','; an
    // argument holds no ')'.
    static bool CommaAfterInvocation(IIntStream input, int i)
    {
        // For the tokens Foo ( 1 , @x ) , Bar with i = 1, scanning starts after '(' and stops at
        // ')' in position 7; position 8 is ',', so the result is true. Anything other than
        // IDENTIFIER then '(' at i returns false at once.
        if (input.LA(i) != IDENTIFIER || input.LA(i + 1) != 54)
            return false;
        // Stops at the first ')' because no argument form contains one; reaching end of input
        // returns false instead of scanning on.
        for (i += 2; input.LA(i) != 55; i++)
            if (input.LA(i) == EOF)
                return false;
        // Only the single token directly after ')' decides.
        return input.LA(i + 1) == 53;
    }

    protected class DFA3 : DFA
    {
        public DFA3(BaseRecognizer recognizer)
        {
            // decisionNumber identifies this decision in errors reported through the base DFA.
            this.recognizer = recognizer;
            this.decisionNumber = 3;
        }

        // Loops while a ',' follows the argument: a constant is one token, a '@' or '$' name two.
        public override int Predict(IIntStream input)
        {
            // Skips one token for a constant or two for '@' or '$' plus a name, then checks for
            // ','. For @x , 1 it looks at position 3, finds ',' and returns 1; for 5 ) it looks at
            // position 2 and returns 2.
            int next = input.LA(1) == 51 || input.LA(1) == 52 ? 3 : 2;
            return input.LA(next) == 53 ? 1 : 2;
        }

        override public string Description
        {
            // Readable name of the decision that the runtime can use when describing a failed
            // prediction.
            get { return "()* loopback of 188:4: (x= argument ',' )*"; }
        }

    }

    protected class DFA8 : DFA
    {
        public DFA8(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 8;
        }

        // Loops while a ',' follows the condition: ['@' name '='] modifiers invocation.
        public override int Predict(IIntStream input)
        {
            // A target '@' name '=' takes three tokens, so the invocation is sought from position
            // 4, after any modifiers. For @t = NOT Foo ( ) , Bar ( ), the scan skips NOT to reach
            // Foo at 5 and finds ',' after ')', returning 1.
            int i = input.LA(1) == 51 ? 4 : 1;
            while (input.LA(i) == NOT || input.LA(i) == ABORT || input.LA(i) == WEAK)
                i++;
            return CommaAfterInvocation(input, i) ? 1 : 2;
        }

        override public string Description
        {
            get { return "()* loopback of 204:4: (x= condition ',' )*"; }
        }

    }

    protected class DFA11 : DFA
    {
        public DFA11(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 11;
        }

        // A keyword picks its alternative; an invocation with a ',' after it starts a sequence.
        public override int Predict(IIntStream input)
        {
            // A keyword alone decides; for IDENTIFIER, a comma after the first call selects the
            // bare sequence form (2), otherwise a single behavior (1).
            switch (input.LA(1))
            {
            case IDENTIFIER:
                return CommaAfterInvocation(input, 1) ? 2 : 1;
            case 59:
                return 3;
            case 62:
                return 2;
            case 63:
                return 4;
            case 64:
                return 5;
            case 65:
                return 6;
            }
            // The base DFA reports and throws NoViableAltException here when not backtracking; if
            // it returns instead, 0 matches no case in subtree, which keeps its empty scope.
            NoViableAlt(0, input);
            return 0;
        }

        override public string Description
        {
            get { return "215:1: subtree returns [BehaviorTree.ConditionScope result = new BehaviorTree.ConditionScope()] : ( behavior | sequence | select | match | include | situation );"; }
        }

    }

    protected class DFA14 : DFA
    {
        public DFA14(BaseRecognizer recognizer)
        {
            this.recognizer = recognizer;
            this.decisionNumber = 14;
        }

        // Loops while a ',' follows the behavior.
        public override int Predict(IIntStream input)
        {
            // For A ( ) , B ( ) , C ( ) this returns 1 at A and at B, and 2 at C, so C is read as
            // the final behavior.
            return CommaAfterInvocation(input, 1) ? 1 : 2;
        }

        override public string Description
        {
            get { return "()+ loopback of 231:4: (x= behavior ',' )+"; }
        }

    }
 

    /// <summary>
    /// Follow sets: each bit set holds the token types allowed after the named element in the named
    /// rule and is passed to Match or PushFollow so recovery knows where to resynchronize. They
    /// must change along with the grammar whenever a rule's structure changes.
    /// </summary>
    public static readonly BitSet FOLLOW_STRING_in_string_value583 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EAIEventType_in_constant604 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EAISharedEventType_in_constant621 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EAIGoal_in_constant632 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EAct_in_constant654 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EGenericReactionType_in_constant671 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EGameTension_in_constant680 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EAIModifiers_in_constant697 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_ECombatStyle_in_constant708 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EActorMood_in_constant725 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EKnownEntityType_in_constant744 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EActorType_in_constant757 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EActorRank_in_constant776 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EActorResponseLevel_in_constant795 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_EDynamicVariable_in_constant805 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_ESituationType_in_constant818 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_ESituationRole_in_constant829 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_ESituationJoinReason_in_constant840 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_ERunOrWalk_in_constant849 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_ESpeechPriority_in_constant861 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_NUMBER_in_constant875 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_string_value_in_constant898 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_IDENTIFIER_in_constant915 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_51_in_dynamic_variable944 = new BitSet(new ulong[]{0x0004000000000000UL});
    public static readonly BitSet FOLLOW_IDENTIFIER_in_dynamic_variable946 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_52_in_scene_reference963 = new BitSet(new ulong[]{0x0004000000000000UL});
    public static readonly BitSet FOLLOW_IDENTIFIER_in_scene_reference965 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_constant_in_argument982 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_dynamic_variable_in_argument989 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_scene_reference_in_argument996 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_argument_in_arguments1016 = new BitSet(new ulong[]{0x0020000000000000UL});
    public static readonly BitSet FOLLOW_53_in_arguments1018 = new BitSet(new ulong[]{0x001FFFFFC8000000UL});
    public static readonly BitSet FOLLOW_argument_in_arguments1027 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_IDENTIFIER_in_invocation1045 = new BitSet(new ulong[]{0x0040000000000000UL});
    public static readonly BitSet FOLLOW_54_in_invocation1047 = new BitSet(new ulong[]{0x009FFFFFC8000000UL});
    public static readonly BitSet FOLLOW_arguments_in_invocation1049 = new BitSet(new ulong[]{0x0080000000000000UL});
    public static readonly BitSet FOLLOW_55_in_invocation1052 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_NOT_in_condition_modifiers1075 = new BitSet(new ulong[]{0x0000000000000072UL});
    public static readonly BitSet FOLLOW_ABORT_in_condition_modifiers1083 = new BitSet(new ulong[]{0x0000000000000072UL});
    public static readonly BitSet FOLLOW_WEAK_in_condition_modifiers1091 = new BitSet(new ulong[]{0x0000000000000072UL});
    public static readonly BitSet FOLLOW_dynamic_variable_in_condition1112 = new BitSet(new ulong[]{0x0100000000000000UL});
    public static readonly BitSet FOLLOW_56_in_condition1114 = new BitSet(new ulong[]{0x0004000000000070UL});
    public static readonly BitSet FOLLOW_condition_modifiers_in_condition1118 = new BitSet(new ulong[]{0x0004000000000070UL});
    public static readonly BitSet FOLLOW_invocation_in_condition1121 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_condition_in_conditions1141 = new BitSet(new ulong[]{0x0020000000000000UL});
    public static readonly BitSet FOLLOW_53_in_conditions1143 = new BitSet(new ulong[]{0x000C000000000070UL});
    public static readonly BitSet FOLLOW_condition_in_conditions1152 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_invocation_in_behavior1170 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_57_in_conditional_subtree1195 = new BitSet(new ulong[]{0x040C000000000070UL});
    public static readonly BitSet FOLLOW_conditions_in_conditional_subtree1197 = new BitSet(new ulong[]{0x0400000000000000UL});
    /// <summary>
    /// A set built from two array words includes token types of 64 or more, the INCLUDE through
    /// ROLE literals, which cannot fit in the first word.
    /// </summary>
    public static readonly BitSet FOLLOW_58_in_conditional_subtree1200 = new BitSet(new ulong[]{0xC804000000000070UL,0x0000000000000003UL});
    public static readonly BitSet FOLLOW_subtree_in_conditional_subtree1204 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_behavior_in_subtree1228 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_sequence_in_subtree1238 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_select_in_subtree1248 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_match_in_subtree1260 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_include_in_subtree1273 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_situation_in_subtree1284 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_59_in_select1303 = new BitSet(new ulong[]{0x1000000000000000UL});
    public static readonly BitSet FOLLOW_60_in_select1305 = new BitSet(new ulong[]{0xEA04000000000070UL,0x0000000000000003UL});
    public static readonly BitSet FOLLOW_conditional_subtree_in_select1308 = new BitSet(new ulong[]{0xEA04000000000070UL,0x0000000000000003UL});
    public static readonly BitSet FOLLOW_61_in_select1314 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_62_in_sequence1329 = new BitSet(new ulong[]{0x1000000000000000UL});
    public static readonly BitSet FOLLOW_60_in_sequence1331 = new BitSet(new ulong[]{0x2004000000000070UL});
    public static readonly BitSet FOLLOW_behavior_in_sequence1334 = new BitSet(new ulong[]{0x2004000000000070UL});
    public static readonly BitSet FOLLOW_61_in_sequence1340 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_behavior_in_sequence1348 = new BitSet(new ulong[]{0x0020000000000000UL});
    public static readonly BitSet FOLLOW_53_in_sequence1350 = new BitSet(new ulong[]{0x0004000000000070UL});
    public static readonly BitSet FOLLOW_behavior_in_sequence1359 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_63_in_match1377 = new BitSet(new ulong[]{0x0040000000000000UL});
    public static readonly BitSet FOLLOW_54_in_match1379 = new BitSet(new ulong[]{0x0000000040000000UL});
    public static readonly BitSet FOLLOW_string_value_in_match1381 = new BitSet(new ulong[]{0x0080000000000000UL});
    public static readonly BitSet FOLLOW_55_in_match1383 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_64_in_include1400 = new BitSet(new ulong[]{0x0040000000000000UL});
    public static readonly BitSet FOLLOW_54_in_include1402 = new BitSet(new ulong[]{0x0000000040000000UL});
    public static readonly BitSet FOLLOW_string_value_in_include1404 = new BitSet(new ulong[]{0x0080000000000000UL});
    public static readonly BitSet FOLLOW_55_in_include1406 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_65_in_situation1430 = new BitSet(new ulong[]{0x0040000000000000UL});
    public static readonly BitSet FOLLOW_54_in_situation1432 = new BitSet(new ulong[]{0x0000000040000000UL});
    public static readonly BitSet FOLLOW_string_value_in_situation1436 = new BitSet(new ulong[]{0x0020000000000000UL});
    public static readonly BitSet FOLLOW_53_in_situation1438 = new BitSet(new ulong[]{0x0008000000000000UL});
    public static readonly BitSet FOLLOW_dynamic_variable_in_situation1442 = new BitSet(new ulong[]{0x0080000000000000UL});
    public static readonly BitSet FOLLOW_55_in_situation1444 = new BitSet(new ulong[]{0x1200000000000000UL});
    public static readonly BitSet FOLLOW_57_in_situation1447 = new BitSet(new ulong[]{0x040C000000000070UL});
    public static readonly BitSet FOLLOW_conditions_in_situation1451 = new BitSet(new ulong[]{0x0400000000000000UL});
    public static readonly BitSet FOLLOW_58_in_situation1454 = new BitSet(new ulong[]{0x1000000000000000UL});
    public static readonly BitSet FOLLOW_60_in_situation1458 = new BitSet(new ulong[]{0xEA04000000000070UL,0x0000000000000007UL});
    public static readonly BitSet FOLLOW_situation_inside_in_situation1461 = new BitSet(new ulong[]{0xEA04000000000070UL,0x0000000000000007UL});
    public static readonly BitSet FOLLOW_61_in_situation1467 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_conditional_subtree_in_situation_inside1485 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_phase_in_situation_inside1492 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_66_in_phase1512 = new BitSet(new ulong[]{0x0040000000000000UL});
    public static readonly BitSet FOLLOW_54_in_phase1514 = new BitSet(new ulong[]{0x0000000008000000UL});
    public static readonly BitSet FOLLOW_NUMBER_in_phase1516 = new BitSet(new ulong[]{0x0080000000000000UL});
    public static readonly BitSet FOLLOW_55_in_phase1518 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000008UL});
    public static readonly BitSet FOLLOW_67_in_phase1520 = new BitSet(new ulong[]{0x1000000000000000UL});
    public static readonly BitSet FOLLOW_60_in_phase1522 = new BitSet(new ulong[]{0xEA04000000000070UL,0x0000000000000013UL});
    public static readonly BitSet FOLLOW_phase_inside_in_phase1525 = new BitSet(new ulong[]{0xEA04000000000070UL,0x0000000000000013UL});
    public static readonly BitSet FOLLOW_61_in_phase1531 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_conditional_subtree_in_phase_inside1549 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_role_in_phase_inside1556 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_68_in_role1575 = new BitSet(new ulong[]{0x0040000000000000UL,0x0000000000000008UL});
    public static readonly BitSet FOLLOW_54_in_role1579 = new BitSet(new ulong[]{0x0008000000000000UL});
    public static readonly BitSet FOLLOW_dynamic_variable_in_role1583 = new BitSet(new ulong[]{0x0080000000000000UL});
    public static readonly BitSet FOLLOW_55_in_role1585 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000008UL});
    public static readonly BitSet FOLLOW_67_in_role1590 = new BitSet(new ulong[]{0xCA04000000000070UL,0x0000000000000003UL});
    public static readonly BitSet FOLLOW_conditional_subtree_in_role1594 = new BitSet(new ulong[]{0x0000000000000002UL});
    public static readonly BitSet FOLLOW_conditional_subtree_in_root1613 = new BitSet(new ulong[]{0xCA04000000000072UL,0x0000000000000003UL});
    public static readonly BitSet FOLLOW_root_in_main1633 = new BitSet(new ulong[]{0x0000000000000002UL});

}
}
