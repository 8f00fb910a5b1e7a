/*
 * Pairs a fabrication part compare type with a display label and an Ignore flag; the parameterless
 * constructor leaves DisplayName null.
 */
using Autodesk.Revit.DB.Fabrication;

public class ElementComparer {
    public bool Ignore { get; set; }
    public FabricationPartCompareType CompareType { get; set; }
    public string DisplayName { get; }

    public ElementComparer() { }

    public ElementComparer(FabricationPartCompareType t, string d) {
        CompareType = t;
        DisplayName = d;
    }
}
