/*
 * Defines and saves the stored form of NumberConfig settings. GetSchema looks up the schema by the
 * GUID each config carries and, when it is not registered, builds it with a fixed set of fields,
 * so every config gets its own schema with the same field names. SaveConfiguration copies the
 * config into an entity on the schema's DataStorage inside a transaction, and
 * NumberConfig.SetValuesFromDataStorage reads the same fields back. A field renamed in one place
 * must be renamed in the other.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using RenteRen.Models;

namespace RenteRen.Schemas
{
    // Numbering Mep Panel
    // Schema stores inputs after running Commit
    public class NumberingMepSchema : BaseSchema
    {
        public static Schema GetSchema(Document document, Guid guid, string name)
        {
            // There is no cache: the registry is queried on each call, and only a missing schema
            // opens a transaction.
            Schema schema = Schema.Lookup(guid);
            if (schema == null)
            {
                using (Transaction t = new Transaction(document, "SaveNumberingMepConfigs"))
                {
                    t.Start();
                    using (SchemaBuilder builder = NewSchemaBuilder(guid, name))
                    {
                        builder.AddSimpleField("Prefix", typeof(string));
                        // Holds the counter left after the last run, which loading turns back into
                        // the starting number.
                        builder.AddSimpleField("NextItemNumber", typeof(int));
                        builder.AddSimpleField("Suffix", typeof(string));

                        builder.AddSimpleField("SelectInOrder", typeof(bool));
                        builder.AddSimpleField("TagItems", typeof(bool));
                        builder.AddSimpleField("AppendServiceAbbreviation", typeof(bool));
                        builder.AddSimpleField("RenumberElementsBySpool", typeof(bool));

                        builder.AddSimpleField("WriteToItemNumber", typeof(bool));
                        builder.AddSimpleField("WriteToFabricationNotes", typeof(bool));
                        builder.AddSimpleField("ReplaceFabricationNotes", typeof(bool));
                        builder.AddSimpleField("WriteToMark", typeof(bool));
                        builder.AddSimpleField("ReplaceMark", typeof(bool));

                        builder.AddSimpleField("SelectedSelectionFilter", typeof(string));

                        builder.AddSimpleField("DuplicateItemNumberForIdenticalParts", typeof(bool));

                        // Array
                        builder.AddArrayField("IgnoreProperties", typeof(int));

                        schema = builder.Finish();
                    }
                    t.Commit();
                    t.Dispose();
                }
            }
            return schema;
        }

        // Stores configuration at DataStorage with config schema
        public static Entity SaveConfiguration(Document document, NumberConfig config)
        {
            Schema schema = GetSchema(document, config.SchemaGuid, $"{config.Description} Schema");
            // The DataStorage element tied to this schema; it is disposed once the save has
            // committed.
            DataStorage storage = GetDataStorageFromSchema(document, schema);
            Entity entity = storage.GetEntity(schema);
            string transactionName = "SaveNumberingConfigs";
            TransactionStatus status;

            using (Transaction t = new Transaction(document, transactionName))
            {
                t.Start();
                if (!entity.IsValid())
                {
                    entity = new Entity(schema);
                }
                // A null or empty prefix or suffix is stored as "".
                entity.Set("Prefix", !string.IsNullOrEmpty(config.Prefix) ? config.Prefix : "");
                // The counter after the last handed-out number is stored, so handing out 10 to 12
                // stores 13, and the next load starts there.
                entity.Set("NextItemNumber", config.CurrentItemNumber);
                entity.Set("Suffix", !string.IsNullOrEmpty(config.Suffix) ? config.Suffix : "");

                entity.Set("SelectInOrder", config.SelectInOrder);
                entity.Set("TagItems", config.TagItems);
                entity.Set("AppendServiceAbbreviation", config.AppendServiceAbbreviation);
                entity.Set("RenumberElementsBySpool", config.RenumberElementsBySpool);

                entity.Set("WriteToItemNumber", config.WriteToItemNumber);
                entity.Set("WriteToFabricationNotes", config.WriteToFabricationNotes);
                entity.Set("ReplaceFabricationNotes", config.ReplaceFabricationNotes);
                entity.Set("WriteToMark", config.WriteToMark);
                entity.Set("ReplaceMark", config.ReplaceMark);

                // Needs a selected filter, since its Name is read. On load, a stored "" is mapped
                // back to "None".
                entity.Set("SelectedSelectionFilter", config.SelectedSelectionFilter.Name);

                entity.Set("DuplicateItemNumberForIdenticalParts", config.DuplicateItemNumberForIdenticalParts);
                // With no comparer list, the field is left as it was, so an existing entity keeps
                // its earlier ignore list.
                if (config.IgnoreProperties != null)
                {
                    // Only ignored types are stored, as their enum ints.
                    List<int> toIgnore = config.IgnoreProperties.Where(i => i.Ignore)
                        .Select(i => (int)i.CompareType)
                        .ToList();
                    entity.Set<IList<int>>("IgnoreProperties", toIgnore);
                }

                storage.SetEntity(entity);
                // The entity is read again so that the returned entity is the one the storage
                // holds.
                entity = storage.GetEntity(schema);
                status = t.Commit();
                LogTransaction(status, transactionName);
            }
            storage.Dispose();
            return entity;
        }
    }
}
