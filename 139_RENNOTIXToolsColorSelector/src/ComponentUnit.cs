/*
 * Lists the units a color component value can be shown in.
 */
using System.Windows.Forms;

namespace RENNOTIX.Tools.ColorSelector
{
internal enum ComponentUnit
{
	Degree,
	Percentage,
	Value,
}
}
