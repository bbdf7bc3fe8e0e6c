/*
 * Cache refresher for prevalue sources, registered under PreValueDbCacheRefresherGuid. Its
 * constructor starts from the shared default serializer settings and adds a converter so an
 * IFieldPreValueSource in a payload deserializes as FieldPreValueSource. Refresh reads the
 * incoming PreValuePayload and ignores it when no prevalue source is present. Otherwise it clears
 * runtime-cache entries by key and then lets the base class continue. RefreshAll clears by
 * CacheKeys.PreValueKeyPrefix before its base call.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using Umbraco.Core;
using Umbraco.Core.Cache;
using Umbraco.Core.Composing;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core.Cache
{
    class PreValueDbCacheRefresher : JsonCacheRefresherBase<PreValueDbCacheRefresher>
    {
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public PreValueDbCacheRefresher(AppCaches appCache) : base(appCache)
        {
            _jsonSerializerSettings = FormsJsonSerializerSettings.Default;
            _jsonSerializerSettings.Converters.Add(new InterfaceJsonConverter<IFieldPreValueSource, FieldPreValueSource>());
        }

        #region Define

        protected override PreValueDbCacheRefresher This => this;

        public override Guid RefresherUniqueId { get; } = CacheKeys.PreValueDbCacheRefresherGuid;
        public override string Name { get; } = "Umbraco Forms PreValue Cache Refresher";

        #endregion

        #region Refresher

        [ExcludeFromCodeCoverage]
        public override void RefreshAll()
        {
            Current.AppCaches.RuntimeCache.ClearByKey(CacheKeys.PreValueKeyPrefix);
            base.RefreshAll();
        }
        [ExcludeFromCodeCoverage]
        public override void Refresh(string json)
        {
            var payload = JsonConvert.DeserializeObject<JsonPayloads.PreValuePayload>(json, _jsonSerializerSettings);
            // A payload with no prevalue source returns here, so neither the cache clear nor
            // base.Refresh runs for it.
            if (payload.PreValue is null) return;

            // DeletePreValue is not consulted, so a refresh and a removal clear the same keys.
            Current.AppCaches.RuntimeCache.ClearByKey("Forms.PreValues.");

            base.Refresh(json);
        }

        #endregion
    }
}
