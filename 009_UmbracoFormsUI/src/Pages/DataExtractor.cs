/*
 * Wraps one arbitrary object behind IData so it can be passed wherever IData is expected; only
 * Value works, while Delete, MakeNew, PropertyId and ToXMl all throw NotSupportedException.
 */
using System;
using System.Xml;
using umbraco.interfaces;

namespace Umbraco.Forms.UI.Pages
{
    public class DataExtractor : IData
    {
        /// <summary>
        /// Stays null when built with the parameterless constructor, until Value is assigned.
        /// </summary>
        private object _value;

        public DataExtractor()
        {
        }

        public DataExtractor(object o)
        {
            Value = o;
        }
        public void Delete()
        {
            throw new NotSupportedException();
        }

        public void MakeNew(int PropertyId)
        {
            throw new NotSupportedException();
        }

        public int PropertyId
        {
            set { throw new NotSupportedException(); }
        }

        public XmlNode ToXMl(XmlDocument d)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stores and returns the object as is, with no conversion or checks.
        /// </summary>
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
    }
}
