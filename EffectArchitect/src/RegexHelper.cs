/*
 * Holds verbose-mode regular expressions that describe HLSL-style variable and function
 * declarations. GetVariables runs the variable pattern over effect source text and returns every
 * match. Callers read the parts of each declaration through the named groups.
 */
using System;
using System.Text.RegularExpressions;

namespace Effect_Architect
{
	internal class RegexHelper
	{
		/// <summary>
		/// Ends on a lookahead for ';', ',' or ')', so the terminator is not consumed. Value uses
		/// the Depth balancing group so nested parentheses are allowed, and the match fails if they
		/// stay unbalanced. For "uniform float4x4 World : WORLD;" the bare-column branch fails at
		/// "x4" and backtracks, which yields StorageClass uniform, Type float, Columns 4, Rows 4,
		/// Name World and Semantic WORLD.
		/// </summary>
		private const string VARIABLE = @"(?x:
	# (optional) storage class modifiers
	(?:(?<StorageClass>extern|nointerpolate|precise|shared|static|uniform|volatile)\s+)*
	# (optional) type modifiers
	(?:(?<TypeModifier>const|row_major|column_major)\s+)*
	# (required) type
	(?:
		# built-in alias alias
		(?:(?<Type>bool|u?int|half|float)(?:(?<Columns>[1-4])|(?<Columns>[1-4])x(?<Rows>[1-4]))?)|
		# vector type
		(?:vector<\s*(?<Type>bool|u?int|half|float)\s*,\s*(?<Columns>[1-4])\s*>)|
		# matrix type
		(?:matrix<\s*(?<Type>bool|u?int|half|float)\s*,\s*(?<Columns>[1-4])\s*,\s*(?<Rows>[1-4])\s*>)
	)\s+
	# (required) name
	(?<Name>[A-Za-z_][A-Za-z0-9_]*)\s*
	# (optional) array size
	(?:[[](?<ArraySize>[0-9]*)[]])*\s*
	# (optional) binding semantic
	(?:[:]\s*(?<Semantic>[A-Za-z_][A-Za-z0-9_]*)\s*)*
	# (optional) annotations
	(?:<\s*(?:(?<Annotations>[^<>;]*);\s*)*>\s*)?
	# (optional) initial value
	(?:[=]\s*(?<Value>(?>[^();:,]+|[(](?<Depth>)|[)](?<-Depth>))*(?(Depth)(?!))))?
	# (optional) register binding
	(?:[:]\s*(?<Register>register\s*[(]\s*
		# shader profile
		(?:(?:ps|vs)(?:_2_[x0]|_3_0)?\s*,)?\s*
		# target register
		c[0-9]*\s*
	[)])\s*)*\s*
	# (required) end declaration sequences
	(?=;|,|[)])
)";

		/// <summary>
		/// Adds a user-defined identifier as a return or argument type and captures each argument
		/// in the Arg groups. The body is either ';' for a prototype or a brace block whose nesting
		/// FunctionDepth balances.
		/// </summary>
		private const string FUNCTION = @"(?x:
	# (optional) modifiers
	(?:inline\s+)?(?:precise\s+)?
	# (required) return value
	(?:
		(?:
			(?<Type>bool|u?int|half|float)
			(?:(?<Columns>[1-4])|(?<Columns>[1-4])x(?<Rows>[1-4]))?
		)|
		# vector type
		(?:vector<\s*
			(?<Type>bool|u?int|half|float)\s*,\s*
			(?<Columns>[1-4])\s*
		>)|
		# matrix type
		(?:matrix<\s*
			(?<Type>bool|u?int|half|float)\s*,\s*
			(?<Columns>[1-4])\s*,\s*
			(?<Rows>[1-4])\s*
		>)|
		# user defined type
		(?<Type>[A-Za-z_][A-Za-z0-9_]*)
	)\s+
	# (required) name
	(?<Name>[A-Za-z_][A-Za-z0-9_]*)\s*
	# (optional) arguments
	(?>[(](?<Arguments>\s*
		(?:
			# (Optional) input modifier
			(?:(?<ArgInputModifier>inout|in|out|uniform)\s+)?
			# (required) type
			(?:
				(?:
					(?<ArgType>bool|u?int|half|float)
					(?:(?<ArgColumns>[1-4])|(?<ArgColumns>[1-4])x(?<ArgRows>[1-4]))?
				)|
				# vector type
				(?:vector<\s*
					(?<ArgType>bool|u?int|half|float)\s*,\s*
					(?<ArgColumns>[1-4])\s*
				>)|
				# matrix type
				(?:matrix<\s*
					(?<ArgType>bool|u?int|half|float)\s*,\s*
					(?<ArgColumns>[1-4])\s*,\s*
					(?<ArgRows>[1-4])\s*
				>)|
				# user defined type
				(?<ArgType>[A-Za-z_][A-Za-z0-9_]*)
			)\s+
			# (required) name
			(?<ArgName>[A-Za-z_][A-Za-z0-9_]*)\s*
			# (optional) binding semantic
			(?:[:]\s*(?<ArgSemantic>[A-Za-z_][A-Za-z0-9_]*)\s*)?
			# (optional) initial value
			(?:[=]\s*(?<ArgValue>(?>[^();:,]+|[(](?<ArgDepth>)|[)](?<-ArgDepth>))*(?(ArgDepth)(?!))))?
			
		,?\s*)*\s*
	)[)])\s*
	# (optional) binding semantic
	(?:[:]\s*(?<Semantic>[A-Za-z_][A-Za-z0-9_]*)\s*)?
    # (optional) function body
	(?<FunctionBody>;|[{](?>[^{}]+|[{](?<FunctionDepth>)|[}](?<-FunctionDepth>))*(?(FunctionDepth)(?!))[}])
)";

		public static MatchCollection GetVariables(string effectCode)
		{
			// Uses default options, so case matters; the (?x:) group inside the pattern turns on
			// whitespace and comment skipping. A null effectCode throws ArgumentNullException.
			return Regex.Matches(effectCode, VARIABLE);
		}
	}
}
