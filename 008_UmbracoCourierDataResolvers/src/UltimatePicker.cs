using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.ItemProviders;

namespace Umbraco.Courier.DataResolvers
{
    public class UltimatePicker : ItemDataResolverProvider
    {
        /// <summary>
        /// Editor id that all the checks below compare against to pick out the picker data type.
        /// </summary>
        private Guid ultimatePickerDataTypeID = new Guid("cdbf0b5d-5cb2-445f-bc12-fcaaec07cf2c");
        // The host names that editor by this alias; DataType items carry the alias, not the id.
        private const string ultimatePickerAlias = "Umbraco.UltimatePicker";
        private static bool IsPicker(DataType dt) { return dt != null && string.Equals(dt.PropertyEditorAlias, ultimatePickerAlias, StringComparison.OrdinalIgnoreCase); }
        public UltimatePicker()
        {
            //wire up any events if needed

            // The core now calls Extracted (below) for every extracted DataType; no provider event to wire.

        }

        /// <summary>
        /// Assumes every extracted item from the data type provider is a DataType; any other type
        /// gives null here.
        /// </summary>
        public override void Extracted(Item item) { UltimatePicker_Extracted(this, new Core.ItemEventArgs(item.ItemId, item)); }

        void UltimatePicker_Extracted(object sender, Core.ItemEventArgs e)
        {
            //check to see if this is the data type in question
            var dt = e.Item as DataType;

            // Only data types using the picker editor are flagged, so only they get the
            // post-processing step.
            if (IsPicker(dt))
            {
                e.Item.PostProcess = true;
            }
        }
        /// <summary>
        /// from the list of items in the package, what do we support the manipulation of
        /// </summary>
        public override List<Type> ResolvableTypes
        {
            get { return new List<Type> { typeof(DataType) }; }
        }

        /// <summary>
        /// for specific resolver functionality, such as a specific data type or property type, we need some logic to tell us it should fire
        /// </summary>
        /// <param name="item">The item to run through the resolvers</param>
        /// <param name="itemEvent"></param>
        /// <returns>True or False based on if the item passes the validation of execution</returns>
        public override bool ShouldExecute(Item item, ItemEvent itemEvent)
        {

            // Same editor check as in the extracted handler, so the resolver only runs for picker
            // data types.
            var dt = item as DataType;

            if (IsPicker(dt))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// on save and verify, this will manipulate the item into an acceptable format to be imported
        /// </summary>
        /// <param name="item"></param>
        public override void PostProcessing(Item item)
        {
            CourierLogHelper.Debug<UltimatePicker>(() => "postprocessing ultimate picker");
            var dataType = item as DataType;
            if (IsPicker(dataType))
            {
                var dirty = false;
                foreach (var p in dataType.Prevalues)
                {
                    var pieces = p.Value.Split('|');
                    if (pieces.Length > 2)
                    {
                        Guid nodeID;
                        if (Guid.TryParse(pieces[1], out nodeID))
                        {
                            int localID = ExecutionContext.DatabasePersistence.GetNodeId(nodeID);

                            // A result of 0 is treated as the node not existing here yet, so the
                            // guid stays in place rather than pointing at a wrong local node.
                            if (localID != 0)
                            {
                                // The reverse of Packaging: "x|<guid>|y" becomes "x|1234|y" once
                                // the guid resolves to local node 1234 on this site.
                                pieces[1] = localID.ToString();

                                p.Value = string.Join("|", pieces);
                                dirty = true;
                            }

                        }
                    }
                }

                // The data type is only saved again when at least one prevalue was rewritten.
                if (dirty)
                {
                    ExecutionContext.DatabasePersistence.PersistItem(dataType);
                }
            }
        }

        /// <summary>
        /// package the item for packaging into a future courier data source
        /// </summary>
        /// <param name="item"></param>
        public override void Packaging(Item item)
        {
            var dataType = item as DataType;

            if (IsPicker(dataType))
            {

                //do a lookup of the prevalue. if it exists, change it to the uniqueID

                foreach (var p in dataType.Prevalues)
                {
                    // Prevalues are pipe-separated and the node reference sits in the second
                    // field; values with fewer than three fields are left as they are.
                    var pieces = p.Value.Split('|');
                    if (pieces.Length > 2)
                    {
                        int nodeID = 0;
                        if (Int32.TryParse(pieces[1], out nodeID))
                        {
                            var uniqueID = ExecutionContext.DatabasePersistence.GetUniqueId(nodeID);

                            // An empty guid is treated as no matching node, so the local number is
                            // kept.
                            if (uniqueID != Guid.Empty)
                            {
                                pieces[1] = uniqueID.ToString();
                                p.Value = string.Join("|", pieces);
                            }
                        }
                    }
                }
            }
        }
    }
}
