/*
 * Names an element predicate; omitting the condition substitutes one accepting every element,
 * while the parameterless constructor leaves both properties null.
 */
using System;
using Autodesk.Revit.DB;

public class SelectionFilter {
    public string Name { get; }
    public Func<Element, bool> Condition { get; }

    public SelectionFilter() { }

    public SelectionFilter(string name, Func<Element, bool> cond = null) {
        Name = name;
        Condition = cond ?? TrueFunc;
    }

    private bool TrueFunc(Element p) {
        return true;
    }
}
