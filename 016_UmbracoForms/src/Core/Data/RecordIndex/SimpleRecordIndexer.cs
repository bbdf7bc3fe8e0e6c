/*
 * Builds the Examine index for form records: it turns each record's data set into Examine XML and
 * adds it to the index, either all rows of one type at once or one record at a time under the
 * "FormRecord" type.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Examine.LuceneEngine;
using Examine.LuceneEngine.Providers;

namespace Umbraco.Forms.Core.Data.RecordIndex
{
    public class SimpleRecordIndexer : SimpleDataIndexer
	{
        protected override void PerformIndexAll(string type)
        {
            var data = DataService.GetAllData(type);
			
            var results = new List<XElement>();
			foreach (var d in data)
			{
				// Each row is keyed in the index by its node id and tagged with its node type.
				var xml = d.RowData.ToExamineXml(d.NodeDefinition.NodeId, d.NodeDefinition.Type);
				results.Add(xml);
			}

            AddNodesToIndex(results, type);
        }
        public void IndexRecord(Record record)
        {
            XElement recordXml = ConvertToXml(record);
            // Single records always go under the "FormRecord" index type, whatever type
            // ConvertToXml puts on the XML.
            this.AddSingleNodeToIndex(recordXml, "FormRecord");

        }

        public XElement ConvertToXml(Record record)
        {
            SimpleDataSet data = RecordCustomDataService.CreateDataSet(record);

            // The record's own Id is used as the node id, and the type comes from the generated
            // data set.
            return data.RowData.ToExamineXml(record.Id, data.NodeDefinition.Type);
        }
    }
}
