namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// EAS3 bundle ids (cmd_id of a bundle request).
    /// </summary>
    public enum Bundles
    {
        GUI2 = 411,
    }
}
