/*
 * Sends each submitted form record to one method of a WSDL web service, chosen through the URL,
 * service name and method settings. One analyser, built on first use for the configured URL, is
 * shared by field discovery, settings validation and insertion. GetAvailableFields turns the
 * insert method's parameters into fields keyed by their position. InsertRecord resolves one value
 * per mapping of the form's data source and passes the values to that method in key order. Reading
 * records and prevalues is not offered, so GetRecords returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Data.Storage;
using Umbraco.Forms.Core.Models;
using Umbraco.Forms.Core.Persistence.Dtos;
using Umbraco.Forms.Core.Persistence.Schema.Analyzers;
using Umbraco.Forms.Core.Services;

namespace Umbraco.Forms.Core.Providers.DatasourceTypes
{
    public class Webservice : FormDataSourceType
    {
        readonly IFormService _formService;

        public Webservice(IFormService formService)
        {
            _formService = formService;
            Id = new Guid("7EDF567C-4230-4079-B3FB-CCA44BAF6B75");
            Name = "Webservice";
            Description = "Sends records to any webservice with WSDL support";
            SupportsGetRecords = false;
            SupportsPreValues = false;
        }

        [Setting("Url", Description = "Webservice URL", View = "TextField")]
        public string ServiceUrl { get; set; }

        [Setting("User name", Description = "(optional)", View = "TextField")]
        public string UserName { get; set; }

        [Setting("Password", Description = "(optional)", View = "Password")]
        public string Password { get; set; }

        [Setting("Service Name", Description = "The service containing the methods for sending and receiving records", View = "TextField")]
        public string ServiceName { get; set; }

        [Setting("Method", Description = "The service method which can insert records", View = "TextField")]
        public string InsertMethod { get; set; }

        /// <summary>
        /// Built from ServiceUrl on first access and then cached, so a later change to ServiceUrl
        /// does not rebuild it. A null or malformed ServiceUrl makes the Uri constructor throw when
        /// the analyser is first used.
        /// </summary>
        WebServiceAnalyser _ws = null;
        WebServiceAnalyser Analyser
        {
            get
            {
                if (_ws == null)
                {
                    _ws = new WebServiceAnalyser(new Uri(ServiceUrl));
                }
                return _ws;
            }
        }

        public override List<Record> GetRecords(Form form, int page, int maxItems, object sortByField, RecordSorting order)
        {
            return new List<Record>();
        }

        public override Record InsertRecord(Record record)
        {

            // Keyed by parameter position, so values reach the method in parameter order whatever
            // the order of the mappings. For example, mappings with keys 2, 0 and 1 yield values
            // ordered 0, 1, 2.
            var list = new SortedList<int, object>();

            var fieldMappings = _formService.Get(record.Form).DataSource.Mappings;

            foreach (var mapping in fieldMappings)
            {
                object obj = null;
                // A non-empty default value takes the place of any submitted value for this
                // mapping.
                if (string.IsNullOrEmpty(mapping.DefaultValue))
                {
                    foreach (RecordField f in record.RecordFields.Values)
                    {
                        // Only the first value of a field is sent. If several fields match, the
                        // last one with a value wins. With no match, null is passed.
                        if (f.Field.DataSourceFieldKey.ToString() == mapping.DataFieldKey.ToString())
                        {
                            if(f.HasValue())
                            {
                                obj = f.Values[0];
                            }
                        }
                    }
                }
                else
                {
                    obj = mapping.DefaultValue;
                }

                // Each key must parse as an integer, or int.Parse throws FormatException. Two
                // mappings with the same key make Add throw ArgumentException.
                list.Add(int.Parse(mapping.DataFieldKey.ToString()), obj);
            }


            // Values are passed positionally as an object array. The record is returned unchanged.
            Analyser.CallMethod(ServiceName, InsertMethod, list.Values.ToArray());

            return record;
        }

        public override Dictionary<object, FormDataSourceField> GetAvailableFields()
        {
            var availableFields = new Dictionary<object, FormDataSourceField>();

            // With no service name set, the first service found at the URL is used and written
            // back into the setting, so later calls reuse it. This throws if the URL exposes no
            // services.
            if (string.IsNullOrEmpty(ServiceName))
                ServiceName = Analyser.AvailableServices[0];

            //setup available fields
            var insertMethodInfo = Analyser.MethodInfo(ServiceName, InsertMethod);
            // Each parameter becomes a mandatory, non-nullable field whose key is its zero-based
            // position, which InsertRecord parses back to order values. For example, Insert(string
            // name, int age) gives keys "0" and "1".
            foreach(var parameter in insertMethodInfo.GetParameters())
            {
                var field = FormDataSourceField.Create();
                field.AllowNulls = false;
                field.AutoIncrement = false;
                field.Type = parameter.ParameterType;
                field.Name = parameter.Name;
                field.Key = parameter.Position.ToString();
                field.IsMandatory = true;
                availableFields.Add(field.Key, field);
            }

            return availableFields;
        }

        public override List<Exception> ValidateSettings()
        {
            var exceptions = new List<Exception>();

            if (string.IsNullOrEmpty(ServiceUrl))
            {
                exceptions.Add(new Exception("'Url' setting has not been set"));
            } 
            if (string.IsNullOrEmpty(ServiceName))
            {
                exceptions.Add(new Exception("'Service Name' setting has not been set"));
            }            
            if (string.IsNullOrEmpty(InsertMethod))
            {
                exceptions.Add(new Exception("'Method' setting has not been set"));
            }

            // The service is only contacted once all three settings are present. Any exception
            // raised while reading it is collected as a validation error rather than thrown.
            if (!exceptions.Any())
            {
                try
                {
                    // A missing service is recorded, but the checks below still run and may add
                    // further errors.
                    if (!Analyser.Exists())
                    {
                        exceptions.Add(new Exception("Webservice does not exist"));
                    }

                    if (Analyser.AvailableServices.Count == 0)
                    {
                        Exception ex = new Exception("No services found at url");
                        exceptions.Add(ex);
                    }
                    else
                    {
                        var serviceName = ServiceName;
                        if (string.IsNullOrEmpty(serviceName))
                        {
                            serviceName = Analyser.AvailableServices[0];
                        }

                        var availableMethods = Analyser.EnumerateServiceMethods(serviceName);
                        if (availableMethods.Count == 0)
                        {
                            exceptions.Add(new Exception("No public methods available at web service"));
                        }
                        else
                        {
                            // The configured method name must appear among the methods enumerated
                            // for the service.
                            if (!availableMethods.Contains(InsertMethod))
                            {
                                exceptions.Add(new Exception("The method " + InsertMethod + " was not available at this web service"));
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    exceptions.Add(x);
                }
            }

            return exceptions;
        }

        public override void Dispose()
        {

        }
    }
}
