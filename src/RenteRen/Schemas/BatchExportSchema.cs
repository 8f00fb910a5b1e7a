/*
 * Keeps per-view lists of Navisworks export settings in Revit extensible storage. Each 3D view
 * carries one entity of the main schema, whose array field holds sub-entities of a second schema
 * with the checked flag, folder and file name. Both schemas are cached in static fields for the
 * process. GetSchema also runs MigrateSchema once per newly seen document, moving views that still
 * carry a single sub-schema entity into a one-element list. SaveExports groups exports by view,
 * clears the entity of views no longer listed and writes each view's list in its own transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using RenteRen.Models;

namespace RenteRen.Schemas
{
    // Export multiple Nwc files for each 3D view
    public class BatchExportSchema : BaseSchema
    {
        /// <summary>
        /// Cached for the process after the first lookup or build, so later calls skip the lookup;
        /// they open a transaction only to migrate a newly seen document.
        /// </summary>
        private static Schema _schema;
        /// <summary>
        /// Only the last migrated document is remembered, so switching back to an earlier document
        /// migrates it again.
        /// </summary>
        private static Document _migratedDocument;
        private static readonly Guid _schema_guid = new Guid("b608eaa2-2ca2-45ec-bce7-25be4a629c6d");
        public static readonly string SCHEMA_NAME = "NwcExportSchema";

        private static Schema _subschema;
        private static readonly Guid _subschema_guid = new Guid("f15ed772-1021-4c05-9197-1e62571a7b7d");
        public static readonly string SUB_SCHEMA_NAME = "NwcExportSubSchema";

        public static readonly string SAVED_EXPORTS = "SavedExports";
        public static readonly string IS_CHECKED = "IsChecked";
        public static readonly string DIRECTORY = "Directory";
        public static readonly string FILENAME = "Filename";

        // Lookup Nwc Exports for given view
        public static IList<NwcExport> GetExportsFromView(Document document, View3D v)
        {
            IList<NwcExport> exports = new List<NwcExport>();
            // Going through GetSchema may first migrate this document's old entries. A view
            // without a stored entity gives an empty list.
            Entity entity = v.GetEntity(GetSchema(document));
            if (entity.IsValid())
            {
                IList<Entity> subEntities = entity.Get<IList<Entity>>(SAVED_EXPORTS);
                foreach (Entity sub in subEntities)
                {
                    exports.Add(new NwcExport
                    {
                        ViewItem = v,
                        IsChecked = sub.Get<bool>(IS_CHECKED),
                        Directory = sub.Get<string>(DIRECTORY),
                        Filename = sub.Get<string>(FILENAME)
                    });
                }
            }
            return exports;
        }

        // Upgrade views that still hold a single export entity to the collection schema
        private static void MigrateSchema(Document document)
        {
            using (FilteredElementCollector collector = new FilteredElementCollector(document))
            {
                List<View3D> views = collector.OfClass(typeof(View3D)).Cast<View3D>().ToList();
                foreach (View3D view in views)
                {
                    // Old data lives on a view as an entity of the sub-schema itself; a valid one
                    // marks the view for migration.
                    Entity entity = view.GetEntity(GetSubSchema(document));

                    // Check if view should be migrated
                    if (entity.IsValid() && view.IsValidObject)
                    {
                        string transactionName = "Store3DView";
                        // Each view is migrated in its own transaction.
                        using (Transaction t = new Transaction(document, transactionName))
                        {
                            t.Start();

                            // Recreate old extensible storage data into "List SubEntity"
                            Entity sub = new Entity(_subschema);
                            sub.Set(IS_CHECKED, entity.Get<bool>(IS_CHECKED));
                            sub.Set(DIRECTORY, entity.Get<string>(DIRECTORY));
                            sub.Set(FILENAME, entity.Get<string>(FILENAME));
                            IList<Entity> list = new List<Entity>{ sub };

                            // Create "List SubEntity" collection and store to view
                            Entity ent = new Entity(GetSchema(document));
                            ent.Set(SAVED_EXPORTS, list);

                            // The view gets the new list entity and loses the old one, so a later
                            // pass finds nothing left to move on it.
                            view.SetEntity(ent);
                            view.DeleteEntity(_subschema);
                            TransactionStatus status = t.Commit();
                            LogTransaction(status, transactionName);
                            t.Dispose();
                        }
                    }
                }
            }
        }

        // Set of values stored at each 3D view
        public static Schema GetSchema(Document document)
        {
            // Building a schema needs an open transaction, so a cached or registered schema is
            // returned first to avoid starting one, once the document's old exports are migrated.
            if (_schema == null) _schema = Schema.Lookup(_schema_guid);
            if (_schema != null)
            {
                if (!document.Equals(_migratedDocument))
                {
                    // The document is marked before migrating, so the GetSchema calls made inside
                    // MigrateSchema take this branch and return without starting migration again.
                    _migratedDocument = document;
                    MigrateSchema(document);
                }
                return _schema;
            }

            // The schema is new to the process, so it is built with one array field whose items
            // use the sub-schema.
            using (Transaction t = new Transaction(document, "CreateBatchExportExtensibleStorage"))
            {
                t.Start();
                using (SchemaBuilder builder = NewSchemaBuilder(_schema_guid, SCHEMA_NAME))
                {
                    FieldBuilder fieldBuilder = builder.AddArrayField(SAVED_EXPORTS, typeof(Entity));
                    fieldBuilder.SetDocumentation("Collection of Nwc Saved Exports in Single View");
                    fieldBuilder.SetSubSchemaGUID(_subschema_guid);

                    _schema = builder.Finish();
                }
                t.Commit();
            }

            // Marked before any migration, so the GetSchema calls inside its transactions return
            // at once.
            _migratedDocument = document;
            _subschema = Schema.Lookup(_subschema_guid);
            // Migration runs only when the sub-schema was already registered. Otherwise the
            // sub-schema is built here and no migration pass is made.
            bool subschema_exists = _subschema != null;
            if (!subschema_exists) _subschema = GetSubSchema(document);
            if (subschema_exists) MigrateSchema(document);

            return _schema;
        }

        // Each subentity in the collection
        private static Schema GetSubSchema(Document document)
        {
            // Checked in order: the cached field, then the registered schema, then a new build in
            // its own transaction.
            if (_subschema != null) return _subschema;

            _subschema = Schema.Lookup(_subschema_guid);
            if (_subschema != null) return _subschema;

            string transactionName = "CreateBatchExportSubSchema";
            using (Transaction t = new Transaction(document, transactionName))
            {
                t.Start();
                using (SchemaBuilder builder = NewSchemaBuilder(_subschema_guid, SUB_SCHEMA_NAME))
                {
                    builder.AddSimpleField(IS_CHECKED, typeof(bool));
                    builder.AddSimpleField(DIRECTORY, typeof(string));
                    builder.AddSimpleField(FILENAME, typeof(string));

                    _subschema = builder.Finish();
                }
                TransactionStatus status = t.Commit();
                LogTransaction(status, transactionName);
            }
            return _subschema;
        }

        // Save Nwc Exports to Document
        public static void SaveExports(Document document, IList<NwcExport> exports)
        {
            if (_schema == null) _schema = GetSchema(document);

            // Groups the exports by view id. Exports A and C on view 1 and B on view 2 give {1:
            // [A, C], 2: [B]}.
            Dictionary<ElementId, IList<NwcExport>> dict = new Dictionary<ElementId, IList<NwcExport>>();
            foreach (NwcExport item in exports)
            {
                IList<NwcExport> temp = new List<NwcExport>();
                ElementId id = item.ViewItem.Id;
                if (dict.ContainsKey(id))
                {
                    // For a view already seen, the existing list replaces the new empty one, so
                    // the item is appended to it.
                    dict.TryGetValue(id, out temp);
                }
                temp.Add(item);

                dict[id] = temp;
            }

            IList<View3D> views;
            using (FilteredElementCollector collector = new FilteredElementCollector(document))
            {
                // Selects views that hold a stored entity but have no entry in the new exports.
                // Their entities are deleted so that removed exports do not remain in the
                // document.
                views = collector.OfClass(typeof(View3D))
                    .Where(v => v.GetEntity(GetSchema(document)).IsValid() && !dict.Keys.Contains(v.Id))
                    .Cast<View3D>().ToList();
            }

            // Delete Exports
            string transactionName = "RemoveBatchExports";
            foreach (View3D view in views)
            {
                using (Transaction t = new Transaction(document, transactionName))
                {
                    t.Start();
                    // Each deletion gets its own transaction.
                    view.DeleteEntity(_schema);

                    TransactionStatus status = t.Commit();
                    LogTransaction(status, transactionName);
                }
            }

            // Store Exports
            foreach (KeyValuePair<ElementId, IList<NwcExport>> pair in dict)
            {
                View3D view = (View3D)document.GetElement(pair.Key);
                // Only views that are still valid are written.
                if (view.IsValidObject)
                {
                    IList<Entity> subEntities = pair.Value.Select(ex =>
                    {
                        Entity tempSubEntity = new Entity(GetSubSchema(document));
                        tempSubEntity.Set(IS_CHECKED, ex.IsChecked);
                        tempSubEntity.Set(DIRECTORY, ex.Directory);
                        tempSubEntity.Set(FILENAME, ex.Filename);
                        return tempSubEntity;
                    }).ToList();

                    transactionName = "SaveBatchExports";

                    using (Transaction t = new Transaction(document, transactionName))
                    {
                        t.Start();

                        // A new entity replaces the view's whole list, so stored exports are
                        // overwritten, not added to. A view with three saved exports that is saved
                        // with two keeps two.
                        Entity entity = new Entity(GetSchema(document));
                        entity.Set(SAVED_EXPORTS, subEntities);
                        view.SetEntity(entity);

                        TransactionStatus status = t.Commit();
                        LogTransaction(status, transactionName);
                    }
                }
            }
        }
    }
}
