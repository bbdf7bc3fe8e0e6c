/*
 * Reads stored form submissions as XML nodes or Record lists, either from the UFrecordsXml table
 * or, for a form bound to a data source, from that source's type. Public overloads fill in
 * defaults and pass on: no page filter, no state filter, a created-after bound of 10000 days
 * before now, and descending order. They end in GetXmlRecords or the paged readers, which build
 * SQL through XmlRecordsSQL and run it through XmlRecordReader. MySQL SQL pages with LIMIT, while
 * SQL Server SQL pages with TOP plus a reversed nested ordering.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Umbraco.Forms.Data;
using umbraco;
using umbraco.DataLayer;

using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Extensions;
using Umbraco.Forms.Data.Storage;


namespace Umbraco.Forms.Data.Storage{
    public class RecordsViewer : IDisposable
    {
        /// <summary>
        /// Set only through init; every query and Dispose use it, and it is null after Dispose.
        /// </summary>
        private ISqlHelper sqlHelper;

        /// <summary>
        /// Takes its connection from Helper.SqlHelper; the other constructor lets the caller supply
        /// one.
        /// </summary>
        public RecordsViewer()
        {
            init(Helper.SqlHelper);
        }

        public RecordsViewer(ISqlHelper connection)
        {
            init(connection);
        }

        private void init(ISqlHelper connection)
        {			
			sqlHelper = connection;
        }

        /// <summary>
        /// Reads every stored record of the form with no paging, going through XML; unlike the
        /// paged overloads it never looks at form.DataSource.
        /// </summary>
        public List<Record> GetRecords(Form form)
        {
            return XmlHelper.XmlToRecords( GetXmlRecords(form, new XmlDocument()));
        }
        /// <summary>
        /// Descending order by creation date, with no state filter.
        /// </summary>
        public List<Record> GetRecords(int maxNumber, int page, Form form)
        {
            return GetRecords(maxNumber, page, form, Sorting.DESC, null);
        }

        public List<Record> GetRecords(int maxNumber, int page, Form form, Sorting sortOrder)
        {
            return GetRecords(maxNumber, page, form, sortOrder, null);
        }

        /// <summary>
        /// Storage path for GetRecords, with no page filter and a created bound of 10000 days
        /// before now; for example maxNumber 10 and page 2 read records 20 to 29.
        /// </summary>
        private List<Record> GetRecordsFromStorage(int maxNumber, int page, Form form, Sorting sortOrder, List<FormState> States)
        {
            XmlDocument myXmlDocument = new XmlDocument();

            // page counts from 0, as for a data source; the paged read takes its start index.
            return XmlHelper.XmlToRecords(GetPagedXmlRecordsFromStorage(page * maxNumber, maxNumber, -1, sortOrder, form, States, DateTime.Now.Subtract(new TimeSpan(10000, 0, 0, 0, 0)), myXmlDocument));
        }

        /// <summary>
        /// The source is found by form.DataSource and its type loads settings from it. page and
        /// maxNumber go to the type's GetRecords unchanged, which is given null in the slot after
        /// them, so States plays no part here.
        /// </summary>
        private List<Record> GetRecordsFromDataSource(int maxNumber, int page, Form form, Sorting sortOrder, List<FormState> States)
        {
            DataSourceStorage dss = new DataSourceStorage();
            FormDataSource dataSource = dss.GetDataSource(form.DataSource);
            dataSource.Type.LoadSettings(dataSource);

            List<Record> returnSet = dataSource.Type.GetRecords(form, page, maxNumber, null, sortOrder);
                        
            dss.Dispose();

            return returnSet; 
        }

        /// <summary>
        /// The choice rests only on form.DataSource; StoreRecordsLocally, which GetPagedXmlRecords
        /// also checks, is not looked at here.
        /// </summary>
        public List<Record> GetRecords(int maxNumber, int page, Form form, Sorting sortOrder, List<FormState> States)
        {
            //in case we have a datasource we read from there
            if (form.DataSource != Guid.Empty)
                return GetRecordsFromDataSource(maxNumber, page, form, sortOrder, States);
            else//read from the storage
                return GetRecordsFromStorage(maxNumber, page, form, sortOrder, States);
        }
        /// <summary>
        /// umbracoPageId -1 leaves out the page filter.
        /// </summary>
        public XmlNode GetXmlRecords(Form form, XmlDocument xd)
        {
            return GetXmlRecords(form, -1, xd);
        }
        /// <summary>
        /// A null form leaves out the form filter, so this returns records of every form posted
        /// from the given page.
        /// </summary>
        public XmlNode GetXmlRecords(int umbracoPageId, XmlDocument xd)
        {
            return GetXmlRecords(null, umbracoPageId, xd);
        }
        public XmlNode GetXmlRecords(Form form, int umbracoPageId, XmlDocument xd)
        {
            return GetXmlRecords(form, umbracoPageId, null, xd);
        }

        public XmlNode GetXmlRecords(Form form, int umbracoPageId, List<FormState> States, XmlDocument xd)
        {
            return GetXmlRecords(form, umbracoPageId, States, DateTime.Now.Subtract(new TimeSpan(10000, 0, 0, 0, 0)), xd);
        }

        /// <summary>
        /// Prefers the XML stored in UFrecordsXml; only when no row has that id is the node built
        /// from the Record itself.
        /// </summary>
        public XmlNode GetSingleXmlRecord(Record record, XmlDocument xd)
        {
            XmlNode node = GetSingleXmlRecord(record.Id, xd);
            if (node == null)
                node = record.ToXml(xd);
            return node;
        }

        /// <summary>
        /// The id goes in as a parameter; only the first matching row is read, and null comes back
        /// when there is none.
        /// </summary>
        public XmlNode GetSingleXmlRecord(Guid recordId, XmlDocument xd)
        {
            string singleRecordSQL = "SELECT * from UFrecordsXml where id = @id";
            XmlNode returnNode = null;
            IRecordsReader dr = sqlHelper.ExecuteReader(singleRecordSQL, sqlHelper.CreateParameter("@id", recordId));
            if (dr.Read())
                returnNode = xmlHelper.ImportXmlNodeFromText(dr.GetString("xml"), ref xd);
            dr.Dispose();
            return returnNode;
        }
        public XmlNode GetXmlRecords(Form form, int umbracoPageId, List<FormState> States, DateTime SinceDate, XmlDocument xd)
        {
            string sql = this.XmlRecordsSQL(form, umbracoPageId, -1, -1, States, "", "", "DESC");

            return XmlRecordReader(sql, form, SinceDate, xd);
        }

        /// <summary>
        /// Runs a count query and then the page query with the same filters; the count goes on the
        /// result as the totalRecords attribute and, on SQL Server, also caps the size of the last
        /// page.
        /// </summary>
        private XmlNode GetPagedXmlRecordsFromStorage(int startIndex, int lenght, int umbracoPageId, Sorting sortOrder, Form form, List<FormState> States, DateTime SinceDate, XmlDocument xd)
        {
            // Only SQL Server uses this sum, as the TOP count, because TOP takes no offset.
            int maxRecords = startIndex + lenght;
            string sql = "";
            // order is the requested order. reverseOrder is its reverse and is only used for the
            // inner slice on SQL Server.
            string order = "DESC";
            string reverseOrder = "ASC";

            if (sortOrder == Sorting.ascending)
            {
                order = "ASC";
                reverseOrder = "DESC";
            }

            // "count(*)" replaces the select list, and the order " " is not "", so it replaces the
            // ORDER BY clause with a space and the count query carries none.
            string sqlCount = this.XmlRecordsSQL(form, umbracoPageId, -1, -1, States, "count(*)", " ", "");

            int totalRecords = sqlHelper.ExecuteScalar<int>(sqlCount, sqlHelper.CreateParameter("@created",SinceDate)); 

            // MySQL gets the offset and count directly: startIndex 20 and lenght 10 give LIMIT
            // 20,10.
            if (CompatibilityHelper.IsMySQL)
            { //either MYSQL
                sql = this.XmlRecordsSQL(form, umbracoPageId, startIndex, lenght, States, string.Empty, string.Empty, order);        
            }
            else //or SQL server
            {
                string baseSQL = this.XmlRecordsSQL(form, umbracoPageId, startIndex, maxRecords, States, string.Empty, string.Empty, order);
                // When totalRecords is at most startIndex, the TOP count clamps to 0 and the page
                // comes back empty.
                if (startIndex > 0)
                {
                    // SQL Server paging: baseSQL takes the first startIndex+lenght rows in the
                    // requested order. The middle query keeps the rows of those after startIndex
                    // by reversing the order, and the outer query restores the requested order. For
                    // example, startIndex 20 and lenght 10 give TOP(30) and then rows 21 to 30; with
                    // 25 rows in all, the middle query keeps only rows 21 to 25.
                    sql = string.Format("SELECT created,id,form,xml,page FROM (\r\n                            SELECT TOP {0} created, id, Form, xml, page FROM (\r\n                            {1} ) AS newtbl ORDER BY created {2}) AS derivedtbl_1 \r\n                            ORDER BY created {3};", Math.Max(0, Math.Min(lenght, totalRecords - startIndex)).ToString(), baseSQL, reverseOrder, order);
                }
                else
                {
                    // With startIndex 0, TOP(lenght) in the requested order already is the page.
                    sql = baseSQL;
                }
            }
                   
            XmlNode xml = XmlRecordReader(sql, form, SinceDate, xd);
        
            // Appended to whatever node XmlRecordReader returned, whether the records root or its
            // error node.
            xml.Attributes.Append(xmlHelper.addAttribute(xd, "totalRecords", totalRecords.ToString()));
            return xml;
        }

        private XmlNode XmlRecordReader(string sql, Form form, DateTime sinceDate, XmlDocument xd)
        {
            XmlNode _tempNode = XmlHelper.XmlRecordsRootNode(xd, form);

            try
            {
                IRecordsReader dr = sqlHelper.ExecuteReader(sql, sqlHelper.CreateParameter("@created", sinceDate));
                while (dr.Read())
                {
                    _tempNode.AppendChild(xmlHelper.ImportXmlNodeFromText(dr.GetString("xml"), ref xd));
                }
                dr.Dispose();
            }
            catch (Exception ex)
            {
                _tempNode = umbraco.xmlHelper.addTextNode(xd, "error", sql + " - " + ex.ToString());
            }
            return _tempNode;
        }


        /// <summary>
        /// customSelect replaces UFrecordsXml.* when not null or empty; customOrderBy replaces the
        /// ORDER BY clause when not "". The form id and page id are written into the SQL text,
        /// while the created bound stays a parameter.
        /// </summary>
        private string XmlRecordsSQL(Form form, int umbracoPageId, int startIndex, int maxRecords, List<FormState> States, string customSelect, string customOrderBy, string sort)
        {
            //setup parameters
            string whereclause = "";
            string innerjoin = "";
            string topClause = "";
            string SQLselectClause = "UFrecordsXml.*";
            string orderBy = "order by UFrecordsXml.created " + sort;

            if (!string.IsNullOrEmpty(customSelect))
                SQLselectClause = customSelect;

            if (customOrderBy != "")
                orderBy = customOrderBy;

            // TOP is used only in the SQL Server text; a count of zero or less means no limit.
            if (maxRecords > 0)
                topClause = "TOP(" + maxRecords.ToString() + ")";

            List<string> WherePieces = new List<string>();

            if (form != null)
                WherePieces.Add("UFrecordsXml.form = '" + form.Id.ToString() + "'");

            if (umbracoPageId > 0)
                WherePieces.Add("UFrecordsXml.page = " + umbracoPageId.ToString());

            // Always added, so the WHERE clause is never empty and every caller must bind
            // @created.
            WherePieces.Add("UFrecordsXml.created > @created");

            // Joins UFrecords for the state column and lists the states as their int values;
            // states whose values are 1 and 3 give "UFrecords.state IN (1,3)".
            if (States != null)
            {
                innerjoin = "INNER JOIN UFrecords on UFrecords.id = UFrecordsXml.Id";               
                WherePieces.Add("UFrecords.state IN (" + string.Join(",", States.ConvertAll<string>(obj => ((int)obj).ToString()).ToArray()) + ")");
            }

            // Joins the pieces with " and ", with none after the last.
            for (int i = 0; i < WherePieces.Count; i++)
            {
                whereclause += WherePieces[i];
                if (i < WherePieces.Count - 1)
                    whereclause += " and ";
            }

            string sql = "";
            // startIndex takes effect only in this branch.
            if (CompatibilityHelper.IsMySQL)
            {
                string _limit = "";

                if (maxRecords > 0) 
                   _limit = string.Format("LIMIT {0},{1}",startIndex,maxRecords); 

                sql = string.Format("SELECT {0} from UFrecordsXml {1} WHERE {2} {3} {4}", SQLselectClause, innerjoin, whereclause, orderBy, _limit);
            }
            else //SQL server has no LIMIT, so TOP is used
            {
                // startIndex is not used here; GetPagedXmlRecordsFromStorage handles the offset by
                // wrapping this query. Example: "SELECT TOP(30) UFrecordsXml.* from UFrecordsXml
                // where ... order by UFrecordsXml.created DESC".
                sql = string.Format("SELECT {2} {3} from UFrecordsXml {1} where {0} {4}", whereclause, innerjoin, topClause, SQLselectClause, orderBy);
            }

            return sql;
        }

        /// <summary>
        /// Same data-source read as GetRecordsFromDataSource, but the records are turned into XML
        /// under the form; States is not passed on.
        /// </summary>
        private XmlNode GetPagedXmlRecordsFromDataSource(int maxNumber, int page, Form form, Sorting sortOrder, List<FormState> States, XmlDocument xd)
        {
            DataSourceStorage dss = new DataSourceStorage();
            FormDataSource dataSource = dss.GetDataSource(form.DataSource);
            dataSource.Type.LoadSettings(dataSource);

            XmlNode returnNode = XmlHelper.ConvertRecordsToXml(form, dataSource.Type.GetRecords(form, page, maxNumber, null, sortOrder), xd);

            dss.Dispose();

            return returnNode;
        }

        /// <summary>
        /// The data source is read only when one is set and records are not stored locally;
        /// otherwise storage applies the page, SinceDate and state filters.
        /// </summary>
        public XmlNode GetPagedXmlRecords(int startIndex, int lenght, int umbracoPageId, Sorting sortOrder, Form form, List<FormState> States, DateTime SinceDate, XmlDocument xd)
        {
            XmlNode returnNode;

            if (form.DataSource != Guid.Empty && !form.StoreRecordsLocally)
                returnNode = GetPagedXmlRecordsFromDataSource(lenght, lenght > 0 ? startIndex / lenght : 0, form, sortOrder, States, xd); // Page number, not start index
            else
                returnNode = GetPagedXmlRecordsFromStorage(startIndex, lenght, umbracoPageId, sortOrder, form, States, SinceDate, xd);

            return returnNode;
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the helper and clears the field, so any later query, or a second Dispose,
        /// throws on the null reference.
        /// </summary>
        public void Dispose()
        {
            sqlHelper.Dispose();
            sqlHelper = null;
        }

        #endregion
    }
}
