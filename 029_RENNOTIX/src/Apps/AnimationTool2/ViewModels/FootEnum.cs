namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// The foot of a generated footstep (ZAT2Controller's m_eFoot): 0 is the left foot.
    /// </summary>
    public enum FootEnum
    {
        Left,
        Right
    }
}
