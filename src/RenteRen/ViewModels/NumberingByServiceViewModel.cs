/*
 * Pairs each fabrication service with a start number and a current number and keeps the pairs in
 * an observable collection.
 */
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using RenteRen.Libs;

namespace RenteRen.ViewModels
{
    public class NumberingByServiceViewModel : BaseViewModel
    {
        public ObservableCollection<FabricationServiceNumber> Services;
    }

    public class FabricationServiceNumber
    {
        public FabricationService FabricationService { get; set; }
        public int StartNumber { get; set; }
        public int CurrentNumber { get; set; }
        /// <summary>
        /// Only the service is set, so StartNumber and CurrentNumber begin at 0.
        /// </summary>
        public FabricationServiceNumber(FabricationService fs)
        {
            FabricationService = fs;
        }
    }
}
