void $Function($Input IN, out $Output OUT)
{
	OUT.Result = IN.Color;
}
