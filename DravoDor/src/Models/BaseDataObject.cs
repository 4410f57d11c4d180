/*
 * Base for every model: it adds change notification through ObservableObject and stamps each new
 * instance with a fresh GUID string as its Id.
 */
using System;
using Newtonsoft.Json;
using MvvmHelpers;

namespace DravoDor.Models
{
    public class BaseDataObject  : ObservableObject, IBaseDataObject
    {
        public BaseDataObject()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string RemoteId { get; set; }

        [JsonProperty(PropertyName = "Id")]
        public string Id { get; set; }
    }
}
