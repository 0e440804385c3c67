namespace RENNOTIX.Tools.Base.Wreckit
{
}
