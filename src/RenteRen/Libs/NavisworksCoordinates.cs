namespace RenteRen.Libs
{
    /// <summary>
    /// Default is -1, so Internal is 0 and Shared is 1.
    /// </summary>
    public enum NavisworksCoordinates
    {
        Default = -1,
        Internal, // 1:1 with Revit coordinates
        Shared    // External to Revit coordinates (set in Revit)
    }
}
