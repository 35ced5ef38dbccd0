// Stand-in for the CRM SDK's client extensions (Microsoft.Xrm.Client), which no registry here serves.
using System.IO;
using System.Runtime.Serialization;
using Microsoft.Xrm.Sdk;

namespace Microsoft.Xrm.Client
{
    public static class EntityCollectionExtensions
    {
        /// <summary>
        /// A new collection with copies of the entities and the same paging fields.
        /// </summary>
        public static EntityCollection Clone(this EntityCollection entityCollection, bool includeRelatedEntities)
        {
            var clone = Copy(entityCollection);
            if (!includeRelatedEntities)
            {
                foreach (var entity in clone.Entities)
                    entity.RelatedEntities.Clear();
            }
            return clone;
        }

        /// <summary>
        /// A DataContractSerializer round trip, as the wire gives.
        /// </summary>
        internal static T Copy<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
