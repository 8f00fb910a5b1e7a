/*
 * Shows the details of one fabrication part. Assigning FabricationPart rebuilds two bound lists:
 * label/value rows for the part's properties and the part's connectors labelled C1, C2 and so on.
 * The passed FabricationConfiguration turns numeric ids for specification, material, insulation,
 * service type and connector into names. The WorksetTable turns the workset id into a name. Close
 * and Reselect only call delegates that the owning window supplies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenteRen.Libs;

namespace RenteRen.ViewModels
{
    public class ElementDataViewModel : BaseViewModel
    {
        FabricationConfiguration _fabricationConfiguration;
        WorksetTable _worksetTable;

        FabricationPart _fabricationPart;
        public FabricationPart FabricationPart
        {
            get { return _fabricationPart; }
            // The part is stored before the two lists are rebuilt because both builders read
            // FabricationPart. Assigning null makes them throw, since they dereference the part
            // without a check. The computed properties below raise no change notice of their own,
            // so the view sees new values only through the two replaced collections.
            set
            {
                SetProperty(ref _fabricationPart, value); 
                SetFabricationPartProperties();
                SetConnectorProperties();
            }
        }

        ObservableCollection<KeyValuePair<string, string>> _fabricationPartProperties;
        public ObservableCollection<KeyValuePair<string, string>> FabricationPartProperties
        {
            get { return _fabricationPartProperties; }
            set { SetProperty(ref _fabricationPartProperties, value); }
        }

        ObservableCollection<ConnectorDisplay> _connectorProperties;
        public ObservableCollection<ConnectorDisplay> Connectors
        {
            get { return _connectorProperties; }
            set { SetProperty(ref _connectorProperties, value); }
        }

        /// <summary>
        /// Must be assigned before CloseCommand runs, because CloseAction invokes it without a null
        /// check.
        /// </summary>
        public Action Close;
        RelayCommand _closeCommand;
        void CloseAction(object param)
        {
            Close();
        }
        /// <summary>
        /// Created on first read and then reused, so every binding shares one command instance.
        /// </summary>
        public RelayCommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand(CloseAction));

        /// <summary>
        /// Must be assigned before ReselectCommand runs, because ReselectAction invokes it without
        /// a null check.
        /// </summary>
        public Action Reselect;
        RelayCommand _reselectCommand;
        void ReselectAction(object param)
        {
            Reselect();
        }
        public RelayCommand ReselectCommand => _reselectCommand ?? (_reselectCommand = new RelayCommand(ReselectAction));

        /// <summary>
        /// Leaves FabricationPart unset. Reading any of the part-backed properties before a part is
        /// assigned throws.
        /// </summary>
        public ElementDataViewModel(FabricationConfiguration cfg,
            WorksetTable worksetTable)
        {
            _fabricationConfiguration = cfg;
            _worksetTable = worksetTable;
        }

        #region Properties
        /// <summary>
        /// Rounded to one decimal with Math.Round's default to-even rule. For example, 12.346
        /// becomes 12.3 and 2.25 becomes 2.2.
        /// </summary>
        public double BottomOfPartElevation => Math.Round(FabricationPart.BottomOfPartElevation, 1);

        public double CenterlineLength => Math.Round(FabricationPart.CenterlineLength, 1);

        public int CutType => FabricationPart.CutType;

        public ConnectorDomainType DomainType => FabricationPart.DomainType;

        public string InsulationSpecification => _fabricationConfiguration.GetInsulationSpecificationName(FabricationPart.InsulationSpecification);

        public string InsulationType => FabricationPart.InsulationType;

        public int ItemCustomId => FabricationPart.ItemCustomId;

        public string ItemNumber => FabricationPart.ItemNumber;

        public ElementId LevelId => FabricationPart.LevelId;

        public double LevelOffset => Math.Round(FabricationPart.LevelOffset, 1);

        public string LiningType => FabricationPart.LiningType;

        public string Material => _fabricationConfiguration.GetMaterialName(FabricationPart.Material);

        public string Name => FabricationPart.Name;

        public string Notes => FabricationPart.Notes;

        public bool Pinned => FabricationPart.Pinned;

        public string ServiceAbbreviation => FabricationPart.ServiceAbbreviation;

        public string ServiceName => FabricationPart.ServiceName;

        public int ServiceType => FabricationPart.ServiceType;

        public string Size => FabricationPart.Size;

        public double Slope => Math.Round(FabricationPart.Slope, 1);

        public int Specification => FabricationPart.Specification;

        public string SpoolName => FabricationPart.SpoolName;

        public double TopOfPartElevation => Math.Round( FabricationPart.TopOfPartElevation, 1);

        public double Weight => Math.Round(FabricationPart.Weight, 1);

        /// <summary>
        /// Fetches the Workset for the part's WorksetId on every read and returns its name.
        /// </summary>
        public string WorksetName => _worksetTable.GetWorkset(FabricationPart.WorksetId).Name;

        #region External Parameters

        /// <summary>
        /// Returns the parameter's display string. It returns an empty string when the part lacks
        /// that parameter, so parts of any kind still fill every row.
        /// </summary>
        string ListParam(BuiltInParameter b)
        {
            Parameter p = FabricationPart.get_Parameter(b);
            return p != null ? p.AsValueString() : "";
        }

        public string Family => ListParam(BuiltInParameter.ELEM_FAMILY_PARAM);

        /// <summary>
        /// A raw negative integer is cast to BuiltInParameter here and in the similar properties
        /// below. ListParam still yields "" if the part has no such parameter.
        /// </summary>
        public string Alias => ListParam((BuiltInParameter)(-1140968));

        public string Angle => ListParam((BuiltInParameter)(-1140911));

        public string BoughtOut => ListParam((BuiltInParameter)(-1140969));

        public string Comments => ListParam(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);

        public string Description => ListParam((BuiltInParameter)(-1010103));

        public string Mark => ListParam(BuiltInParameter.ALL_MODEL_MARK);

        public string PartMaterial => ListParam((BuiltInParameter)(-1140909));

        public string PartNumber => ListParam((BuiltInParameter)(-1154638));

        public string OEM => ListParam((BuiltInParameter)(-1140908));

        public string Status => ListParam((BuiltInParameter)(-1133905));

        #endregion

        #endregion

        #region Properties As KeyValue Pairs

        KeyValuePair<string, string> NewKeyValuePair(string displayName, string property)
        {
            return new KeyValuePair<string, string>(displayName, property);
        }

        /// <summary>
        /// The order of the initializer is the order of rows on screen. Numbers become text through
        /// ToString with the current culture. Specification and service type are turned into names
        /// here, while the Specification and ServiceType properties stay numeric.
        /// </summary>
        private void SetFabricationPartProperties()
        {
            FabricationPartProperties = new ObservableCollection<KeyValuePair<string, string>>()
            {
                NewKeyValuePair("Size", Size),
                NewKeyValuePair("Centerline Length", CenterlineLength.ToString()),
                NewKeyValuePair("Service Name", ServiceName),
                NewKeyValuePair("Specification", _fabricationConfiguration.GetSpecificationName(Specification)),
                NewKeyValuePair("Service Abbreviation", ServiceAbbreviation),
                NewKeyValuePair("Part Material", PartMaterial),
                NewKeyValuePair("Insulation Specification", InsulationSpecification),
                NewKeyValuePair("Insulation Type", InsulationType),
                NewKeyValuePair("Lining Type", LiningType),
                NewKeyValuePair("Top of Part Elev.", TopOfPartElevation.ToString()),
                NewKeyValuePair("Level Offset", LevelOffset.ToString()),
                NewKeyValuePair("Btm of Part Elev.", BottomOfPartElevation.ToString()),
                NewKeyValuePair("Family", Family),
                NewKeyValuePair("Name", Name),
                NewKeyValuePair("Spool Name", SpoolName),
                NewKeyValuePair("Domain Type", DomainType.ToString()),
                NewKeyValuePair("Angle", Angle),
                NewKeyValuePair("Cut Type", CutType.ToString()),
                NewKeyValuePair("Pinned", Pinned.ToString()),
                NewKeyValuePair("Slope", Slope.ToString()),
                NewKeyValuePair("Weight", Weight.ToString()),
                NewKeyValuePair("Workset", WorksetName),
                NewKeyValuePair("Item Custom ID", ItemCustomId.ToString()),
                NewKeyValuePair("Item Number", ItemNumber),
                NewKeyValuePair("Fabrication Notes", Notes),
                NewKeyValuePair("Comments", Comments),
                NewKeyValuePair("Alias", Alias),
                NewKeyValuePair("Mark", Mark),
                NewKeyValuePair("Part Number", PartNumber),
                NewKeyValuePair("Level Id", LevelId.ToString()),
                NewKeyValuePair("Material", Material),
                NewKeyValuePair("Service Type", _fabricationConfiguration.GetServiceTypeName(ServiceType)),
                NewKeyValuePair("Bought Out", BoughtOut),
                NewKeyValuePair("Description", Description),
                NewKeyValuePair("OEM", OEM),
                NewKeyValuePair("Status", Status)
            };
        }

        #endregion

        #region Connector Properties as KeyValue Pairs

        /// <summary>
        /// Numbers connectors from 1 in the iterator's order. For example, a part with two
        /// connectors gives C1 and C2, each paired with the configuration's name for its body
        /// connector id. The list is built locally and then assigned once, so the view sees a
        /// single replacement.
        /// </summary>
        private void SetConnectorProperties()
        {
            var connectorValues = new ObservableCollection<ConnectorDisplay>();
            ConnectorSetIterator csi = FabricationPart.ConnectorManager.Connectors.ForwardIterator();
            int connectorNumber = 1;
            while (csi.MoveNext())
            {
                var c = csi.Current as Connector;
                var fci = c.GetFabricationConnectorInfo();
                var connectorName = _fabricationConfiguration.GetFabricationConnectorName(fci.BodyConnectorId);
                connectorValues.Add(new ConnectorDisplay(connectorNumber++, connectorName));
            }

            Connectors = connectorValues;
        }
        #endregion
    }


    /// <summary>
    /// One row of the connector list. The parameterless constructor leaves Num and Value null.
    /// </summary>
    public class ConnectorDisplay
    {
        public string Num { get; set; }
        public string Value { get; set; }
        public ConnectorDisplay() { }

        public ConnectorDisplay(int i, string v) {
            Num = string.Format("C{0}",i);
            Value = v;
        }
    }
}
