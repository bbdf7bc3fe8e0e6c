/*
 * Declares a serializable item holding a collection of relations, and a provider for it. The
 * provider builds on a generic base provider typed to that item and sets only its provider
 * identifier.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Serialization;
using Umbraco.Courier.DataResolver;


namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// Relation item
    /// </summary>
    [Serializable, XmlRoot("Relations", Namespace = "urn:Umbraco.Courier.ItemProviders.RelationsItemProvider")]
    public class Relations : Item
    {
        public List<Relation> RelationCollection { get; set; }
    }

    /// <summary>
    /// Relation item provider
    /// </summary>
    public class RelationsProvider : GenericItemProvider<Relations>
    {

        #region Constructors

        public RelationsProvider()
            : base()
        {
            // The base constructor runs first, so this assignment replaces any Id the base sets.
            Id = ProviderIDCollection.relationItemProviderGuid;
        }

        #endregion

    }

}
