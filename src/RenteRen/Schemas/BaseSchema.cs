/*
 * Finds or creates the DataStorage element that carries a given Extensible Storage schema, reports
 * transactions that did not commit, and starts schema builders with shared settings. All members
 * are static, so callers use them without an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenteRen.Libs;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

namespace RenteRen.Schemas
{
    public class BaseSchema
    {
        protected readonly string VENDOR_ID = "TODO";

        public BaseSchema() { }
        
        /// <summary>
        /// Scans every DataStorage in the document and returns the first one holding a valid entity
        /// of the schema. If none has one, it creates an element in its own committed transaction.
        /// That new element carries no entity of the schema, so another call creates yet another
        /// element until a caller sets one.
        /// </summary>
        public static DataStorage GetDataStorageFromSchema(Document document, Schema schema)
        {
            List<DataStorage> dataStorages;
            using (var collector = new FilteredElementCollector(document))
            {
                dataStorages = collector
                    .OfClass(typeof(DataStorage))
                    .Cast<DataStorage>()
                    .Where(e => e.GetEntity(schema).IsValid())
                    .ToList();
            }

            DataStorage dataStorageElement;

            if (dataStorages.Count() > 0)
            {
                dataStorageElement = dataStorages.First();
            }
            else
            {
                using (Transaction t = new Transaction(document, "CreateDataStorage"))
                {
                    t.Start();
                    dataStorageElement = DataStorage.Create(document);
                    t.Commit();
                }
            }
            return dataStorageElement;
        }
        
        /// <summary>
        /// Does nothing for Committed. Any other status opens a dialog and writes a log line. For
        /// example, RolledBack on a transaction named Save logs "(TransactionStatusError Save
        /// RolledBack)".
        /// </summary>
        public static void LogTransaction(TransactionStatus ts, string transactionName)
        {
            if (ts != TransactionStatus.Committed) {
                string name = Enum.GetName(typeof(TransactionStatus), ts);
                TaskDialog.Show("Error Processing Transaction", string.Format("Transaction {0} Not Commited Successfully.\nTransaction Status: {1}", transactionName, name));
                Util.Log(string.Format("(TransactionStatusError {0} {1})", transactionName, name));
            }
        }

        protected static SchemaBuilder NewSchemaBuilder(Guid guid, string schemaName)
        {
            SchemaBuilder builder = new SchemaBuilder(guid);
            // Spaces are removed from the name, so "Numbering Config" becomes "NumberingConfig".
            builder.SetSchemaName(schemaName.Replace(" ", ""));
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Public);
            return builder;
        }
        
    }

}
