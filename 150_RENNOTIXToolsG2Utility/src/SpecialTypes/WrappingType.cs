namespace RENNOTIX.Tools.G2Utility.SpecialTypes
{
}
