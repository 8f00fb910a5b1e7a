/*
 * Keeps one formatted coordinate string for Navisworks export in a document's DataStorage.
 * GetSchema returns a process-wide cached schema with a single string field, registering it in a
 * transaction the first time. The read and save methods take a schema as an argument and use the
 * field name that GetSchema defines. Saving reuses the stored entity or creates one inside its own
 * transaction, while reading needs no transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;

namespace RenteRen.Schemas
{
    // Read and Store values used for last exported Navisworks Options Coordinates
    public class NavisworksOptionsExportSchema : BaseSchema
    {
        /// <summary>
        /// Cached for the process after the first lookup or build.
        /// </summary>
        private static Schema _schema;
        private static readonly Guid _guid = new Guid("7131ab20-3f5e-44b7-9122-4ef4e3f124dd");

        // Get formatted coordinate string from previous exports, null if no coordinates saved previously
        public static string GetStoredValue(Document document, Schema schema)
        {
            Entity entity;
            using (DataStorage store = GetDataStorageFromSchema(document, schema))
            {
                entity = store.GetEntity(schema);
            }
            // Gives null when the storage holds no valid entity for the schema, so callers can
            // tell that nothing has been saved yet.
            return entity != null && entity.IsValid() ? entity.Get<string>("NavisworksCoordinates") : null;
        }

        // Save NavisworksOptions formatted string to DataStorage
        public static void SaveNavisworksCoordinates(string coord, Schema schema, Document document)
        {
            using (DataStorage store = GetDataStorageFromSchema(document, schema))
            {
                string transactionName = "SaveNwoSchema";
                using (Transaction t = new Transaction(document, transactionName))
                {
                    t.Start();
                    Entity entity = store.GetEntity(schema);
                    // On the first save there is no entity yet, so a new one is created and then
                    // attached.
                    if (!entity.IsValid())
                        entity = new Entity(schema);

                    entity.Set("NavisworksCoordinates", coord);
                    store.SetEntity(entity);

                    TransactionStatus status = t.Commit();
                    LogTransaction(status, transactionName);
                }
            }
        }

        public static Schema GetSchema(Document document)
        {
            if (_schema == null)
            {
                _schema = Schema.Lookup(_guid);
                // Built only when neither the cache nor the registry has the schema; the build
                // needs an open transaction.
                if (_schema == null)
                {
                    string transactionName = "CreateNavisworksOptionsExportSchema";
                    using (Transaction t = new Transaction(document, transactionName))
                    {
                        t.Start();
                        using (SchemaBuilder builder = NewSchemaBuilder(_guid, "NavisOptionsSchema"))
                        {
                            builder.AddSimpleField("NavisworksCoordinates", typeof(string));

                            _schema = builder.Finish();
                        }
                        TransactionStatus status = t.Commit();
                        LogTransaction(status, transactionName);
                    }
                }
            }
            return _schema;
        }
    }
}
