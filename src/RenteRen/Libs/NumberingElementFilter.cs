/*
 * Provides a Revit selection filter driven by a supplied predicate, plus static predicates that
 * sort fabrication parts into hangers, ducts and pipes, straight or not. AllowElement hands each
 * element to the stored condition, and every reference passes, so only the element test narrows a
 * pick.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;

namespace RenteRen.Libs
{
    public class NumberingElementFilter : ISelectionFilter
    {
        public Func<Element, bool> Condition;

        public NumberingElementFilter(Func<Element, bool> condition) => Condition = condition.Invoke;

        public bool AllowElement(Element elem) => Condition.Invoke(elem);

        public bool AllowReference(Reference refer, XYZ pos) => true;

        /// <summary>
        /// Matches the exact runtime type, so a type derived from FabricationPart would not pass.
        /// </summary>
        public static Func<Element, bool> FabricationElementFilter = e => e.GetType() == typeof(FabricationPart);

        public static bool IsFabricationPart(Element f) => f.GetType() == typeof(FabricationPart);

        public static bool IsAHanger(Element f) => IsFabricationPart(f) && ((FabricationPart)f).IsAHanger();

        /// <summary>
        /// The type test comes first, and &amp;&amp; stops before the casts for any other element.
        /// Duct predicates keep non-hanger parts in the HVAC domain; IsMepDuct accepts straights
        /// and non-straights alike.
        /// </summary>
        public static bool IsMepDuct(Element f) => IsFabricationPart(f) && !((FabricationPart)f).IsAHanger() && ((FabricationPart)f).DomainType == ConnectorDomainType.Hvac;

        public static bool IsNotStraightMepDuct(Element f) => IsFabricationPart(f) && !((FabricationPart)f).IsAHanger() && !((FabricationPart)f).IsAStraight() && ((FabricationPart)f).DomainType == ConnectorDomainType.Hvac;

        public static bool IsStraightMepDuct(Element f) => IsFabricationPart(f) && !((FabricationPart)f).IsAHanger() && ((FabricationPart)f).IsAStraight() && ((FabricationPart)f).DomainType == ConnectorDomainType.Hvac;

        /// <summary>
        /// Same split as the duct predicates, but for the piping domain.
        /// </summary>
        public static bool IsMepPipe(Element f) => IsFabricationPart(f) && !((FabricationPart)f).IsAHanger() && ((FabricationPart)f).DomainType == ConnectorDomainType.Piping;

        public static bool IsNotStraightMepPipe(Element f) => IsFabricationPart(f) && !((FabricationPart)f).IsAHanger() && !((FabricationPart)f).IsAStraight() && ((FabricationPart)f).DomainType == ConnectorDomainType.Piping;

        public static bool IsStraightMepPipe(Element f) => IsFabricationPart(f) && !((FabricationPart)f).IsAHanger() && ((FabricationPart)f).IsAStraight() && ((FabricationPart)f).DomainType == ConnectorDomainType.Piping;
    }
}
